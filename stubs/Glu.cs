// Stand-in for Tao.OpenGl's Glu (Windows' glu32.dll): only the members that
// OpenGlRenderDevice calls, handed on by P/Invoke to this machine's GLU (Mesa's libGLU.so.1).
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
    public static class Glu
    {
        private const string LIBRARY = "libGLU.so.1";

        [DllImport(LIBRARY)] public static extern void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ);
        [DllImport(LIBRARY)] public static extern void gluOrtho2D(double left, double right, double bottom, double top);
        [DllImport(LIBRARY)] public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);
    }
}
