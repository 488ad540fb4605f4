// Stand-in for Tao.Platform.Windows' Gdi (Windows' gdi32.dll): only the members that
// OpenGlRenderDevice calls. A pixel format is a GLX visual, a font an X core font, and
// SwapBuffers is glXSwapBuffers (see Glx.cs).
using System;
using System.Runtime.InteropServices;

namespace Tao.Platform.Windows
{
    public static class Gdi
    {
        #region Constants

        public const int DM_BITSPERPEL = 0x00040000;
        public const int DM_PELSWIDTH = 0x00080000;
        public const int DM_PELSHEIGHT = 0x00100000;

        public const int PFD_TYPE_RGBA = 0;
        public const int PFD_MAIN_PLANE = 0;
        public const int PFD_DOUBLEBUFFER = 0x00000001;
        public const int PFD_DRAW_TO_WINDOW = 0x00000004;
        public const int PFD_SUPPORT_OPENGL = 0x00000020;

        public const int FW_BOLD = 700;
        public const int ANSI_CHARSET = 0;
        public const int OUT_TT_PRECIS = 4;
        public const int CLIP_DEFAULT_PRECIS = 0;
        public const int ANTIALIASED_QUALITY = 4;
        public const int FF_DONTCARE = 0;

        #endregion

        #region Structures

        [StructLayout(LayoutKind.Sequential)]
        public struct DEVMODE
        {
            public short dmSize;
            public int dmFields;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmBitsPerPel;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PIXELFORMATDESCRIPTOR
        {
            public short nSize;
            public short nVersion;
            public int dwFlags;
            public byte iPixelType;
            public byte cColorBits;
            public byte cDepthBits;
            public byte iLayerType;
        }

        #endregion

        #region Functions

        /// <summary>
        /// The device context is ignored, color bits are not passed on, and the result is the
        /// visual's ID, unlike Windows, which returns a 1-based format index for that device
        /// context.
        /// </summary>
        public static int ChoosePixelFormat(IntPtr deviceContext, ref PIXELFORMATDESCRIPTOR pixelFormatDescriptor)
        {
            int[] attributes = new int[6];
            int count = 0;

            if (pixelFormatDescriptor.iPixelType == PFD_TYPE_RGBA)
                attributes[count++] = Glx.GLX_RGBA;
            if ((pixelFormatDescriptor.dwFlags & PFD_DOUBLEBUFFER) != 0)
                attributes[count++] = Glx.GLX_DOUBLEBUFFER;
            if (pixelFormatDescriptor.cDepthBits > 0)
            {
                // The largest depth buffer the server has: a display may offer none of the size asked for
                attributes[count++] = Glx.GLX_DEPTH_SIZE;
                attributes[count++] = 1;
            }

            IntPtr visualInfo = Glx.glXChooseVisual(Glx.Display, Glx.XDefaultScreen(Glx.Display), attributes);
            if (visualInfo == IntPtr.Zero)
                return 0;

            // XVisualInfo: Visual* visual, VisualID visualid, ...
            int format = (int)Marshal.ReadIntPtr(visualInfo, IntPtr.Size);
            Glx.m_visuals[format] = visualInfo;
            return format;
        }

        public static bool SetPixelFormat(IntPtr deviceContext, int format, ref PIXELFORMATDESCRIPTOR pixelFormatDescriptor)
        {
            if (!Glx.m_visuals.ContainsKey(format))
                return false;

            Glx.m_pixelFormats[deviceContext] = Glx.m_visuals[format];
            return true;
        }

        public static bool SwapBuffers(IntPtr deviceContext)
        {
            Glx.glXSwapBuffers(Glx.Display, deviceContext);

            // The frame is on the screen when SwapBuffers returns, as for any other X client
            Glx.XSync(Glx.Display, false);
            return true;
        }

        /// <summary>
        /// Only height, weight and face name shape the font; unlike Windows, width, italic,
        /// underline, strike-out, charset, precision, quality and pitch arguments are ignored.
        /// </summary>
        public static IntPtr CreateFont(int height, int width, int escapement, int orientation, int weight,
            bool italic, bool underline, bool strikeOut, int charSet, int outputPrecision, int clipPrecision,
            int quality, int pitchAndFamily, string faceName)
        {
            string pattern = "-*-{0}-" + (weight >= FW_BOLD ? "bold" : "medium") + "-r-*-*-" + System.Math.Abs(height) + "-*-*-*-*-*-*-*";

            IntPtr font = Glx.XLoadQueryFont(Glx.Display, string.Format(pattern, faceName));
            if (font == IntPtr.Zero)
                font = Glx.XLoadQueryFont(Glx.Display, string.Format(pattern, "fixed"));
            if (font == IntPtr.Zero)
                font = Glx.XLoadQueryFont(Glx.Display, "fixed");
            return font;
        }

        public static IntPtr SelectObject(IntPtr deviceContext, IntPtr font)
        {
            object previous = Glx.m_fonts[deviceContext];
            Glx.m_fonts[deviceContext] = font;
            // Before any font is selected this gives IntPtr.Zero, where Windows returns the
            // context's default font.
            return previous == null ? IntPtr.Zero : (IntPtr)previous;
        }

        public static bool DeleteObject(IntPtr font)
        {
            return Glx.XFreeFont(Glx.Display, font) != 0;
        }

        #endregion
    }
}
