// Stand-in for Tao.Platform.Windows' Wgl (Windows' WGL in opengl32.dll): only the members that
// OpenGlRenderDevice calls, done with GLX on the device context's X window (see Glx.cs).
using System;
using System.Runtime.InteropServices;

namespace Tao.Platform.Windows
{
    public static class Wgl
    {
        public static IntPtr wglCreateContext(IntPtr deviceContext)
        {
            object visualInfo = Glx.m_pixelFormats[deviceContext];
            if (visualInfo == null)
                return IntPtr.Zero;

            return Glx.glXCreateContext(Glx.Display, (IntPtr)visualInfo, IntPtr.Zero, true);
        }

        /// <summary>
        /// Always true, unlike WGL, which returns false on a failed delete.
        /// </summary>
        public static bool wglDeleteContext(IntPtr renderingContext)
        {
            Glx.glXDestroyContext(Glx.Display, renderingContext);
            return true;
        }

        public static bool wglMakeCurrent(IntPtr deviceContext, IntPtr renderingContext)
        {
            return Glx.glXMakeCurrent(Glx.Display, deviceContext, renderingContext);
        }

        public static bool wglUseFontBitmaps(IntPtr deviceContext, int first, int count, int listBase)
        {
            object font = Glx.m_fonts[deviceContext];
            if (font == null || (IntPtr)font == IntPtr.Zero)
                return false;

            // XFontStruct: XExtData* ext_data, Font fid, ...
            Glx.glXUseXFont(Marshal.ReadIntPtr((IntPtr)font, IntPtr.Size), first, count, listBase);
            return true;
        }
    }
}
