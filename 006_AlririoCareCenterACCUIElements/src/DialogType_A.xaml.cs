/*
 * Shows a non-modal, title-only window placed at the main window's top-left corner, with clicks to
 * the main window blocked until it closes. ShowDlg fills the title and shows the window, and
 * _Closing restores the main window. A window-procedure hook added in OnSourceInitialized closes
 * the dialog when one custom message arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for DialogType_A.xaml
    /// </summary>
    public partial class DialogType_A : Window
    {
        /// <summary>
        /// Evaluated once for the type: "ACC" for Consumer models, else "QuateLin"; ACC gets a
        /// light grey border.
        /// </summary>
        private static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";
        private int btnClick = 0;
        public const int WM_SIZE = 5;

        public int getClickValue()
        {
            return btnClick;
        }
        public class arg
        {
            public arg(string title)
            {
                this.title = title;
            }
            public string title = "";
        }

        public DialogType_A()
        {

            Window mainWindow = Application.Current.MainWindow;
            Left = mainWindow.Left;
            Top = mainWindow.Top;
            InitializeComponent();

            if (CheckEnvironment.Instance.IsArbic())
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            if (Evr == "ACC")
            {
                _boder.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
            }


        }

        public void ShowDlg(object arg)
        {

            // Throws InvalidCastException unless arg is a DialogType_A.arg.
            dBox1_text1.Text = ((DialogType_A.arg)arg).title;
            this.Owner = Application.Current.MainWindow;
            this.Owner.IsHitTestVisible = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(_Closing);
            // Show returns without waiting for the window to close.
            this.Show();

        }
        private void _Closing(object sender, EventArgs e)
        {
            this.Owner.IsHitTestVisible = true;
            this.Closing -= new System.ComponentModel.CancelEventHandler(_Closing);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                var source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                // The window handle exists only once the source is initialized, so the hook is
                // added here; any failure is swallowed and the dialog runs without the hook.
                source.AddHook(WndProc);
            }
            catch (System.Exception)
            {
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 1234)
            {
                this.Close();
            }

            // Returning zero with handled left false lets every message, 1234 included, go on to
            // default processing.
            return IntPtr.Zero;
        }

    }


}
