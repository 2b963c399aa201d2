/*
 * Footer bar with three fixed button slots and a left information area of icon and text. addButton
 * places the first three buttons into btnPlace_1, btnPlace_2 and btnPlace_3 in order, while
 * keeping every added button in _footButtons so lockButton and unLockButton reach all of them.
 * Each slot's SizeChanged handler records its width, and btnPlaceSizeChanged gives the information
 * area whatever is left of 500 units.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.ACCResource;
using Alririo.CareCenter.ACCSets;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// TabFootButtonBar.xaml 的互動邏輯
    /// </summary>
    public partial class TabFootButtonBar : UserControl
    {
        /// <summary>
        /// Count of buttons ever added; a fourth or later button is tracked in _footButtons but
        /// placed in no slot.
        /// </summary>
        int _index = 0;
        double _btns_width = 0;
        BitmapImage _image = null;
        String _info = String.Empty;
        private List<UIElement> _footButtons = null;

        double _btn_1_width = 0;
        double _btn_2_width = 0;
        double _btn_3_width = 0;

        public TabFootButtonBar()
        {
            this.InitializeComponent();
            _footButtons = new List<UIElement>();
            // The left icon and text holders start collapsed and out of the tab order;
            // addInfomation only fills leftText and leftIcon.
            leftIconItemControl.Visibility = Visibility.Collapsed;
            leftIconItemControl.IsTabStop = false;
            leftTextItemControl.Visibility = Visibility.Collapsed;
            leftTextItemControl.IsTabStop = false;
        }

        /// <summary>
        /// Add button into foot bar.
        /// </summary>
        /// <param name="button">tabfootbutton</param>

        public void addButton(UIElement button)
        {
            _footButtons.Add(button);
            _index++;

            if (_index == 1)
                btnPlace_1.Children.Add(button);

            if (_index == 2)
                btnPlace_2.Children.Add(button);

            if (_index == 3)
                btnPlace_3.Children.Add(button);
        }

        /// <summary>
        /// Add icon and text into tabfootbar.
        /// </summary>
        /// <param name="info">The text of tabfootbar left part.</param>
        /// <param name="image">The icon of tabfootbar left part.</param>
        public void addInfomation(String info, BitmapImage image)
        {
            // Null or empty text leaves the current text in place; a null image likewise leaves
            // the current icon.
            if (info != null && info != "" && info != string.Empty)
            {
                _info = info;
                leftText.Text = _info;
            }

            if (image != null)
            {
                _image = image;
                leftIcon.Source = _image;
            }

        }

        private void btnPlaceSizeChanged()
        {
            _btns_width = _btn_1_width + _btn_2_width + _btn_3_width;
            // Example: slot widths 120, 90 and 80 give 120 + 100 + 90 = 310, so leftInfo becomes
            // 190 wide; once the sum reaches 500, leftInfo keeps its previous width.
            if (500 - _btns_width > 0)
            {
                leftInfo.Width = 500 - _btns_width;
            }
        }

        private void btnPlaceSizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0)
            {
                _btn_1_width = e.NewSize.Width;
            }
            else
            {
                _btn_1_width = 0;
            }
            btnPlaceSizeChanged();
        }

        private void btnPlaceSizeChanged_2(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0)
            {
                // Slots 2 and 3 count 10 extra units on top of their measured width.
                _btn_2_width = e.NewSize.Width + 10;
            }
            else
            {
                _btn_2_width = 0;
            }
            btnPlaceSizeChanged();
        }

        private void btnPlaceSizeChanged_3(object sender, SizeChangedEventArgs e)
        {
            // Unlike slots 1 and 2 there is no zero check, so an empty third slot still counts as
            // 10.
            _btn_3_width = e.NewSize.Width + 10;
            btnPlaceSizeChanged();
        }


        internal void lockButton()
        {
            // Every tracked element must implement btnInterface, or the cast throws
            // InvalidCastException.
            foreach (UIElement temp in this._footButtons)
            {
                ((btnInterface)temp).SetLock();
            }
        }

        internal void unLockButton()
        {
            foreach (UIElement temp in this._footButtons)
            {
                ((btnInterface)temp).SetUnLock();
            }
        }

        internal void Release()
        {
            // Only the tracking list is emptied; slot children and _index stay, so later lock and
            // unlock calls skip the earlier buttons.
            this._footButtons.Clear();
        }
    }
}
