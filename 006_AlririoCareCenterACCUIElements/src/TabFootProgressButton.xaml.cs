/*
 * Shows a download progress bar with a percent label and a stop image in the footer. The range is
 * fixed at construction, and updateProgress pushes new values onto the UI thread. Releasing the
 * left button over the grid cancels: the bar resets to 0, _chengetoNormalbtn fires, and then the
 * stop handler passed to the constructor runs. SetLock switches the button to Disable, so the
 * mouse handlers return early and updateProgress ignores calls until SetUnLock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LogDebug;

namespace Alririo.CareCenter.ACCUIElements
{
    public partial class TabFootProgressButton : UserControl, btnInterface
    {
        public delegate void btnStopProgressHandler();
        private event btnStopProgressHandler _btnClickEventObj;
        private bool islock;
        public TabFootProgressButton(int progressMinValue, int progressMaxValue, btnStopProgressHandler stopProgressEvent)
        {
            InitializeComponent();
            this.initialProgress(progressMinValue, progressMaxValue);
            // A null stop handler leaves the event empty, and CancelProgress checks for that.
            if (stopProgressEvent != null)
            {
                this._btnClickEventObj = stopProgressEvent;
            }

            currentStatus = footButtomSelectionMode.Normal;
            setButtonMode(currentStatus);
        }

        #region operation
        /// <summary>
        /// Defaults kept when initialProgress rejects the given range.
        /// </summary>
        private int _progressMin = 0;
        private int _progressMax = 100;

        public enum footButtomSelectionMode
        {
            Normal = 0,
            Hover = 1,
            Press = 2,
            Disable = 3
        }

        private footButtomSelectionMode currentStatus;

        private void initialProgress(int progressMinValue, int progressMaxValue)
        {
            // A rejected range keeps 0..100 and also skips setting the label text below. For
            // example, (50, 50) and (-5, 0) are both rejected, while (-5, 10) is accepted.
            if (progressMinValue >= progressMaxValue)
            {
                return;
            }

            if (progressMinValue < 0 && progressMaxValue <= 0)
            {
                return;
            }

            this._progressMin = progressMinValue;
            this._progressMax = progressMaxValue;
            this.progressBar.Minimum = this._progressMin;
            this.progressBar.Maximum = this._progressMax;

            // FindResource throws if the application has no resource with this key.
            this.text_leftDownloading.Text = (String)Application.Current.FindResource("MUI_Downloading");
        }

        public delegate void normalBtnChangeHandler();

        public event normalBtnChangeHandler _chengetoNormalbtn;

        public void updateProgress(int percent)
        {
            // Values sent while locked are dropped, not stored for later.
            if (islock)
            {
                return;
            }

            // Invoke is synchronous, so a worker thread waits until the UI thread has applied the
            // value. The bar clamps to its range but the label does not: with a 0..100 range, 150
            // fills the bar and shows "150 %".
            this.Dispatcher.Invoke(() =>
            {
                this.progressBar.Value = percent;
                this.text_rightPercent.Text = percent.ToString() + " %";
            });
        }

        public void CancelProgress()
        {
            // Touches the bar directly, so this must run on the UI thread. Unlike updateProgress,
            // it does not check the lock.
            this.progressBar.Value = 0;
            // The caller is switched back to the normal button before the stop handler runs.
            if (this._chengetoNormalbtn != null)
            {
                this._chengetoNormalbtn();
            }

            if (this._btnClickEventObj != null)
            {
                this._btnClickEventObj();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }

            if (currentStatus == footButtomSelectionMode.Hover)
            {
                currentStatus = footButtomSelectionMode.Press;
            }

            setButtonMode(currentStatus);
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }

            // Press returns to Normal here, whereas TabFootButton returns to Hover.
            if (currentStatus == footButtomSelectionMode.Press)
            {
                currentStatus = footButtomSelectionMode.Normal;
            }

            setButtonMode(currentStatus);
            // Any release that is not disabled cancels, even one that did not start with a press
            // on this grid.
            this.CancelProgress();
        }

        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }
            else if (currentStatus == footButtomSelectionMode.Normal)
            {
                currentStatus = footButtomSelectionMode.Hover;
            }

            setButtonMode(currentStatus);
        }

        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }

            if (currentStatus == footButtomSelectionMode.Hover)
            {
                currentStatus = footButtomSelectionMode.Normal;
            }

            setButtonMode(currentStatus);
        }

        /// <summary>
        /// Only the stop image changes with state; the bar and labels look the same in every state.
        /// </summary>
        private void setButtonMode(footButtomSelectionMode mode)
        {
            switch (mode)
            {
                case footButtomSelectionMode.Normal:
                    this.rightImg.Source = BtnStyleResource.Instance.xx_img_Normal;
                    break;
                case footButtomSelectionMode.Hover:
                    this.rightImg.Source = BtnStyleResource.Instance.xx_img_Hover;
                    break;
                case footButtomSelectionMode.Press:
                    this.rightImg.Source = BtnStyleResource.Instance.xx_img_Press;
                    break;
                case footButtomSelectionMode.Disable:
                    this.rightImg.Source = BtnStyleResource.Instance.xx_img_Disable;
                    break;
            }
        }
        #endregion

        #region 仲裁用
        public void SetLock()
        {
            this.islock = true;
            currentStatus = footButtomSelectionMode.Disable;
            setButtonMode(currentStatus);
        }

        public void SetUnLock()
        {
            this.islock = false;
            currentStatus = footButtomSelectionMode.Normal;
            setButtonMode(currentStatus);
        }
        #endregion
    }
}
