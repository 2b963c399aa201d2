/*
 * Top tab header that shows a title, changes colors for normal, hover and selected states, and
 * reports clicks through the switchTab event with its index. A click counts only if the mouse is
 * pressed and released over the tab without drifting more than 5 pixels sideways, and the tab is
 * neither locked nor already selected. Its width is recorded on each resize and the dynamicAddBtn
 * event is raised so listeners can recompute layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alririo.CareCenter.ACCUIElements
{
    public partial class TabTopButton : UserControl
    {
        private int _index;
        public selectMode currentStatus;
        private string _text = string.Empty;
        /// <summary>
        /// Holds 40 until the first size change replaces it with the actual width.
        /// </summary>
        public int _width = 40;

        public bool islock = false;
        public TabTopButton(int index, string text, switchTab switchEvent)
        {
            this.InitializeComponent();
            _text = text;
            _index = index;
            tabText.Text = _text;
            _switchTriggerObj += switchEvent;
            // Tabs 1, 5, 9 and so on get no left divider line; tab 2 (2 % 4 = 2) does.
            if (index % 4 != 1)
            {
                lineLeft.Background = BtnStyleResource.Instance.top_line_Enable;
            }
            // currentStatus still has its enum default here, so the tab starts with that state's
            // colors.
            SetSelect(currentStatus);
        }

        public void ChangeTopButtonTitle(string newTitle)
        {
            _text = newTitle;
            tabText.Text = _text;
        }

        private void tabPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (islock)
            {
                return;
            }
            if (!isSelectThis)
            {
                return;
            }
            // Clicking the already selected tab raises no switch event.
            if (currentStatus != selectMode.Select)
            {
                SetSelect(selectMode.Select);
                _switchTriggerObj(_index);
            }
            isSelectThis = false;
        }
        private bool isSelectThis = false;
        private int position = 0;
        private void tabPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isSelectThis)
            {
                return;
            }
            // Example: pressed at x 20, moving to 26 gives 6 and cancels the click; moving to 24
            // gives 4 and keeps it.
            int i = (int)Mouse.GetPosition(this.tabPanel).X - position;
            if (i > 5 || i < -5)
            {
                isSelectThis = false;
            }
        }

        private void tabPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isSelectThis = true;
            position = (int)Mouse.GetPosition(this.tabPanel).X;
        }

        private void tabPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            if (islock)
            {
                return;
            }

            // Hover and leave change colors only for unselected tabs, so the selected tab keeps
            // its look.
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
            // Leaving the tab cancels a pending click.
            isSelectThis = false;
        }

        public void SetSelect(selectMode mode)
        {
            currentStatus = mode;
            switch (mode)
            {
                case selectMode.Normal:
                    tabSelection.Background = BtnStyleResource.Instance.top_color_Normal;
                    tabText.Foreground = BtnStyleResource.Instance.top_text_color_Normal;
                    break;
                case selectMode.Hover:
                    tabSelection.Background = BtnStyleResource.Instance.top_color_Hover;
                    tabText.Foreground = BtnStyleResource.Instance.top_text_color_Hover;
                    break;
                case selectMode.Select:
                    tabSelection.Background = BtnStyleResource.Instance.top_color_Select;
                    tabText.Foreground = BtnStyleResource.Instance.top_text_color_Select;
                    break;
                // Values outside the three named states fall back to the normal colors.
                default:
                    tabSelection.Background = BtnStyleResource.Instance.top_color_Normal;
                    tabText.Foreground = BtnStyleResource.Instance.top_text_color_Normal;
                    break;
            }
        }

        public void SetLock()
        {
            islock = true;
        }

        public void SetUnLock()
        {
            islock = false;
        }

        public event switchTab _switchTriggerObj;
        public delegate void switchTab(int targetIndex);
        public event dynamicAddBtn _reCalculateEvent;
        public delegate void dynamicAddBtn();

        internal void Release()
        {
            // Detaches every switchTab subscriber.
            this._switchTriggerObj = null;
        }

        private void tabPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The width is truncated to an int before listeners are told.
            _width = (int)e.NewSize.Width;
            if (_reCalculateEvent != null)
                _reCalculateEvent();
        }
    }
}
