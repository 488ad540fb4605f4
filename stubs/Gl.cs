// Stand-in for Tao.OpenGl's Gl (Windows' opengl32.dll): only the members that
// OpenGlRenderDevice calls, handed on by P/Invoke to this machine's OpenGL (Mesa's libGL.so.1).
// The constants have their values from the OpenGL headers.
using System;
using System.Runtime.InteropServices;

namespace Tao.OpenGl
{
    public static class Gl
    {
        /// <summary>
        /// Bound to libGL.so.1 instead of Tao's opengl32.dll. As with any P/Invoke, a missing
        /// library or entry point fails only when that function is first called, with
        /// DllNotFoundException or EntryPointNotFoundException.
        /// </summary>
        private const string LIBRARY = "libGL.so.1";

        #region Constants

        public const int GL_AMBIENT = 0x1200;
        public const int GL_BGRA_EXT = 0x80E1;
        public const int GL_BLEND = 0x0BE2;
        public const int GL_COLOR_BUFFER_BIT = 0x00004000;
        public const int GL_CULL_FACE = 0x0B44;
        public const int GL_CURRENT_BIT = 0x00000001;
        public const int GL_DEPTH_BUFFER_BIT = 0x00000100;
        public const int GL_DEPTH_TEST = 0x0B71;
        public const int GL_DIFFUSE = 0x1201;
        public const int GL_ENABLE_BIT = 0x00002000;
        public const int GL_FRONT_AND_BACK = 0x0408;
        public const int GL_LEQUAL = 0x0203;
        public const int GL_LIGHT0 = 0x4000;
        public const int GL_LIGHTING = 0x0B50;
        public const int GL_LIGHT_MODEL_COLOR_CONTROL = 0x81F8;
        public const int GL_LINE = 0x1B01;
        public const int GL_LINEAR = 0x2601;
        public const int GL_LINES = 0x0001;
        public const int GL_LIST_BIT = 0x00020000;
        public const int GL_MODELVIEW = 0x1700;
        public const int GL_NICEST = 0x1102;
        public const int GL_NORMAL_ARRAY = 0x8075;
        public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;
        public const int GL_PERSPECTIVE_CORRECTION_HINT = 0x0C50;
        public const int GL_POLYGON_BIT = 0x00000008;
        public const int GL_POSITION = 0x1203;
        public const int GL_PROJECTION = 0x1701;
        public const int GL_QUADS = 0x0007;
        public const int GL_REPEAT = 0x2901;
        public const int GL_RGBA = 0x1908;
        public const int GL_SEPARATE_SPECULAR_COLOR = 0x81FA;
        public const int GL_SHININESS = 0x1601;
        public const int GL_SMOOTH = 0x1D01;
        public const int GL_SPECULAR = 0x1202;
        public const int GL_SRC_ALPHA = 0x0302;
        public const int GL_T2F_N3F_V3F = 0x2A2B;
        public const int GL_TEXTURE_2D = 0x0DE1;
        public const int GL_TEXTURE_COORD_ARRAY = 0x8078;
        public const int GL_TEXTURE_MAG_FILTER = 0x2800;
        public const int GL_TEXTURE_MIN_FILTER = 0x2801;
        public const int GL_TEXTURE_WRAP_S = 0x2802;
        public const int GL_TEXTURE_WRAP_T = 0x2803;
        public const int GL_TRIANGLES = 0x0004;
        public const int GL_UNSIGNED_BYTE = 0x1401;
        public const int GL_UNSIGNED_INT = 0x1405;
        public const int GL_VERTEX_ARRAY = 0x8074;

        #endregion

        #region Functions

        [DllImport(LIBRARY)] public static extern void glBegin(int mode);
        [DllImport(LIBRARY)] public static extern void glBindTexture(int target, int texture);
        [DllImport(LIBRARY)] public static extern void glBlendFunc(int sfactor, int dfactor);
        [DllImport(LIBRARY)] public static extern void glCallLists(int n, int type, byte[] lists);
        [DllImport(LIBRARY)] public static extern void glClear(int mask);
        [DllImport(LIBRARY)] public static extern void glClearColor(float red, float green, float blue, float alpha);
        [DllImport(LIBRARY)] public static extern void glColor3ub(byte red, byte green, byte blue);
        [DllImport(LIBRARY)] public static extern void glColor4ub(byte red, byte green, byte blue, byte alpha);
        [DllImport(LIBRARY)] public static extern void glDeleteTextures(int n, ref int textures);
        [DllImport(LIBRARY)] public static extern void glDepthFunc(int func);
        [DllImport(LIBRARY)] public static extern void glDisable(int cap);
        [DllImport(LIBRARY)] public static extern void glDisableClientState(int array);
        [DllImport(LIBRARY)] public static extern void glDrawElements(int mode, int count, int type, IntPtr indices);
        [DllImport(LIBRARY)] public static extern void glEnable(int cap);
        [DllImport(LIBRARY)] public static extern void glEnableClientState(int array);
        [DllImport(LIBRARY)] public static extern void glEnd();
        [DllImport(LIBRARY)] public static extern void glFinish();
        [DllImport(LIBRARY)] public static extern void glFlush();
        [DllImport(LIBRARY)] public static extern int glGenLists(int range);
        [DllImport(LIBRARY)] public static extern void glGenTextures(int n, out int textures);
        [DllImport(LIBRARY)] public static extern void glHint(int target, int mode);
        [DllImport(LIBRARY)] public static extern void glInterleavedArrays(int format, int stride, IntPtr pointer);
        [DllImport(LIBRARY)] public static extern void glLightModeli(int pname, int param);
        [DllImport(LIBRARY)] public static extern void glLightfv(int light, int pname, float[] parameters);
        [DllImport(LIBRARY)] public static extern void glListBase(int listBase);
        [DllImport(LIBRARY)] public static extern void glLoadIdentity();
        [DllImport(LIBRARY)] public static extern void glMaterialf(int face, int pname, float param);
        [DllImport(LIBRARY)] public static extern void glMaterialfv(int face, int pname, float[] parameters);
        [DllImport(LIBRARY)] public static extern void glMatrixMode(int mode);
        [DllImport(LIBRARY)] public static extern void glPolygonMode(int face, int mode);
        [DllImport(LIBRARY)] public static extern void glPopAttrib();
        [DllImport(LIBRARY)] public static extern void glPopMatrix();
        [DllImport(LIBRARY)] public static extern void glPushAttrib(int mask);
        [DllImport(LIBRARY)] public static extern void glPushMatrix();
        [DllImport(LIBRARY)] public static extern void glRasterPos2i(int x, int y);
        [DllImport(LIBRARY)] public static extern void glShadeModel(int mode);
        [DllImport(LIBRARY)] public static extern void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, IntPtr pixels);
        [DllImport(LIBRARY)] public static extern void glTexParameteri(int target, int pname, int param);
        [DllImport(LIBRARY)] public static extern void glVertex3f(float x, float y, float z);
        [DllImport(LIBRARY)] public static extern void glViewport(int x, int y, int width, int height);

        #endregion
    }
}
