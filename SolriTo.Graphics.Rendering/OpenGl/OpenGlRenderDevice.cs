/*
 * Binds an OpenGL rendering context to a Windows Forms window and drives fixed-function drawing
 * into it. Initialize must run first, because every Gl call goes to the context it makes current;
 * Uninitialize tears that context down. Textures are loaded from files and shared by name under a
 * reference count: CompileMesh takes a reference and FreeCompiledMesh gives it back.
 * DrawCompiledMesh reads positions, normals and texture coordinates straight out of the mesh's
 * vertex array. Text uses 256 display lists built once for each font and size pair.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

using Tao.Platform.Windows;
using Tao.OpenGl;

using SolriTo.Graphics.Modeling;
using SolriTo.Graphics.Math;

namespace SolriTo.Graphics.Rendering.OpenGl
{

    public class OpenGlRenderDevice : IRenderDevice
    {
        #region Constants

        /// <summary>
        /// Requested depth buffer precision, written into the pixel format descriptor;
        /// ChoosePixelFormat may return a format with fewer bits.
        /// </summary>
        const int DEFAULT_DEPTH_BITS = 32;

        // Byte offset in a Vertex of the transformed texture coordinates, normal and position that are drawn
        static readonly long TRANSFORMED_VERTEX_OFFSET = (long)Marshal.OffsetOf(typeof(Vertex), "m_transTexCoordU");

        #endregion

        #region Members

        // Window
        private IntPtr m_hwnd = IntPtr.Zero;

        // Device context
        private IntPtr m_hdc = IntPtr.Zero;

        // Rendering context
        private IntPtr m_hrc = IntPtr.Zero;

        // Texture pool
        private Hashtable m_texturePool = new Hashtable();
        /// <summary>
        /// Maps a file name to how many compiled meshes hold that texture, while m_texturePool maps
        /// the same name to its GL texture id. Entries are added together in AllocateTexture and
        /// removed together in ReleaseTexture.
        /// </summary>
        private Hashtable m_textureRefs = new Hashtable();

        // font pool
        private Hashtable m_fonts = new Hashtable();

        // Resolution
        private int m_width = 0;
        /// <summary>
        /// Stored by Resize and read by the projection setup for the aspect ratio and the
        /// orthographic bounds.
        /// </summary>
        private int m_height = 0;

        // Texture path
        private string m_texturePath = Directory.GetCurrentDirectory();

        #endregion

        #region Constructors

        public OpenGlRenderDevice()
        {
        }

        #endregion

        #region Methods from IRenderDevice

        /// <summary>
        /// Optionally switches the display mode, then creates and activates the GL context and sets
        /// the default render state. There is only one return statement, so the result is always
        /// true.
        /// </summary>
        public bool Initialize(Form form, int width, int height, int bpp, bool fullscreen)
        {
            // Set fullscreen if wanted
            if (fullscreen)
            {
                Gdi.DEVMODE mode = new Gdi.DEVMODE();
                // Win32 reads dmSize to identify the structure, and dmFields to know which of the
                // mode fields are filled in.
                mode.dmSize = (short)Marshal.SizeOf(mode);
                mode.dmPelsWidth = width;
                mode.dmPelsHeight = height;
                mode.dmBitsPerPel = bpp;
                mode.dmFields = (int)(Gdi.DM_PELSWIDTH | Gdi.DM_PELSHEIGHT | Gdi.DM_BITSPERPEL);

                User.ChangeDisplaySettings(ref mode, User.CDS_FULLSCREEN);
            }

            // Create the pixel format for the device context
            Gdi.PIXELFORMATDESCRIPTOR pfd = new Gdi.PIXELFORMATDESCRIPTOR();
            pfd.nSize = (short)Marshal.SizeOf(pfd);
            pfd.nVersion = 1;
            pfd.iPixelType = Gdi.PFD_TYPE_RGBA;
            pfd.cColorBits = (byte)bpp;
            pfd.iLayerType = Gdi.PFD_MAIN_PLANE;
            pfd.cDepthBits = OpenGlRenderDevice.DEFAULT_DEPTH_BITS;
            pfd.dwFlags = Gdi.PFD_DRAW_TO_WINDOW | Gdi.PFD_SUPPORT_OPENGL | Gdi.PFD_DOUBLEBUFFER;

            // Retrieve the OS graphical device context
            m_hwnd = form.Handle;
            m_hdc = User.GetDC(m_hwnd);

            // Select the pixel format
            Gdi.SetPixelFormat(m_hdc, Gdi.ChoosePixelFormat(m_hdc, ref pfd), ref pfd);

            // Create a rendering context
            m_hrc = Wgl.wglCreateContext(m_hdc);

            // Make it the active rendering context
            Wgl.wglMakeCurrent(m_hdc, m_hrc);

            //
            // Initialize the rendering context
            //
            Resize(width, height);

            // Enable smooth shading
            Gl.glShadeModel(Gl.GL_SMOOTH);                          

            // Default background is black
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);

            // Depth settings
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // SetOrthogonalProjection turns depth testing and lighting off again, and
            // SetPerspectiveProjection turns them back on.
            Gl.glEnable(Gl.GL_LIGHTING);

            // Enable alpha blending
            Gl.glEnable(Gl.GL_BLEND);
            // Standard source-over blending: the result is src*alpha + dst*(1-alpha).
            // DrawCompiledMesh disables GL_BLEND after drawing a translucent mesh, so blending
            // stays off from then until it is enabled again.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // Enable backface culling
            Gl.glEnable(Gl.GL_CULL_FACE);

            // Depth testing
            Gl.glDepthFunc(Gl.GL_LEQUAL);                           

            // Really nice perspective calculations
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);

            // Set the lighting model
            Gl.glLightModeli(Gl.GL_LIGHT_MODEL_COLOR_CONTROL, Gl.GL_SEPARATE_SPECULAR_COLOR);

            // Clear the back buffer
            Clear(Color.Black);

            return true;
        }
        
        public void Uninitialize()
        {
            // Release the rendering context and the device context
            Wgl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero);
            // The context is detached before it is deleted, and the DC is released only after
            // that.
            Wgl.wglDeleteContext(m_hrc);
            User.ReleaseDC(m_hwnd, m_hdc);

            // Restore the display mode
            User.ChangeDisplaySettings(IntPtr.Zero, 0);
        }
        
        public ICompiledMesh CompileMesh(Mesh mesh)
        {
            // An empty texture name means the material is untextured. Otherwise the texture is
            // loaded, or its reference count is raised if it is already loaded.
            if (mesh.Material.Texture != "")
                AllocateTexture(mesh.Material.Texture);

            OpenGlCompiledMesh compMesh = new OpenGlCompiledMesh();
            compMesh.m_device = this;
            compMesh.m_mesh = mesh;
            compMesh.m_texture = mesh.Material.Texture;

            return compMesh;
        }

        public void UpdateCompiledMesh(ICompiledMesh mesh, UpdateCompiledMeshOptions options)
        {
        }

        public void FreeCompiledMesh(ICompiledMesh mesh)
        {
            OpenGlCompiledMesh compMesh = mesh as OpenGlCompiledMesh;

            // Drops one reference; ReleaseTexture deletes the GL texture when the count reaches
            // zero.
            if (compMesh.m_texture != "")
                ReleaseTexture(compMesh.m_texture);
        }

        /// <summary>
        /// Meshes with no vertices, or with diffuse alpha 0, are skipped. Texture and blend state
        /// are switched on only for this draw and switched off afterwards. For example, a diffuse
        /// alpha of 0.5 enables blending and then disables it again.
        /// </summary>
        public unsafe void DrawCompiledMesh(ICompiledMesh mesh)
        {
            OpenGlCompiledMesh compMesh = mesh as OpenGlCompiledMesh;

            if (compMesh.Mesh.Vertices.Length == 0 || compMesh.Mesh.Material.Diffuse[3]==0)
                return;

            bool useTexture = false;
            bool useAlpha = false;

            if (compMesh.Mesh.Material.Texture != "")
            {
                useTexture = true;
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                // The id is looked up by material texture name, so that name must still be
                // allocated in the pool.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, (int)m_texturePool[compMesh.Mesh.Material.Texture]);
                Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            }

            if (compMesh.Mesh.Material.Diffuse[3] != 1)
            {
                useAlpha = true;
                Gl.glEnable(Gl.GL_BLEND);
            }

            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_AMBIENT, compMesh.Mesh.Material.Ambient);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_DIFFUSE, compMesh.Mesh.Material.Diffuse);
            Gl.glMaterialfv(Gl.GL_FRONT_AND_BACK, Gl.GL_SPECULAR, compMesh.Mesh.Material.Specular);
            Gl.glMaterialf(Gl.GL_FRONT_AND_BACK, Gl.GL_SHININESS, compMesh.Mesh.Material.Shininess);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);

            // Pinning keeps the garbage collector from moving the arrays while GL reads client
            // memory through these pointers during glDrawElements.
            fixed (Vertex* vertex = &compMesh.Mesh.Vertices[0])
            fixed (int* index = &compMesh.Mesh.Indices[0])
            {
                // For each Vertex, GL reads 2 texture-coordinate floats, 3 normal floats and 3
                // position floats, starting at the transformed offset. A stride of sizeof(Vertex)
                // skips the remaining fields to reach the next vertex.
                Gl.glInterleavedArrays(Gl.GL_T2F_N3F_V3F, sizeof(Vertex), new IntPtr((long)vertex + TRANSFORMED_VERTEX_OFFSET));
                // Every three 32-bit indices form one triangle, so 36 indices draw 12 triangles.
                Gl.glDrawElements(Gl.GL_TRIANGLES, compMesh.Mesh.Indices.Length, Gl.GL_UNSIGNED_INT, new IntPtr(index));
            }

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            // Texturing is turned off so that a following untextured mesh does not sample the last
            // bound texture.
            if (useTexture)
            {
                Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
            }

            if (useAlpha)
            {
                Gl.glDisable(Gl.GL_BLEND);
            }
        }

        public void Clear(Color color)
        {
            // Converts 0–255 channels to the 0–1 range, so 255 becomes 1.0 and 128 becomes about
            // 0.502. The depth buffer is cleared too.
            Gl.glClearColor(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
        }

        public void Resize(int width, int height)
        {
            Gl.glViewport(0, 0, width, height);		

            m_width = width;
            m_height = height;
        }
        
        public void SwapBuffers()
        {
            Gl.glFlush();
            // glFinish blocks until all queued GL work has completed before the back buffer is
            // presented.
            Gl.glFinish();
            Gdi.SwapBuffers(m_hdc);
        }

        public void SetPerspectiveProjection(float fov, float nearClip, float farClip)
        {
            Gl.glEnable(Gl.GL_DEPTH_TEST);						    
            Gl.glEnable(Gl.GL_LIGHTING);

            Gl.glMatrixMode(Gl.GL_PROJECTION);					    
            Gl.glLoadIdentity();					
            // The aspect ratio comes from the stored size, for example 800x600 gives 1.333.
            // gluPerspective takes the vertical field of view in degrees. The modelview matrix is
            // selected but not reset; SetView loads it afresh.
            Glu.gluPerspective(fov,(double)m_width / (double)m_height, nearClip, farClip);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);					    
        }

        public void SetOrthogonalProjection()
        {
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            // Passing bottom=m_height and top=0 puts y=0 at the top of the window with y growing
            // downward, matching window pixels. DrawText positions text in this space.
            Glu.gluOrtho2D(0,m_width,m_height,0);
            
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
        }

        public void SetView(float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ)
        {
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            Glu.gluLookAt(eyeX, eyeY, eyeZ, centerX, centerY, centerZ, upX, upY, upZ);
        }

        public void DebugDrawBox(BoundingBox box)
        {
            // The enable, current colour and polygon state is saved so that wireframe mode, red
            // colour and disabled lighting do not leak out. The 24 vertices form the six faces of
            // the box, four corners each.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_POLYGON_BIT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glColor3ub(255, 0, 0);
            Gl.glBegin(Gl.GL_QUADS);
                Gl.glVertex3f(box.Max.X, box.Max.Y, box.Min.Z);
                Gl.glVertex3f(box.Min.X, box.Max.Y, box.Min.Z);
                Gl.glVertex3f(box.Min.X, box.Max.Y, box.Max.Z);
                Gl.glVertex3f(box.Max.X, box.Max.Y, box.Max.Z);
                Gl.glVertex3f(box.Max.X, box.Min.Y, box.Max.Z);
                Gl.glVertex3f(box.Min.X, box.Min.Y, box.Max.Z);
                Gl.glVertex3f(box.Min.X, box.Min.Y, box.Min.Z);
                Gl.glVertex3f(box.Max.X, box.Min.Y, box.Min.Z);
                Gl.glVertex3f(box.Max.X, box.Max.Y, box.Max.Z);
                Gl.glVertex3f(box.Min.X, box.Max.Y, box.Max.Z);
                Gl.glVertex3f(box.Min.X, box.Min.Y, box.Max.Z);
                Gl.glVertex3f(box.Max.X, box.Min.Y, box.Max.Z);
                Gl.glVertex3f(box.Max.X, box.Min.Y, box.Min.Z);
                Gl.glVertex3f(box.Min.X, box.Min.Y, box.Min.Z);
                Gl.glVertex3f(box.Min.X, box.Max.Y, box.Min.Z);
                Gl.glVertex3f(box.Max.X, box.Max.Y, box.Min.Z);
                Gl.glVertex3f(box.Min.X, box.Max.Y, box.Max.Z);
                Gl.glVertex3f(box.Min.X, box.Max.Y, box.Min.Z);
                Gl.glVertex3f(box.Min.X, box.Min.Y, box.Min.Z);
                Gl.glVertex3f(box.Min.X, box.Min.Y, box.Max.Z);
                Gl.glVertex3f(box.Max.X, box.Max.Y, box.Min.Z);
                Gl.glVertex3f(box.Max.X, box.Max.Y, box.Max.Z);
                Gl.glVertex3f(box.Max.X, box.Min.Y, box.Max.Z);
                Gl.glVertex3f(box.Max.X, box.Min.Y, box.Min.Z);
            Gl.glEnd();
            Gl.glPopAttrib();
        }

        public void DebugDrawLine(Vector p1, Vector p2)
        {
            // Depth testing is disabled here so the line shows even behind geometry; glPopAttrib
            // restores it.
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_CURRENT_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glColor3ub(255, 0, 0);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex3f(p1.X, p1.Y, p1.Z);
            Gl.glVertex3f(p2.X, p2.Y, p2.Z);
            Gl.glEnd();
            Gl.glPopAttrib();
        }

        public void SetLight(int index, Vector position, float[] ambient, float[] diffuse, float[] specular)
        {
            // A w of 1 makes this a positional light. GL transforms the position by the modelview
            // matrix current at this call, so calling after SetView gives world coordinates.
            Gl.glLightfv(Gl.GL_LIGHT0 + index, Gl.GL_POSITION, new float[] { 
                position.X, 
                position.Y, 
                position.Z,
                1.0f
            });
            
            Gl.glLightfv(Gl.GL_LIGHT0 + index, Gl.GL_AMBIENT, ambient);
            Gl.glLightfv(Gl.GL_LIGHT0 + index, Gl.GL_DIFFUSE, diffuse);
            Gl.glLightfv(Gl.GL_LIGHT0 + index, Gl.GL_SPECULAR, specular);

            // The GL light enums are consecutive, so index 2 selects GL_LIGHT2.
            Gl.glEnable(Gl.GL_LIGHT0 + index); 
        }

        public void RemoveLight(int index)
        {
            Gl.glDisable(Gl.GL_LIGHT0 + index);
        }

        /// <summary>
        /// Returns the GL id for the file, taking a new reference. A file already in the pool only
        /// has its count raised. If loading the bitmap throws, the generated id is still stored
        /// with a count of 1 but no image data.
        /// </summary>
        private int AllocateTexture(string filename)
        {
            if(m_texturePool.ContainsKey(filename))
            {
                m_textureRefs[filename] = (int)m_textureRefs[filename]+1;
                return (int)m_texturePool[filename];
            }

            int textureId;
            Gl.glGenTextures(1, out textureId);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);

            try
            {
                Bitmap img = new Bitmap(Path.Combine(m_texturePath, filename));
                // Locking as 32bpp ARGB gives bytes in B,G,R,A order in memory, which is why the
                // upload uses GL_BGRA_EXT.
                System.Drawing.Imaging.BitmapData data = img.LockBits(
                    new System.Drawing.Rectangle(0, 0, img.Width, img.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, 
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, img.Width, img.Height, 0, 
                    Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, data.Scan0);

                img.UnlockBits(data);

                img.Dispose();
                img = null;
            }
            catch
            {
            }

            // Texture parameters apply to the bound id and are set even when no image was
            // uploaded.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);

            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);

            m_textureRefs[filename] = 1;
            m_texturePool[filename] = textureId;

            return textureId;
        }

        /// <summary>
        /// Returns the remaining reference count, or -1 for an unknown name. For example, two
        /// allocations followed by two releases give 1 and then 0, and at 0 the GL texture and both
        /// table entries are removed.
        /// </summary>
        private int ReleaseTexture(string filename)
        {
            if (m_texturePool.ContainsKey(filename))
            {
                int refCount = (int)m_textureRefs[filename]-1;
                m_textureRefs[filename] = refCount;

                if(refCount == 0)
                {
                    int textureId = (int)m_texturePool[filename];
                    Gl.glDeleteTextures(1,ref textureId);
                    m_textureRefs.Remove(filename);
                    m_texturePool.Remove(filename);
                }

                return refCount;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Fonts are built on first use and cached under the name joined to the size, so "Arial"
        /// with 12 is stored as "Arial12". Each line of the text is drawn below the previous one.
        /// </summary>
        public void DrawText(string text, string font, Color color, int size, int x, int y)
        {
            int listBase;

            if (!m_fonts.ContainsKey(font+size))
                listBase = LoadFont(font, size);
            else
                listBase = (int)m_fonts[font + size];

            foreach(string line in text.Split('\n'))
            {
                // An identity modelview makes the raster position depend only on the projection,
                // which under SetOrthogonalProjection means window pixels. The matrix is restored
                // after each line.
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();

                // Position the text
                Gl.glColor4ub(color.R,color.G,color.B,color.A);
                // The colour must be set before glRasterPos, because GL captures the current
                // colour into the raster colour at that call.
                Gl.glRasterPos2i(x, y);
                Gl.glPushAttrib(Gl.GL_LIST_BIT);
                // Each byte of the string is added to this base, so byte 65 calls list
                // listBase+65.
                Gl.glListBase(listBase);
                Gl.glCallLists(line.Length,Gl.GL_UNSIGNED_BYTE,Encoding.Default.GetBytes(line));
                Gl.glPopAttrib();
                Gl.glPopMatrix();

                // Moves down by the font size in pixels, so with size 16 and y 10 the lines land
                // at 10, 26 and 42.
                y += size;
            }
        }

        private int LoadFont(string name, int size)
        {
            // Reserves 256 consecutive lists, one for each character code 0–255.
            int listBase = Gl.glGenLists(256);

            IntPtr fontHandle = Gdi.CreateFont(
                -size,
                0,                      // Default width
                0,                      // Angle of escapement
                0,                      // Orientation angle
                Gdi.FW_BOLD,            // Font weight
                false,                  // Italic
                false,                  // Underline
                false,                  // Strikeout
                Gdi.ANSI_CHARSET,       // Character set identifier
                Gdi.OUT_TT_PRECIS,      // Output precision
                Gdi.CLIP_DEFAULT_PRECIS,// Clipping precision
                Gdi.ANTIALIASED_QUALITY,// Output quality
                Gdi.FF_DONTCARE ,       // Pitch and family
                name);					// Typeface name

            // The font is selected into the DC only while the bitmaps are generated; the display
            // lists keep the glyphs after the font is deleted.
            IntPtr oldFont = Gdi.SelectObject(m_hdc, fontHandle);

            Wgl.wglUseFontBitmaps(m_hdc, 0, 256, listBase);

            Gdi.SelectObject(m_hdc, oldFont);
            Gdi.DeleteObject(fontHandle);

            m_fonts[name+size] = listBase;

            return listBase;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Joined with the file name when a texture is first loaded; textures already in the pool
        /// are keyed by file name alone and are not reloaded.
        /// </summary>
        public string TexturePath
        {
            get { return m_texturePath; }
            set { m_texturePath = value; }
        }

        #endregion

    }

}
