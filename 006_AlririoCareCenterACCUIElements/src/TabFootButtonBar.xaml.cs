/*
 * Bottom bar that places up to three buttons in fixed slots beside an information area with text
 * and an icon. Added buttons are also kept in a list so they can all be locked or unlocked
 * together. Slot size changes update per-slot widths whose sum sets how much of a 500-unit span
 * the information area gets.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// TabFootButtonBar.xaml 的互動邏輯
    /// </summary>
    public partial class TabFootButtonBar : UserControl
    {
        private int _index;
        private double _btn_1_width;
        private double _btn_2_width;
        private double _btn_3_width;
        private double _btns_width;
        private string _info = string.Empty;
        private BitmapImage _image;
        private List<UIElement> _footButtons;

        public TabFootButtonBar()
        {
            this.InitializeComponent();
            _footButtons = new List<UIElement>();
            // The left icon and text start collapsed and out of the tab order.
            leftIconItemControl.Visibility = Visibility.Collapsed;
            leftIconItemControl.IsTabStop = false;
            leftTextItemControl.Visibility = Visibility.Collapsed;
            leftTextItemControl.IsTabStop = false;
        }

        /// <summary>
        /// Only the first three buttons get a slot; later ones are tracked for lock and unlock but
        /// not shown.
        /// </summary>
        public void addButton(UIElement button)
        {
            _footButtons.Add(button);
            _index++;
            if (_index == 1)
            {
                this.btnPlace_1.Children.Add(button);
            }
            if (_index == 2)
            {
                this.btnPlace_2.Children.Add(button);
            }
            if (_index == 3)
            {
                this.btnPlace_3.Children.Add(button);
            }
        }

        public void addInfomation(string info, BitmapImage image)
        {
            // Null or empty text, or a null image, leaves the previous value in place.
            if (info != null && info != "" && info != string.Empty)
            {
                _info = info;
                this.leftText.Text = _info;
            }

            if (image != null)
            {
                _image = image;
                this.leftIcon.Source = _image;
            }
        }

        private void btnPlaceSizeChanged()
        {
            _btns_width = _btn_1_width + _btn_2_width + _btn_3_width;
            // Example: stored slot widths 120, 100 and 90 sum to 310, so the info area gets 190;
            // at 500 or more the info area keeps its last width.
            if (500.0 - _btns_width > 0.0)
            {
                this.leftInfo.Width = 500.0 - _btns_width;
            }
        }

        private void btnPlaceSizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0.0)
            {
                _btn_1_width = e.NewSize.Width;
            }
            else
            {
                _btn_1_width = 0.0;
            }
            this.btnPlaceSizeChanged();
        }

        private void btnPlaceSizeChanged_2(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0.0)
            {
                // Slots 2 and 3 add 10 for spacing; slot 3 does so even when its width is zero.
                _btn_2_width = e.NewSize.Width + 10.0;
            }
            else
            {
                _btn_2_width = 0.0;
            }
            this.btnPlaceSizeChanged();
        }

        private void btnPlaceSizeChanged_3(object sender, SizeChangedEventArgs e)
        {
            _btn_3_width = e.NewSize.Width + 10.0;
            this.btnPlaceSizeChanged();
        }

        internal void lockButton()
        {
            // Each element is cast to btnInterface, so every added button must implement it.
            foreach (btnInterface btn in _footButtons)
            {
                btn.SetLock();
            }
        }

        internal void unLockButton()
        {
            foreach (btnInterface btn in _footButtons)
            {
                btn.SetUnLock();
            }
        }

        internal void Release()
        {
            // Clears only the tracking list; buttons stay in their slots, but lock and unlock then
            // reach none of them.
            this._footButtons.Clear();
        }
    }
}
