/*
 * A WPF user control that, once its XAML is loaded, lays out its message panel right to left for
 * Arabic UI cultures, asks the hardware manager for battery entries, and shows a localized
 * "checking" text taken from application resources.
 */
using Alririo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Globalization;
using Microsoft.Win32;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using System.Windows.Automation;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public partial class DiagnosticCgElement : UserControl
    {
        public DiagnosticCgElement()
        {
            // Must run before MgStackPanel and Checking are used, since it creates those named
            // XAML elements.
            InitializeComponent();

            #region Localization

            // resolve right to left for Arabic.
            if (System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToUpper().Equals("AR"))
            {
                // Matching on the parent culture catches every Arabic regional culture, such as
                // ar-SA, whose parent is "ar".
                MgStackPanel.FlowDirection = FlowDirection.RightToLeft;
            }

            #endregion

            List<string> batt_mg = new List<string>();
            HardwareDeviceManager.GetDeviceBattery(ref batt_mg);
            // True only when two or more battery entries were returned.
            bool bMultipule = batt_mg.Count > 1 ? true : false;

            // The "as string" cast gives null if the resource is missing or not a string.
            Checking.Text = Application.Current.Resources["MUI_Checking"] as string;
        }

        /// <summary>
        /// Holds one title and value pair of detail text.
        /// </summary>
        public class DetailInfoTemplate
        {
            public string m_strTitle { get; set; }
            public string m_strValue { get; set; }
        }
    }
}
