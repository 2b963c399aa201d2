/*
 * Footer button that shows a progress bar, labelled with the MUI_Downloading resource, together
 * with a percentage and a state image in rightImg. The constructor fixes the bar's range and the
 * stop callback. updateProgress can be called from any thread and is ignored while the button is
 * locked. Releasing the mouse on the button cancels: it resets the bar and calls both listeners.
 * The mouse handlers step currentStatus through Normal, Hover and Press, and setButtonMode shows
 * the matching image; Disable, set by SetLock, blocks all of them until SetUnLock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for TabFootProgressButton.xaml
    /// </summary>
    public partial class TabFootProgressButton : UserControl,btnInterface
    {
        public delegate void btnStopProgressHandler();
        /// <summary>
        /// Stop callback passed to the constructor; it stays unset when null is passed, and
        /// CancelProgress checks for that.
        /// </summary>
        private event btnStopProgressHandler _btnClickEventObj;

        public delegate void normalBtnChangeHandler();
        /// <summary>
        /// Called by CancelProgress before the stop callback.
        /// </summary>
        public event normalBtnChangeHandler _chengetoNormalbtn;

        private bool islock = false;
        private int _progressMin;
        private int _progressMax;
        private footButtomSelectionMode currentStatus;

        public TabFootProgressButton(int progressMinValue, int progressMaxValue, btnStopProgressHandler stopProgressEvent)
        {
            InitializeComponent();

            this.initialProgress(progressMinValue ,progressMaxValue);
            if (stopProgressEvent != null)
            {
                this._btnClickEventObj = stopProgressEvent;
            }
            currentStatus = footButtomSelectionMode.Normal; //default
            setButtonMode(currentStatus);
        }
        private void initialProgress(int progressMinValue, int progressMaxValue)
        {
            // Invalid ranges are ignored without error, leaving the ProgressBar's own range and
            // the label untouched. For example, (100, 0) and (-10, 0) are rejected, while (0, 100)
            // and (-10, 5) are accepted.
            if (progressMinValue >= progressMaxValue) { return; }
            if (progressMinValue < 0 && progressMaxValue <= 0) { return; }

            this._progressMin = progressMinValue;
            this._progressMax = progressMaxValue;

            progressBar.Minimum = this._progressMin;
            progressBar.Maximum = this._progressMax;

            text_leftDownloading.Text = (string)Application.Current.FindResource("MUI_Downloading");    
        }
        public void updateProgress(int percent)
        {
            if (islock)
            {
                return;
            }

            // Invoke runs synchronously on the UI thread, so a caller on a worker thread waits
            // until the bar and the text, such as "45 %", are updated.
            this.Dispatcher.Invoke(new Action(() =>
            {
                progressBar.Value = percent;
                this.text_rightPercent.Text = percent.ToString() + " %";
            }));
        }
        /// <summary>
        /// Not marshalled to the dispatcher, so it must run on the UI thread; the listeners are
        /// called even when the bar was already at 0.
        /// </summary>
        public void CancelProgress()
        {
            progressBar.Value = 0;
            if (_chengetoNormalbtn != null)
            {
                _chengetoNormalbtn();
            }

            if (_btnClickEventObj != null)
            {
                _btnClickEventObj();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.currentStatus == footButtomSelectionMode.Disable) { return; }
            if (this.currentStatus == footButtomSelectionMode.Hover)
            {
                this.currentStatus = footButtomSelectionMode.Press;
            }
            setButtonMode(this.currentStatus);
        }

        /// <summary>
        /// Cancels on any release over a button that is not disabled, including a release whose
        /// press began elsewhere; the status returns to Normal only when it was Press.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.currentStatus == footButtomSelectionMode.Disable) { return; }
            if (this.currentStatus == footButtomSelectionMode.Press)
            {
                this.currentStatus = footButtomSelectionMode.Normal;
            }
            setButtonMode(this.currentStatus);

            CancelProgress();
        }
        /// <summary>
        /// Only Normal becomes Hover on entry; a button still in Press keeps that state.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.currentStatus == footButtomSelectionMode.Disable) { return; }
            if (this.currentStatus == footButtomSelectionMode.Normal)
            {
                this.currentStatus = footButtomSelectionMode.Hover;
            }
            setButtonMode(this.currentStatus);
        }
        /// <summary>
        /// Only Hover falls back to Normal, so leaving while pressed keeps Press until the next
        /// release over the button.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.currentStatus == footButtomSelectionMode.Disable) { return; }
            if (this.currentStatus == footButtomSelectionMode.Hover)
            {
                this.currentStatus = footButtomSelectionMode.Normal;
            }
            setButtonMode(this.currentStatus);
        }

        private void setButtonMode(footButtomSelectionMode mode)
        {
            switch (mode)
            {
                case footButtomSelectionMode.Normal:
                    rightImg.Source = BtnStyleResource.Instance.xx_img_Normal;
                    break;
                case footButtomSelectionMode.Hover:
                    rightImg.Source = BtnStyleResource.Instance.xx_img_Hover;
                    break;
                case footButtomSelectionMode.Press:
                    rightImg.Source = BtnStyleResource.Instance.xx_img_Press;
                    break;
                case footButtomSelectionMode.Disable:
                    rightImg.Source = BtnStyleResource.Instance.xx_img_Disable;
                    break;
            }


        }

        /// <summary>
        /// Also makes updateProgress ignore new values until SetUnLock is called.
        /// </summary>
        public void SetLock()
        {
            islock = true;
            currentStatus = footButtomSelectionMode.Disable;
            setButtonMode(this.currentStatus);
        }

        /// <summary>
        /// Always returns the button to Normal, even when the pointer is over it.
        /// </summary>
        public void SetUnLock()
        {
            islock = false;
            currentStatus = footButtomSelectionMode.Normal;
            setButtonMode(this.currentStatus);
        }

        /// <summary>
        /// Explicit values 0 to 3; setButtonMode maps each one to an image from BtnStyleResource.
        /// </summary>
        public enum footButtomSelectionMode
        {
            Normal = 0,
            Hover = 1,
            Press = 2,
            Disable = 3
        }
    }
}
