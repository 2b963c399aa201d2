/*
 * Tab header button with Normal, Hover and Select looks. A click counts only if the left button
 * went down on this tab and the pointer moved no more than 5 units horizontally before release;
 * the tab then turns Select and raises _switchTriggerObj with its index, unless it was already
 * selected. islock blocks hover changes and clicks, and each size change stores the width and
 * raises _reCalculateEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Alririo.CareCenter.ACCUtilities;
using System.Windows.Automation;
using Alririo.CareCenter.ACCSets;



namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// TabTopButton.xaml 的互動邏輯
    /// </summary>
    public partial class TabTopButton : UserControl
    {
        public delegate void switchTab(int targetIndex);
        public event switchTab _switchTriggerObj = null;
        public delegate void dynamicAddBtn();
        public event dynamicAddBtn _reCalculateEvent = null;



        private int _index = 0;
        private String _text = String.Empty;
        /// <summary>
        /// Last measured width, truncated to int; it is 40 until the first SizeChanged.
        /// </summary>
        public int _width = 40;

        public selectMode currentStatus = selectMode.Normal;

        //For button locked.
        public bool islock = false;

        /// <summary>
        /// True from a left press on this tab until the release, a horizontal drag beyond 5 units,
        /// or MouseLeave.
        /// </summary>
        private bool isSelectThis = false;

        /// <summary>
        /// Pointer X at the press, the reference point for drag detection.
        /// </summary>
        private int position = 0;


        public TabTopButton(int index, String text, switchTab switchEvent)
        {
            this.InitializeComponent();

            _text = text;
            _index = index;
            tabText.Text = _text;
            _switchTriggerObj += switchEvent;

            // Example: index 4 gives remainder 0 and gets the left line brush; index 1, 5 or 9
            // gives remainder 1 and leaves lineLeft unchanged.
            if (index % 4 != 1)
            {
                lineLeft.Background = BtnStyleResource.Instance.top_line_Enable;
            }

            // Paint the Normal colors before any mouse event.
            SetSelect(currentStatus);
        }

        /// <summary>
        /// Change the name of tab.
        /// </summary>
        /// <param name="newTitle">The name you want to change.</param>
        public void ChangeTopButtonTitle(string newTitle)
        {
            this._text = newTitle;
            this.tabText.Text = _text;
        }

        private void tabPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (islock)
            {
                return;
            }

            // Ignore releases that were not preceded by a press here or that turned into a drag.
            if (!isSelectThis)
            {
                return;
            }
            // Clicking the tab that is already selected raises no switch event.
            if (currentStatus != selectMode.Select)
            {
                SetSelect(selectMode.Select);

                _switchTriggerObj(_index);
            }
            // Consume the press so the next click needs a new press.
            isSelectThis = false;
        }

        private void tabPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isSelectThis)
            {
                return;
            }

            // Example: press at X = 20 and pointer at 26 gives 6, which cancels the click; at 24
            // it gives 4 and the click stands. Vertical movement is not checked.
            int setposition = (int)Mouse.GetPosition(tabPanel).X - position;

            if (setposition > 5 || setposition < -5)
            {
                isSelectThis = false;
            }
        }

        private void tabPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Not gated by islock; the lock is checked at release instead.
            isSelectThis = true;
            position = (int)Mouse.GetPosition(tabPanel).X;
        }

        private void tabPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (islock)
            {
                return;
            }
            // A selected tab keeps its Select colors on hover and leave.
            if (currentStatus != selectMode.Select)
            {
                SetSelect(selectMode.Hover);
            }
        }

        private void tabPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (islock)
            {
                return;
            }
            if (currentStatus != selectMode.Select)
            {
                SetSelect(selectMode.Normal);
            }
            isSelectThis = false;
        }

        /// <summary>
        /// For different status to change background color.
        /// </summary>
        public void SetSelect(selectMode mode)
        {
            // The mode is stored before painting, so code can mark a tab Select without raising a
            // switch event; any value not listed falls to the Normal colors.
            currentStatus = mode;

            switch (mode)
            {
                case selectMode.Normal:
                    this.tabSelection.Background = BtnStyleResource.Instance.top_color_Normal;
                    this.tabText.Foreground = BtnStyleResource.Instance.top_text_color_Normal;
                    break;

                case selectMode.Hover:
                    this.tabSelection.Background = BtnStyleResource.Instance.top_color_Hover;
                    this.tabText.Foreground = BtnStyleResource.Instance.top_text_color_Hover;
                    break;

                case selectMode.Select:
                    this.tabSelection.Background = BtnStyleResource.Instance.top_color_Select;
                    this.tabText.Foreground = BtnStyleResource.Instance.top_text_color_Select;
                    break;
                default:
                    this.tabSelection.Background = BtnStyleResource.Instance.top_color_Normal;
                    this.tabText.Foreground = BtnStyleResource.Instance.top_text_color_Normal;
                    break;
            }
        }

        /// <summary>
        ///  Lock tab, it does not change any more.
        /// </summary>
        public void SetLock()
        {
            // Only the mouse handlers check the flag; SetSelect and the current colors are
            // unaffected.
            islock = true;
        }

        /// <summary>
        ///UnLock tab, it can be repeat the same with SetLock function.
        /// </summary>
        public void SetUnLock()
        {
            islock = false;
        }

        /// <summary>
        /// Release tabbtn
        /// use for UI exception
        /// </summary>
        internal void Release()
        {
            // Drops all switch subscribers; _reCalculateEvent subscribers stay.
            this._switchTriggerObj = null;
        }

        private void tabPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this._width = (int)e.NewSize.Width;
            // Raised after _width is updated, so handlers read the new width.
            if (_reCalculateEvent != null)
            {
                _reCalculateEvent();
            }
        }
    }
}
