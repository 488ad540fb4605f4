/*
 * Renders into a real borderless window with the OpenGL device and reads the result back from the
 * screen to check what was drawn. The constructor shows a form of SIZE by SIZE pixels at the
 * screen's origin and initializes the device on it; Dispose uninitializes the device and closes
 * the form, so each test gets its own window. A test sets a projection, view and light, draws, and
 * then Shown swaps the buffers and copies the window's client area from the screen into a bitmap.
 * The tests cover lit and unlit meshes, a resized viewport, the texture references that compiled
 * meshes share, and text and debug shapes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SolriTo.Graphics.Math;
using SolriTo.Graphics.Modeling;
using SolriTo.Graphics.Rendering;
using SolriTo.Graphics.Rendering.OpenGl;
using Xunit;

namespace SolriTo.Tests
{
    public class RenderingTests : IDisposable
    {
        /// <summary>
        /// Width and height of the client area, of the device's surface and of each captured
        /// bitmap, in pixels.
        /// </summary>
        const int SIZE = 200;

        Form m_form = new Form();
        OpenGlRenderDevice m_device = new OpenGlRenderDevice();
        Model m_model = ModelingTests.Read("model.txt");

        public RenderingTests()
        {
            // Without a window manager, Mono's X11 window of a bordered form is as large as the whole form
            m_form.FormBorderStyle = FormBorderStyle.None;
            // Manual placement makes the form honour Location, so the client area sits at a known
            // screen position.
            m_form.StartPosition = FormStartPosition.Manual;
            m_form.Location = new Point(0, 0);
            m_form.ClientSize = new Size(SIZE, SIZE);
            m_form.Show();
            // Processes pending window messages so the form is on screen before the device is
            // initialized on it.
            Application.DoEvents();

            m_device.TexturePath = "Data";
            Assert.True(m_device.Initialize(m_form, SIZE, SIZE, 32, false));
        }

        public void Dispose()
        {
            // The device is uninitialized before its form is closed.
            m_device.Uninitialize();
            m_form.Close();
        }

        // The window as it shows on the screen, after the frame is swapped
        Bitmap Shown()
        {
            // Swapping first makes the drawn frame visible; the capture reads the screen, so the
            // window must not be covered by anything else.
            m_device.SwapBuffers();
            Bitmap bitmap = new Bitmap(SIZE, SIZE);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                graphics.CopyFromScreen(m_form.PointToScreen(Point.Empty), Point.Empty, bitmap.Size);
            return bitmap;
        }

        /// <summary>
        /// Looks at the 3x3 pixels around (x, y), so a one-pixel line drawn a pixel off still
        /// counts; x and y must be at least one pixel inside the bitmap.
        /// </summary>
        static bool IsRed(Bitmap shown, int x, int y)
        {
            for (int i = -1; i <= 1; i++)
                for (int j = -1; j <= 1; j++)
                    if (shown.GetPixel(x + i, y + j).ToArgb() == Color.Red.ToArgb())
                        return true;
            return false;
        }

        /// <summary>
        /// Starts a frame: clears to blue, sets a 45 degree perspective with near 0.1 and far 100,
        /// places the camera and puts light 0 at (0, 10, 10).
        /// </summary>
        void LookAt(float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ)
        {
            m_device.Clear(Color.Blue);
            m_device.SetPerspectiveProjection(45, 0.1f, 100);
            m_device.SetView(eyeX, eyeY, eyeZ, centerX, centerY, centerZ, upX, upY, upZ);
            m_device.SetLight(0, new Vector(0, 10, 10), new float[] { 0.5f, 0.5f, 0.5f, 1 }, new float[] { 1, 1, 1, 1 }, new float[] { 0, 0, 0, 1 });
        }

        [Fact]
        public void DrawsAMeshWhereItIsAndTheClearColourElsewhere()
        {
            ICompiledMesh floor = m_device.CompileMesh(m_model.FindMesh("Floor"));

            // the floor's triangle seen from above covers the middle of the window
            LookAt(0, 5, 0, 0, 0, 0, 0, 0, -1);
            floor.Draw();
            Bitmap shown = Shown();
            Color lit = shown.GetPixel(SIZE / 2, SIZE / 2);
            // A grey mesh lit in white gives equal red, green and blue, here brighter than 100.
            Assert.True(lit.R > 100 && lit.R == lit.G && lit.G == lit.B, "the grey mesh, not " + lit);
            // The corner pixel at (5, 5) lies outside the triangle and keeps the clear colour.
            Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(5, 5).ToArgb());

            // a light at a position just above the floor reaches it at a grazing angle only
            LookAt(0, 5, 0, 0, 0, 0, 0, 0, -1);
            // Replaces the light that LookAt has just set.
            m_device.SetLight(0, new Vector(0, 0.1f, 0), new float[] { 0.5f, 0.5f, 0.5f, 1 }, new float[] { 1, 1, 1, 1 }, new float[] { 0, 0, 0, 1 });
            floor.Draw();
            Assert.True(Shown().GetPixel(SIZE / 2, SIZE / 2).R < lit.R, "darker under a grazing light");

            m_device.RemoveLight(0);
            // No LookAt here: the projection and view of the previous frame still apply, only the
            // light is gone.
            m_device.Clear(Color.Blue);
            floor.Draw();
            Assert.True(Shown().GetPixel(SIZE / 2, SIZE / 2).R < lit.R, "darker without the light");

            // With a 100 by 100 viewport the test expects the image in the lower-left quarter:
            // (50, 150) has the lit colour and the centre (100, 100) lies outside it and stays
            // blue.
            m_device.Resize(SIZE / 2, SIZE / 2);
            LookAt(0, 5, 0, 0, 0, 0, 0, 0, -1);
            floor.Draw();
            shown = Shown();
            Assert.Equal(lit.ToArgb(), shown.GetPixel(SIZE / 4, SIZE * 3 / 4).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(SIZE / 2, SIZE / 2).ToArgb());
        }

        [Fact]
        public void CompileMeshSharesTheTextureOfTheMaterialAndFreeReleasesIt()
        {
            // Reads the device's private table that counts compiled meshes per texture file name.
            Hashtable references = (Hashtable)typeof(OpenGlRenderDevice).GetField("m_textureRefs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_device);
            Mesh arm = m_model.FindMesh("Arm");
            ICompiledMesh first = m_device.CompileMesh(arm);
            ICompiledMesh second = m_device.CompileMesh(arm);
            // Compiling the same mesh twice loads one texture and counts it twice.
            Assert.Equal(2, references["steel.bmp"]);

            // the arm's red texture, seen from the front
            LookAt(1.33f, 0.33f, 5, 1.33f, 0.33f, 0, 0, 1, 0);
            second.Draw();
            Color textured = Shown().GetPixel(SIZE / 2, SIZE / 2);
            Assert.True(textured.R > 100 && textured.G < 50 && textured.B < 50, "red, not " + textured);

            // Each free lowers the count, and the last one removes the entry.
            m_device.FreeCompiledMesh(first);
            Assert.Equal(1, references["steel.bmp"]);
            m_device.FreeCompiledMesh(second);
            Assert.False(references.ContainsKey("steel.bmp"));

            // a texture whose file is missing leaves the mesh drawn in its material's colour
            Mesh floor = m_model.FindMesh("Floor");
            floor.Material.Texture = "missing.bmp";
            LookAt(0, 5, 0, 0, 0, 0, 0, 0, -1);
            m_device.CompileMesh(floor).Draw();
            Assert.NotEqual(Color.Blue.ToArgb(), Shown().GetPixel(SIZE / 2, SIZE / 2).ToArgb());
        }

        [Fact]
        public void DrawsTextAndDebugShapesInOrthogonalProjection()
        {
            // In the orthogonal projection the checks below read the drawn positions back at the
            // same pixel coordinates, with y growing downward.
            m_device.Clear(Color.Black);
            m_device.SetOrthogonalProjection();
            m_device.DrawText("SolriTo\nSolriTo", "Arial", Color.White, 14, 10, 30);
            m_device.DebugDrawBox(new BoundingBox(new Vector(20, 80, -0.5f), new Vector(100, 140, 0.5f)));
            m_device.DebugDrawLine(new Vector(150, 20, 0), new Vector(150, 180, 0));
            Bitmap shown = Shown();

            // Counts white pixels above and below y = 32, one count per text line; each must
            // exceed 20 for two lines to have been drawn.
            int[] white = new int[2];
            for (int x = 10; x < 110; x++)
                for (int y = 10; y < 50; y++)
                    if (shown.GetPixel(x, y).ToArgb() == Color.White.ToArgb())
                        white[y < 32 ? 0 : 1]++;
            Assert.True(white[0] > 20 && white[1] > 20, "two lines of text");

            // Pixels on the box's left edge at x = 20 and bottom edge at y = 140 are red, while
            // (60, 110) inside it stays black.
            Assert.True(IsRed(shown, 20, 110) && IsRed(shown, 60, 140), "the box's edges");
            Assert.False(IsRed(shown, 60, 110), "the box's inside");
            // The line runs down x = 150 from y = 20 to 180, so its midpoint is red.
            Assert.True(IsRed(shown, 150, 100), "the line");
        }
    }
}
