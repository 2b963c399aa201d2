/*
 * Footer button control run as a small state machine over Normal, Hover, Press and Disable: the
 * mouse handlers move currentStatus between states, and setButtonMode repaints the grid, panel,
 * text and border from the shared BtnStyleResource brushes and swaps between the enabled and
 * disabled icon. A left-button release on a non-disabled button returns it to Hover, calls the
 * click handler passed to the constructor unless locked, then raises _changeToProgressBar. SetLock
 * and SetUnLock are the only ways into and out of Disable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.ACCSets;


namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// TabFootButton.xaml 的互動邏輯
    /// </summary>
    public partial class TabFootButton : UserControl, btnInterface
    {
        /// <summary>
        /// Icons for the enabled states and for Disable; either stays null when the constructor
        /// gets null, leaving leftImg empty in those states.
        /// </summary>
        private BitmapImage _imgEnable = null;
        private BitmapImage _imgDisable = null;
        private String _btnText = String.Empty;

        public delegate void btnFootControllerHandler();
        /// <summary>
        /// Holds the click handler given to the constructor; being private, it can only be set
        /// there.
        /// </summary>
        private event btnFootControllerHandler _btnClickEventObj = null;

        public delegate void progressBarChangeHandler();
        /// <summary>
        /// Optional second notification, raised after each accepted click once the click handler
        /// has run.
        /// </summary>
        public event progressBarChangeHandler _changeToProgressBar = null;


        /// <summary>
        /// Set by SetLock and cleared by SetUnLock; gates the click handler in
        /// outerPanel_MouseLeftButtonUp.
        /// </summary>
        private bool islock = false;

        public enum footButtomSelectionMode
        {
            Normal = 0,
            Hover,
            Press,
            Disable
        }

        private footButtomSelectionMode currentStatus = footButtomSelectionMode.Normal;

        /// <summary>
        /// tabfootbutton constructor.
        /// </summary>
        /// <param name="btnText">The name of tabfoot.</param>
        /// <param name="imageEnable">The normal image of tabfoot.</param>
        /// <param name="imageDisable">The lock image of tabfoot.</param>
        /// <param name="targetEvent">The event of click.</param>
        public TabFootButton(string btnText, BitmapImage imageEnable, BitmapImage imageDisable, btnFootControllerHandler targetEvent)
        {
            InitializeComponent();

            _btnText = btnText;

            //Add the object from other to do.

            this._btnClickEventObj += targetEvent;

            rightText.Text = _btnText;
            // The label also becomes the UI Automation name of border_, so accessibility tools
            // read the same text.
            border_.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, btnText);
            if (imageEnable != null)
            {
                _imgEnable = imageEnable;
            }

            if (imageDisable != null)
            {
                _imgDisable = imageDisable;
            }

            currentStatus = footButtomSelectionMode.Normal;
            // Paint the Normal look and enabled icon before any mouse event arrives.
            setButtonMode(currentStatus);
        }

        /// <summary>
        /// For different status to change background color.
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
            // Icon follows the mode: Disable shows _imgDisable, every other mode shows _imgEnable.
            if (mode == footButtomSelectionMode.Disable)
            {
                leftImg.Source = _imgDisable;
            }
            else
            {
                leftImg.Source = _imgEnable;
            }
        }

        /// <summary>
        /// Change the background color while MouseLeftButtonUp.
        /// </summary>
        private void outerPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releases on a disabled button do nothing, not even a repaint.
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }
            else
            {
                // The pointer is still over the button, so the release drops Press back to Hover
                // rather than Normal.
                currentStatus = footButtomSelectionMode.Hover;
                setButtonMode(currentStatus);
            }

            if (!this.islock)
            {
                //Invoke the event of owner.
                _btnClickEventObj();
            }

            // Raised after the click handler, and only when someone has subscribed.
            if (_changeToProgressBar != null)
            {
                _changeToProgressBar();
            }

        }

        private void backgroundPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Press is only entered from Hover, so a press that arrives while Normal or Disable
            // keeps the current look.
            if (currentStatus == footButtomSelectionMode.Hover)
            {
                currentStatus = footButtomSelectionMode.Press;
                setButtonMode(currentStatus);
            }
        }

        private void backgroundPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (currentStatus == footButtomSelectionMode.Disable)
            {
                return;
            }
            else if (currentStatus == footButtomSelectionMode.Normal)
            {
                // Enter only lifts Normal to Hover; Press and Disable are left as they are.
                currentStatus = footButtomSelectionMode.Hover;
                setButtonMode(currentStatus);
            }
        }

        private void backgroundPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving resets Hover or Press to Normal; Disable is kept and just repainted.
            if (currentStatus != footButtomSelectionMode.Disable)
            {
                currentStatus = footButtomSelectionMode.Normal;
            }
            setButtonMode(currentStatus);
        }


        /// <summary>
        ///  Lock tabfoot, it does not change any more.
        /// </summary>
        public void SetLock()
        {
            // Disable makes the mouse handlers ignore input and shows the disabled icon; islock
            // additionally blocks the click handler.
            islock = true;
            currentStatus = footButtomSelectionMode.Disable;
            setButtonMode(currentStatus);
        }

        /// <summary>
        ///UnLock tabfoot, it can be repeat the same with SetLock function.
        /// </summary>
        public void SetUnLock()
        {
            // Always returns to Normal, even with the pointer over the button; the next MouseEnter
            // restores Hover.
            islock = false;
            currentStatus = footButtomSelectionMode.Normal;
            setButtonMode(currentStatus);
        }
    }
}
