/*
 * Draws a footer button with text and an image and changes its brushes through four states
 * (Normal, Hover, Press, Disable) as the mouse enters, presses, releases and leaves. It runs the
 * click handler on left-button release. SetLock moves the button into Disable, and while it is
 * disabled the mouse handlers make no state change; SetUnLock returns it to Normal. After a
 * release that is not disabled it also raises _changeToProgressBar when anything subscribes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCUIElements
{
    public partial class TabFootButton : UserControl, btnInterface
    {
        private string _btnText = string.Empty;
        BitmapImage _imgEnable, _imgDisable;

        public TabFootButton(string btnText, BitmapImage imageEnable, BitmapImage imageDisable, btnFootControllerHandler targetEvent)
        {
            InitializeComponent();
            this._btnText = btnText;
            // targetEvent must not be null, because the release handler invokes this event without
            // a null check.
            this._btnClickEventObj += targetEvent;
            this.rightText.Text = this._btnText;
            // Gives screen readers the button text as the automation name.
            border_.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, btnText);
            // A null image leaves its field null, so the image area is empty in the matching
            // states.
            if (imageEnable != null)
            {
                this._imgEnable = imageEnable;
            }

            if (imageDisable != null)
            {
                this._imgDisable = imageDisable;
            }

            currentStatus = footButtomSelectionMode.Normal;
            setButtonMode(currentStatus);
        }

        #region operation
        public enum footButtomSelectionMode
        {
            Normal = 0,
            Hover = 1,
            Press = 2,
            Disable = 3
        }

        private footButtomSelectionMode currentStatus;

        /// <summary>
        /// Every state sets the same four brushes from the shared BtnStyleResource instance. The
        /// disabled image is used only in Disable, and the enabled image in the other three states.
        /// </summary>
        private void setButtonMode(footButtomSelectionMode mode)
        {
            switch (mode)
            {
                case footButtomSelectionMode.Normal:
                    backGrid.Background = BtnStyleResource.Instance.foot_bg_color_Normal;
                    backgroundPanel.Background = BtnStyleResource.Instance.foot_bg_color_Normal;
                    rightText.Foreground = BtnStyleResource.Instance.foot_text_color_Normal;
                    border.BorderBrush = BtnStyleResource.Instance.foot_border_color_Normal;
                    break;
                case footButtomSelectionMode.Hover:
                    backGrid.Background = BtnStyleResource.Instance.foot_bg_color_Hover;
                    backgroundPanel.Background = BtnStyleResource.Instance.foot_bg_color_Hover;
                    rightText.Foreground = BtnStyleResource.Instance.foot_text_color_Hover;
                    border.BorderBrush = BtnStyleResource.Instance.foot_border_color_Hover;
                    break;
                case footButtomSelectionMode.Press:
                    backGrid.Background = BtnStyleResource.Instance.foot_bg_color_Press;
                    backgroundPanel.Background = BtnStyleResource.Instance.foot_bg_color_Press;
                    rightText.Foreground = BtnStyleResource.Instance.foot_text_color_Press;
                    border.BorderBrush = BtnStyleResource.Instance.foot_border_color_Press;
                    break;
                case footButtomSelectionMode.Disable:
                    backGrid.Background = BtnStyleResource.Instance.foot_bg_color_Disable;
                    backgroundPanel.Background = BtnStyleResource.Instance.foot_bg_color_Disable;
                    rightText.Foreground = BtnStyleResource.Instance.foot_text_color_Disable;
                    border.BorderBrush = BtnStyleResource.Instance.foot_border_color_Disable;
                    break;
            }
            //圖片切換
            if (mode == footButtomSelectionMode.Disable)
            {
                leftImg.Source = _imgDisable;
            }
            else
            {
                leftImg.Source = _imgEnable;
            }
        }

        private void outerPanel_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }

            // A release returns the button to Hover rather than Normal, because the pointer is
            // still over it.
            currentStatus = footButtomSelectionMode.Hover;
            setButtonMode(currentStatus);
            // 如果目前設定為lock 只改變顯示順黑 但不可以執行按鈕運作
            if (!islock)
            {
                // islock is true only between SetLock and SetUnLock. The Disable check above
                // already stops clicks in that span, so this acts as a second guard.
                this._btnClickEventObj();
            }

            // Raised even when the click handler was skipped because of the lock.
            if (this._changeToProgressBar != null)
            {
                this._changeToProgressBar();
            }
        }

        private void backgroundPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // Press is entered only from Hover, so a press that did not follow a MouseEnter leaves
            // the look unchanged.
            if (currentStatus == footButtomSelectionMode.Hover)
            {
                currentStatus = footButtomSelectionMode.Press;
                setButtonMode(currentStatus);
            }
        }

        private void backgroundPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }
            else if (currentStatus == footButtomSelectionMode.Normal)
            {
                currentStatus = footButtomSelectionMode.Hover;
                setButtonMode(currentStatus);
            }
        }

        private void backgroundPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving resets a pressed or hovered look to Normal, while a disabled button stays
            // disabled.
            if (currentStatus != footButtomSelectionMode.Disable)
            {
                currentStatus = footButtomSelectionMode.Normal;
            }
            setButtonMode(currentStatus);
        }
        #endregion

        #region assist control
        public delegate void btnFootControllerHandler();
        private event btnFootControllerHandler _btnClickEventObj;
        public delegate void progressBarChangeHandler();
        /// <summary>
        /// Optional hook raised after every release that is not disabled.
        /// </summary>
        public event progressBarChangeHandler _changeToProgressBar;
        private bool islock;
        #endregion

        #region 仲裁用
        public void SetLock()
        {
            islock = true;
            currentStatus = footButtomSelectionMode.Disable;
            setButtonMode(currentStatus);
        }

        public void SetUnLock()
        {
            islock = false;
            currentStatus = footButtomSelectionMode.Normal;
            setButtonMode(currentStatus);
        }
        #endregion
    }
}
