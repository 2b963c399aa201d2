/*
 * Container that stacks footer buttons in ProgressControl and shows one of them at a time. It
 * implements btnInterface itself, forwarding SetLock and SetUnLock to each held button, so it can
 * be locked and unlocked like a single button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// TabFootButtonCollectionControl.xaml 的互動邏輯
    /// </summary>
    public partial class TabFootButtonCollectionControl : UserControl, btnInterface
    {
        List<UIElement> list = new List<UIElement>();

        public TabFootButtonCollectionControl()
        {
            InitializeComponent();

            // Remove any children from the markup so ProgressControl holds only buttons added
            // through AddBtn.
            ProgressControl.Children.Clear();
        }

        /// <summary>
        /// Add btn to control
        /// </summary>
        public void AddBtn(UIElement btn)
        {
            // Adding the same instance twice is ignored, so it is never parented twice.
            if (!list.Contains(btn))
            {
                list.Add(btn);

                ProgressControl.Children.Add(btn);
            }
        }

        /// <summary>
        /// Show the given btn only, collapse the others in list.
        /// </summary>
        public void ShowBtn(UIElement btn)
        {
            // An element not added here changes nothing; otherwise exactly that element stays
            // visible.
            if (!list.Contains(btn))
            {
                return;
            }

            foreach (UIElement tui in list)
            {
                if (tui.Equals(btn))
                {
                    tui.Visibility = Visibility.Visible;
                }
                else
                {
                    tui.Visibility = Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Lock button.
        /// </summary>
        public void SetLock()
        {
            if (list.Count <= 0)
            {
                return;
            }

            // Each held element must implement btnInterface, or the cast throws.
            foreach (UIElement tui in list)
            {
                ((btnInterface)tui).SetLock();
            }
        }

        /// <summary>
        /// UnLock button.
        /// </summary>
        public void SetUnLock()
        {
            if (list.Count <= 0)
            {
                return;
            }

            foreach (UIElement tui in list)
            {
                ((btnInterface)tui).SetUnLock();
            }
        }

        public void Hide()
        {
            // Hidden keeps the layout space, unlike the Collapsed that ShowBtn uses.
            this.Visibility = Visibility.Hidden;
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }
    }
}
