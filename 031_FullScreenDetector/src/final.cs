/*
 * Reports whether the foreground window is at least as large as the primary display. A lazily
 * created shared instance keeps the primary screen, the foreground window's screen and its handle
 * from the latest check, for the getters to expose. Desktop and shell windows are skipped. Only
 * width and height are compared, not position.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FullScreenDetector
{
    public class CFullScreenDetector
    {
        #region INSTANCE
        /// <summary>
        /// Created on first access of Instance and then reused.
        /// </summary>
        private static CFullScreenDetector _instance;
        public static CFullScreenDetector Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CFullScreenDetector();
                }
                return _instance;
            }
        }
        #endregion

        #region Options

        /// <summary>
        /// Null after any check where the foreground handle is zero, the desktop or the shell.
        /// </summary>
        private Screen _currentAppOnSrn;
        public Screen _CurrentAppOnSrn { get { return _currentAppOnSrn; } }

        private Screen _mainDisplayScreen;
        public Screen _MainDisplayScreen { get { return _mainDisplayScreen; } }

        private IntPtr _currentAppWnd;
        public IntPtr _CurrentAppWnd { get { return _currentAppWnd; } }

        #endregion

        #region DLLIMPORT

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowRect(IntPtr hwnd, out RECT rc);
        #endregion

        #region Main Code

        public bool CurrentAppFullScreenOnMainDisplay()
        {
            //메인 디스플레이가 아닌 보조 디스플레이에서 실행 중인 프로그램
            //메인 디스플레이를 가득 채우는 풀스크린으로 실행 중일 경우도 체크하기 위함.
            bool result = false;
            // Clearing both screens first means the getters show only this call's results.
            _mainDisplayScreen = null;
            _currentAppOnSrn = null;

            IntPtr desktopHandle = GetDesktopWindow();
            IntPtr shellHandle = GetShellWindow();

            _mainDisplayScreen = Screen.PrimaryScreen;
            _currentAppWnd = GetForegroundWindow();

            if (!_currentAppWnd.Equals(IntPtr.Zero) &&
                !_currentAppWnd.Equals(desktopHandle) &&
                !_currentAppWnd.Equals(shellHandle))
            {
                RECT rect;
                GetWindowRect(_currentAppWnd, out rect); 
                // Screen.FromHandle picks the display holding the largest part of the window, so a
                // window spanning two displays passes only if most of it lies on the primary.
                _currentAppOnSrn = Screen.FromHandle(_currentAppWnd);
                if (_currentAppOnSrn.Primary)
                {
                    // Example: a window from Left 0 to Right 1920 and Top 0 to Bottom 1080 on a
                    // 1920 by 1080 primary passes, while a 1920 by 1040 window fails.
                    int appWidth = rect.Right - rect.Left;
                    int appHeight = rect.Bottom - rect.Top;

                    int mainDisplayWidth;
                    int mainDisplayHeight;
                    mainDisplayWidth = _mainDisplayScreen.Bounds.Width;
                    mainDisplayHeight = _mainDisplayScreen.Bounds.Height;

                    if (appWidth >= mainDisplayWidth &&
                        appHeight >= mainDisplayHeight)
                    {
                        result = true;
                    }
                }
            }


            return result;
        }
        #endregion
    }

    /// <summary>
    /// Sequential layout keeps the fields in the order GetWindowRect fills them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
