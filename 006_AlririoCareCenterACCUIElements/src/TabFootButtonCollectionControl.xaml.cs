/*
 * Panel that holds a set of buttons and shows one at a time, passing lock and unlock on to all of
 * them. Because it implements btnInterface itself, it can sit among the buttons of a
 * TabFootButtonBar and be locked along with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Alririo.CareCenter.ACCUIElements
{
    public partial class TabFootButtonCollectionControl : UserControl, btnInterface
    {
        List<System.Windows.UIElement> list = new List<UIElement>();

        public TabFootButtonCollectionControl()
        {
            InitializeComponent();
            // Removes children declared in XAML so the panel holds exactly the buttons in the
            // list.
            ProgressControl.Children.Clear();
        }

        public void AddBtn(UIElement btn)
        {
            // A button already added is ignored, so no element is added to the panel twice.
            if (!this.list.Contains(btn))
            {
                this.list.Add(btn);
                this.ProgressControl.Children.Add(btn);
            }
        }

        public void ShowBtn(UIElement btn)
        {
            if (!this.list.Contains(btn))
            {
                // An unknown button changes nothing; otherwise it becomes visible and all others
                // collapse.
                return;
            }

            foreach (var item in this.list)
            {
                if (item.Equals(btn))
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        #region btnInterface Members

        public void SetLock()
        {
            if (this.list.Count <= 0)
            {
                return;
            }
            foreach (btnInterface item in this.list)
            {
                item.SetLock();
            }
        }

        public void SetUnLock()
        {
            if (this.list.Count <= 0)
            {
                return;
            }
            foreach (btnInterface item in this.list)
            {
                item.SetUnLock();
            }
        }

        #endregion

        public void Hide()
        {
            // Hidden keeps the control's layout space, unlike Collapsed.
            this.Visibility = Visibility.Hidden;
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }
    }
}
