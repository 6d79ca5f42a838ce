/*
 * Shows a borderless splash window centred on the primary screen and painted from a bitmap
 * resource with per-pixel alpha. Open registers a window class whose procedure is the default one,
 * then loads the bitmap from this assembly's module and reads its size. It then creates a layered
 * popup of that size and hands the pixels to Windows through UpdateLayeredWindow, using a screen
 * DC and a memory DC. Failures are written to Trace instead of being thrown, and every GDI handle
 * Open acquires is released in its finally block. Close destroys the window, so it only does
 * something after Open has created one.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;


namespace GarreTor.Explorer
{
    class SplashScreen
    {

        /// <summary>
        /// Predefined cursor identifier passed as an integer resource pointer to LoadCursor with a
        /// null instance, which yields the system arrow cursor.
        /// </summary>
        private static readonly IntPtr IDC_ARROW = new IntPtr(32512);
        /// <summary>
        /// Integer resource id of the bitmap that LoadImage reads from this assembly's module.
        /// </summary>
        private const int SplashScreenResourceId = 101;
        /// <summary>
        /// Registered by RegisterClassEx and then named again in CreateWindowEx; the two uses must
        /// match for the window to be created.
        /// </summary>
        private const string SplashScreenClassName = "WpfSplashScreen";

        //Had to declare this guy witha  static because after a while the GC was collecting it.
        private static readonly NativeWin32.WindowProc _splashWndProc =
            new NativeWin32.WindowProc(NativeWin32.DefWindowProc);
        
        /// <summary>
        /// Window handle from CreateWindowEx; zero before Open creates a window and again after
        /// Close.
        /// </summary>
        private IntPtr _splashScreenHwnd;

        #region Nested Types

        private class DllNames
        {
            internal const string Gdi32 = "Gdi32.dll";
            internal const string User32 = "User32.dll";
        }

        /// <summary>
        /// Sequential layout so the two ints marshal in the same order as the Win32 POINT
        /// structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            internal POINT(int xx, int yy)
            {
                this.x = xx;
                this.y = yy;
            }
            internal int x;
            internal int y;
        }

        /// <summary>
        /// Sequential layout matching the Win32 SIZE structure; Open fills it with the bitmap's
        /// width and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SIZE
        {
            internal SIZE(int cxx, int cyy)
            {
                this.cx = cxx;
                this.cy = cyy;
            }
            internal int cx;
            internal int cy;
        }

        /// <summary>
        /// Declared as a class, so it is passed by reference to RegisterClassEx without a ref
        /// keyword.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WNDCLASSEX
        {
            /// <summary>
            /// RegisterClassEx checks cbSize, so it is initialised to the marshalled size of this
            /// class.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(WNDCLASSEX));
            public int style;
            /// <summary>
            /// Marshalled as a native function pointer that Windows calls for each message sent to
            /// windows of this class.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public NativeWin32.WindowProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
            public IntPtr hSmIcon;
        }

        /// <summary>
        /// Filled by GetBitmapInformation; Open reads only bmWidth and bmHeight from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public Int16 bmPlanes;
            public Int16 bmBitsPixel;
            public IntPtr bmBits;
        }

        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous, matching the native layout UpdateLayeredWindow
        /// expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BLENDFUNCTION
        {
            internal byte BlendOp;
            internal byte BlendFlags;
            internal byte SourceConstantAlpha;
            internal byte AlphaFormat;
        }

        /// <summary>
        /// Return type for the GDI and layered-window imports, so results can be compared against
        /// Win32True.
        /// </summary>
        private enum BOOL
        {
            Win32False = 0,
            Win32True = 1,
        }

        /// <summary>
        /// P/Invoke signatures and Win32 constants used by Open and Close.
        /// </summary>
        private static class NativeWin32
        {
            /// <summary>
            /// Same shape as DefWindowProc, so the static delegate can wrap that import directly.
            /// </summary>
            public delegate IntPtr WindowProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// Extended and normal window styles combined in the CreateWindowEx call.
            /// </summary>
            public const uint WS_EX_LAYERED = 0x00080000;

            public const uint WS_EX_PALETTEWINDOW = 0x00000188;

            public const uint WS_POPUP = 0x80000000;

            public const uint WS_VISIBLE = 0x10000000;

            /// <summary>
            /// Flag values for the AnimateWindow import.
            /// </summary>
            public const uint AW_HOR_POSITIVE = 0x00000001;

            public const uint AW_HOR_NEGATIVE = 0x00000002;

            public const uint AW_VER_POSITIVE = 0x00000004;

            public const uint AW_VER_NEGATIVE = 0x00000008;

            public const uint AW_CENTER = 0x00000010;

            public const uint AW_HIDE = 0x00010000;

            public const uint AW_ACTIVATE = 0x00020000;

            public const uint AW_SLIDE = 0x00040000;

            public const uint AW_BLEND = 0x00080000;

            /// <summary>
            /// GetSystemMetrics indexes for the primary screen's width and height in pixels.
            /// </summary>
            public const int SM_CXSCREEN = 0;

            public const int SM_CYSCREEN = 1;

            public const int CS_HREDRAW = 0x0001;

            public const int CS_VREDRAW = 0x0002;


            /// <summary>
            /// UpdateLayeredWindow mode flags; Open passes ULW_ALPHA.
            /// </summary>
            public const int ULW_COLORKEY = 0x00000001;

            public const int ULW_ALPHA = 0x00000002;

            public const int ULW_OPAQUE = 0x00000004;


            /// <summary>
            /// Values for BLENDFUNCTION's BlendOp and AlphaFormat fields.
            /// </summary>
            public const byte AC_SRC_OVER = 0x00;

            public const byte AC_SRC_ALPHA = 0x01;


            [DllImport(DllNames.User32, CharSet = CharSet.Unicode)]
            public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

            [DllImport(DllNames.User32, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern short RegisterClassEx([In] WNDCLASSEX lpWndClass);

            [DllImport(DllNames.User32, SetLastError = true)]
            public static extern bool DestroyWindow(IntPtr hWnd);

            [DllImport(DllNames.User32, SetLastError = true)]
            public static extern int AnimateWindow(IntPtr winHandle, uint timeinMilliSecs, uint flags);

            [DllImport(DllNames.User32, SetLastError = true)]
            public static extern int ReleaseDC(IntPtr handle, IntPtr hDC);

            [DllImport(DllNames.Gdi32, SetLastError = true)]
            public static extern BOOL DeleteDC(IntPtr hdc);

            [DllImport(DllNames.Gdi32, SetLastError = true)]
            public static extern BOOL DeleteObject(IntPtr hObject);

            [DllImport(DllNames.Gdi32, SetLastError = true)]
            public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

            [DllImport(DllNames.Gdi32, SetLastError = true)]
            public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

            [DllImport(DllNames.User32, SetLastError = true)]
            public static extern IntPtr GetDC(IntPtr hWnd);

            [DllImport(DllNames.User32, SetLastError = true)]
            public static extern BOOL UpdateLayeredWindow(IntPtr hWnd, IntPtr hdcDest, ref POINT pptDst, ref SIZE size, IntPtr hdcSource, ref POINT pptSource, uint rgbColor, ref BLENDFUNCTION blendFunction, uint dwFlags);

            /// <summary>
            /// Bound to the GetObjectW entry point under another name; it returns 0 when it fails.
            /// </summary>
            [DllImport(DllNames.Gdi32, EntryPoint = "GetObjectW", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int GetBitmapInformation(IntPtr hgdiobj, int cbBuffer, ref BITMAP lpvObject);

            [DllImport(DllNames.User32, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

            [DllImport(DllNames.User32, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr LoadImage(IntPtr hInstance, IntPtr lpBitmapName, UInt32 type, int cxDesired, int cyDesired, UInt32 fuLoad);

            [DllImport(DllNames.User32, CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr DefWindowProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

            [DllImport(DllNames.User32, SetLastError = true)]
            public static extern int GetSystemMetrics(int nIndex);
        }

        #endregion

        /// <summary>
        /// Windows lets only the creating thread destroy a window, so call Close on the thread that
        /// ran Open. If Open never created a window, DestroyWindow is given a zero handle and its
        /// failure is ignored.
        /// </summary>
        public void Close()
        {
            NativeWin32.DestroyWindow(_splashScreenHwnd);
            _splashScreenHwnd = IntPtr.Zero;
        }

        /// <summary>
        /// The window stays on screen until Close is called; Open returns without throwing whether
        /// or not it succeeds.
        /// </summary>
        public void Open()
        {
            // Module handle used both to register the class and to find the bitmap resource.
            IntPtr hInstance = Marshal.GetHINSTANCE(typeof(SplashScreen).Module);

            WNDCLASSEX wndClass = new WNDCLASSEX
            {
                style = NativeWin32.CS_HREDRAW | NativeWin32.CS_VREDRAW,
                lpfnWndProc = _splashWndProc,
                cbClsExtra = 0,
                cbWndExtra = 0,
                hInstance = hInstance,
                hCursor = NativeWin32.LoadCursor(IntPtr.Zero, IDC_ARROW),
                hbrBackground = IntPtr.Zero,
                lpszClassName = SplashScreenClassName,
                lpszMenuName = String.Empty
            };

            // Registration returning 0, for example because the class name is already registered
            // in this process, ends Open before any window exists.
            var res = NativeWin32.RegisterClassEx(wndClass);

            if (res == 0)
            {
                return;
            };

            // All handles start at zero so the finally block can tell which ones were acquired
            // before a failure.
            IntPtr hdcSrc = IntPtr.Zero, hdcDest = IntPtr.Zero;
            IntPtr hBitmap = IntPtr.Zero, hOldBitmap = IntPtr.Zero;
            try
            {
                BITMAP bm = new BITMAP();

                // Loads the bitmap resource by its integer id from this module.
                hBitmap = NativeWin32.LoadImage(hInstance, new IntPtr(SplashScreenResourceId),
                    0, 0, 0, 0x00002000);

                if (hBitmap == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Fills bm so the window and the UpdateLayeredWindow call can be sized to the
                // bitmap.
                if (NativeWin32.GetBitmapInformation(hBitmap, Marshal.SizeOf(typeof(BITMAP)), ref bm) == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                int screenX = NativeWin32.GetSystemMetrics(NativeWin32.SM_CXSCREEN);
                int screenY = NativeWin32.GetSystemMetrics(NativeWin32.SM_CYSCREEN);

                // Centres the bitmap; a 1920x1080 screen and a 400x300 bitmap give x = 760 and y =
                // 390.
                int x = (screenX - bm.bmWidth) / 2;
                int y = (screenY - bm.bmHeight) / 2;

                // A layered window shows nothing until UpdateLayeredWindow gives it content, even
                // though WS_VISIBLE is set.
                _splashScreenHwnd = NativeWin32.CreateWindowEx(
                    NativeWin32.WS_EX_LAYERED | NativeWin32.WS_EX_PALETTEWINDOW,
                     SplashScreenClassName, String.Empty, NativeWin32.WS_POPUP | NativeWin32.WS_VISIBLE,
                    x, y, bm.bmWidth, bm.bmHeight, IntPtr.Zero, IntPtr.Zero, hInstance, IntPtr.Zero);

                // A null window handle gives the screen DC, which also serves as the destination
                // DC below.
                hdcSrc = NativeWin32.GetDC(IntPtr.Zero);
                if (hdcSrc == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Memory DC compatible with the screen, used to hold the bitmap as the source of
                // the update.
                hdcDest = NativeWin32.CreateCompatibleDC(hdcSrc);
                if (hdcDest == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Keeps the previously selected bitmap so it can be put back before hBitmap is
                // deleted.
                hOldBitmap = NativeWin32.SelectObject(hdcDest, hBitmap);
                if (hOldBitmap == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Copies the whole bitmap from source origin (0,0) to the window's screen position
                // (x,y).
                SIZE size = new SIZE(bm.bmWidth, bm.bmHeight);
                POINT sPoint = new POINT(0, 0);
                POINT wPoint = new POINT(x, y);
                // Per-pixel alpha with full constant opacity, applied by the ULW_ALPHA flag passed
                // below; the colour key is then ignored.
                BLENDFUNCTION bFunction = new BLENDFUNCTION
                                              {
                                                  AlphaFormat = NativeWin32.AC_SRC_ALPHA,
                                                  BlendOp = NativeWin32.AC_SRC_OVER,
                                                  BlendFlags = 0,
                                                  SourceConstantAlpha = 255,

                                              };

                // Hands the memory DC's pixels to the layered window; on success the splash
                // becomes visible.
                BOOL b = NativeWin32.UpdateLayeredWindow(_splashScreenHwnd, hdcSrc, ref wPoint, ref size, hdcDest,
                                                         ref sPoint, 0x00FFFFFF, ref bFunction,
                                                         NativeWin32.ULW_ALPHA);
                if (b != BOOL.Win32True)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch(Exception ex)
            {
                // Any failure after CreateWindowEx leaves _splashScreenHwnd set, so Close still
                // destroys that window.
                Trace.WriteLine(ex.Message);
                return;
            }
            finally
            {
                // The finally block runs on success and after the catch block's return alike.
                NativeWin32.ReleaseDC(IntPtr.Zero, hdcSrc);

                if (hBitmap != IntPtr.Zero)
                {
                    // GDI cannot delete a bitmap that is still selected into a DC, so the old one
                    // is selected back first.
                    NativeWin32.SelectObject(hdcDest, hOldBitmap);
                    NativeWin32.DeleteObject(hBitmap);
                }
                // Deletes the memory DC after its bitmap has been swapped back out.
                NativeWin32.DeleteDC(hdcDest);
            }
        }
    }
}
