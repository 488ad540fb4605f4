// Stand-in for Tao.Platform.Windows' User (Windows' user32.dll): only the members that
// OpenGlRenderDevice calls. A window's device context is its X window (see Glx.cs). A display-mode
// switch is a device's and cannot be had under X11 here: ChangeDisplaySettings changes nothing.
using System;

namespace Tao.Platform.Windows
{
    public static class User
    {
        public const int CDS_FULLSCREEN = 0x00000004;
        public const int DISP_CHANGE_SUCCESSFUL = 0;

        public static IntPtr GetDC(IntPtr windowHandle)
        {
            return windowHandle;
        }

        // The device context is the window itself: nothing to release
        public static int ReleaseDC(IntPtr windowHandle, IntPtr deviceContext)
        {
            return 1;
        }

        public static int ChangeDisplaySettings(ref Gdi.DEVMODE devMode, int flags)
        {
            return DISP_CHANGE_SUCCESSFUL;
        }

        public static int ChangeDisplaySettings(IntPtr devMode, int flags)
        {
            return DISP_CHANGE_SUCCESSFUL;
        }
    }
}
