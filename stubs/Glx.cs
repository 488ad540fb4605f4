// Part of the stand-ins for Tao.Platform.Windows (Gdi, User, Wgl): what they do over X11 and GLX
// instead of GDI and WGL, through Debian's libX11.so.6 and libGL.so.1. A device context is the
// X window of a Windows Forms control (its Handle under Mono's X11 driver), reached through a
// second connection to the same display.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Tao.Platform.Windows
{
    internal static class Glx
    {
        #region X11 and GLX

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] internal static extern int XDefaultScreen(IntPtr display);
        [DllImport("libX11.so.6")] internal static extern IntPtr XLoadQueryFont(IntPtr display, string name);
        [DllImport("libX11.so.6")] internal static extern int XFreeFont(IntPtr display, IntPtr fontStruct);
        [DllImport("libX11.so.6")] internal static extern int XSync(IntPtr display, bool discard);

        [DllImport("libGL.so.1")] internal static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);
        [DllImport("libGL.so.1")] internal static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);
        [DllImport("libGL.so.1")] internal static extern void glXDestroyContext(IntPtr display, IntPtr context);
        [DllImport("libGL.so.1")] internal static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
        [DllImport("libGL.so.1")] internal static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);
        [DllImport("libGL.so.1")] internal static extern void glXUseXFont(IntPtr font, int first, int count, int listBase);

        internal const int GLX_RGBA = 4;
        internal const int GLX_DOUBLEBUFFER = 5;
        internal const int GLX_DEPTH_SIZE = 12;

        #endregion

        #region Members

        private static IntPtr m_display = IntPtr.Zero;

        // Pixel format (the visual id) to its XVisualInfo
        internal static Hashtable m_visuals = new Hashtable();

        // Device context to the XVisualInfo set as its pixel format
        internal static Hashtable m_pixelFormats = new Hashtable();

        // Device context to the XFontStruct selected into it
        internal static Hashtable m_fonts = new Hashtable();

        #endregion

        #region Properties

        internal static IntPtr Display
        {
            get
            {
                if (m_display == IntPtr.Zero)
                    m_display = XOpenDisplay(IntPtr.Zero);
                return m_display;
            }
        }

        #endregion
    }
}
