/*
 * Contract for a renderer bound to a Windows Forms window. The example program uses it in this
 * order: Initialize sets the window, size, colour depth and fullscreen flag. CompileMesh turns
 * each Mesh into an ICompiledMesh that is drawn every frame and freed at the end. Each frame is
 * cleared, given a projection, a view and lights, drawn, and shown with SwapBuffers. Uninitialize
 * comes last.
 */
using System.Drawing;
using System.Windows.Forms;

using SolriTo.Graphics.Modeling;
using SolriTo.Graphics.Math;

namespace SolriTo.Graphics.Rendering
{
    public interface IRenderDevice
    {
        #region Methods

        bool Initialize(Form form, int width, int height, int bpp, bool fullscreen);
        void Uninitialize();

        ICompiledMesh CompileMesh(Mesh mesh);
        void UpdateCompiledMesh(ICompiledMesh mesh, UpdateCompiledMeshOptions options);
        void FreeCompiledMesh(ICompiledMesh mesh);
        void DrawCompiledMesh(ICompiledMesh mesh);

        void Clear(Color color);
        void Resize(int width, int height);
        void SwapBuffers();

        void SetPerspectiveProjection(float fov, float nearClip, float farClip);
        void SetOrthogonalProjection();
        void SetView(float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ);

        void DebugDrawBox(BoundingBox box);
        void DebugDrawLine(Vector p1, Vector p2);

        /// <summary>
        /// index names the light slot that RemoveLight later clears; the example passes the three
        /// colours as four-element RGBA arrays.
        /// </summary>
        void SetLight(int index, Vector position, float[] ambient, float[] diffuse, float[] specular);
        void RemoveLight(int index);

        void DrawText(string text, string font, Color color, int size, int x, int y);

        #endregion
    }
}
