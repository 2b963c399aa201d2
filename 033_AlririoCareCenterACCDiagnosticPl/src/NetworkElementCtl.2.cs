/*
 * Drives the network row of the diagnostic page through CgElementCtl's overridable steps.
 * BuildCgElement hides the start, progress and extra message parts and enables left and right
 * paging. DiagDeviceInfoUpdate loads the network devices, and GetHwListCount counts every adapter
 * across the device groups. CgElementUpdate picks one adapter by a flat index and fills the detail
 * list with its addresses, gateway, mask and SSID, or marks it not connected. RunTest starts the
 * test through DiagnosticManager, and SuggestionMessageUpdate turns m_iNetworkDetailResult bits
 * into a NetworkSuggestion before launching Windows network diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using Alririo.CareCenter.Diagnostic;
using LogDebug;
using DiagnosticCgElement;

namespace Alririo.CareCenter.ACCDiagnosticPlg {
    public class NetworkElementCtl : CgElementCtl {

        #region Variables

        /// <summary>
        /// Private and only read in CgElementUpdate, where FailNoLongerBootable stops the detail
        /// list from being filled.
        /// </summary>
        private TestResult _enLastResult = TestResult.NotTest;

        #endregion

        #region Function Member

        public NetworkElementCtl(DiagnosticCg diagnosticCg) : base(diagnosticCg) { }

        protected override void BaseInit() {
            this.LogPrefix = "NetworkElementCtl, ";
            this._strDeviceType = DiagnosticManager.Instance.NETWORK_TYPE;
        }

        protected override void BuildCgElement() {
            this._pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("SystemCheckupNetworkHealth");
            this._pDiagnosticCgElement.HWName.ToolTip = this._pDiagnosticCgElement.HWName.Text;
            this._pDiagnosticCgElement.HWImage.Style = this._pDiagnosticCg.FindResource("PageNetworkIcon") as Style;

            // The start, suggestion and other-message parts are collapsed. The start button itself
            // is made unfocusable, while its container and the page buttons take focus.
            this._pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
            this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Collapsed;
            this._pDiagnosticCgElement.TestStartItemsControl.Visibility = Visibility.Collapsed;
            this._pDiagnosticCgElement.TestStartItemsControl.Focusable = true;
            this._pDiagnosticCgElement.TestStart.Focusable = false;
            this._pDiagnosticCgElement.OtherMgItemsControl.Visibility = Visibility.Collapsed;
            this._pDiagnosticCgElement.PageLeftBtn.Focusable = true;
            this._pDiagnosticCgElement.PageRightBtn.Focusable = true;
            this._pDiagnosticCgElement.PageLeftBtn.Style = this._pDiagnosticCg.FindResource("LeftButton") as Style;
            this._pDiagnosticCgElement.PageRightBtn.Style = this._pDiagnosticCg.FindResource("RightButton") as Style;
            this._pDiagnosticCgElement.CancelButton.Style = this._pDiagnosticCg.FindResource("CancelButton") as Style;

            this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNoCheck");
            this._pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);

            //For s mode
            if (ACCUtilities.EnvironmentHelper._Instance.Get_IS_S_Mode_Result()) {
                // Here the whole suggestion container is hidden, not just the button.
                this._pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
            }

            this._pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
            this._pDiagnosticCgElement.TestProgress.Visibility = Visibility.Collapsed;
            this._pDiagnosticCgElement.SwitchMg1.Margin = new Thickness(0, 8, 0, 0);

            // Shrinks NormalStatus relative to its current Height, so each call to BuildCgElement
            // takes another 28 off.
            this._pDiagnosticCgElement.NormalStatus.Height = this._pDiagnosticCgElement.NormalStatus.Height - 28;
        }

        protected override void DiagDeviceInfoUpdate() {
            this._lHWList = DiagnosticManager.Instance.GetSpecificDeviceInfo(DeviceType.Network);
        }

        /// <summary>
        /// Sums devices over all groups. A LAN group with 1 device and a WiFi group with 2 give 3,
        /// and a null list gives 0.
        /// </summary>
        protected override int GetHwListCount(List<MultiDevicesTests> hwList) {
            int count = 0;

            if (hwList != null && hwList.Count >= 0) {
                foreach (var multiTest in hwList) {
                    count += multiTest.m_lDeviceList.Count;
                }
            }

            return count;
        }

        /// <summary>
        /// index is a flat position across all groups' device lists. Each device before the target
        /// decrements index, and the one reached at 0 is shown. With a LAN group of 1 and a WiFi
        /// group of 2, index 2 skips the LAN device and the first WiFi device and shows the second
        /// WiFi one. An index past the end changes nothing, and a zero or negative index shows the
        /// first device.
        /// </summary>
        protected override void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber) {
            List<DetailInfoTemplate> dataList = new List<DetailInfoTemplate>();
            
            foreach (var multiTest in hwList) {
                foreach (var deviceTest in multiTest.m_lDeviceList) {
                    if (index > 0) {
                        index--;
                    } else {
                        // The detail list is cleared before the not-connected checks, so an
                        // adapter shown as not connected has an empty list.
                        this._pDiagnosticCgElement.DetailInfoContent.Items.Clear();

                        if (multiTest.m_strDeviceType.Equals(DiagnosticManager.Instance.LAN_TYPE)) {
                            this._pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("SystemCheckupNetworkLAN");
                            this._pDiagnosticCgElement.HWName.ToolTip = this._pDiagnosticCgElement.HWName.Text;
                        } else if (multiTest.m_strDeviceType.Equals(DiagnosticManager.Instance.WIFI_TYPE)) {
                            this._pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("SystemCheckupNetworkWiFi");
                            this._pDiagnosticCgElement.HWName.ToolTip = this._pDiagnosticCgElement.HWName.Text;
                            // When bit 64 of m_iNetworkDetailResult is set, the WiFi adapter is
                            // shown as not connected and no details are listed. Bit 1024 does the
                            // same for mobile broadband.
                            if ((DiagnosticManager.Instance.m_iNetworkDetailResult & 64) > 0) {
                                showNotConn();
                                return;
                            }
                        } else if (multiTest.m_strDeviceType.Equals(DiagnosticManager.Instance.MOBILE_BROADBAND_TYPE)) {
                            this._pDiagnosticCgElement.HWName.Text = (string)Application.Current.FindResource("SystemCheckupNetworkMobile");
                            this._pDiagnosticCgElement.HWName.ToolTip = this._pDiagnosticCgElement.HWName.Text;
                            if ((DiagnosticManager.Instance.m_iNetworkDetailResult & 1024) > 0) {
                                showNotConn();
                                return;
                            }
                        }

                        if (_enLastResult == TestResult.FailNoLongerBootable) {
                            return;
                        }

                        bool haveIPV4 = false;
                        bool haveIPV6 = false;
                        foreach (var deviceInfo in deviceTest.m_lDeviceInfo) {
                            if (deviceInfo.m_key == DiagDeviceInfo.Key.HARDWARE_ID) {
                                // HARDWARE_ID goes back to the caller through the ref parameter
                                // rather than into the list.
                                serialNumber = deviceInfo.m_value;
                            }
                            else if (deviceInfo.m_key == DiagDeviceInfo.Key.IPV4_IPV6) {
                                // Addresses and gateways are stored under English placeholder
                                // titles, which the second pass below matches on and swaps for
                                // localised ones.
                                if (deviceInfo.m_PropertyName == "IPV4 Address") {
                                    dataList.Add(new DetailInfoTemplate { m_strTitle = "IPV4 Address:", m_strValue = deviceInfo.m_value });
                                }
                                else if (deviceInfo.m_PropertyName == "IPV6 Address") {
                                    dataList.Add(new DetailInfoTemplate { m_strTitle = "IPV6 Address:", m_strValue = deviceInfo.m_value });
                                }
                                else if (deviceInfo.m_PropertyName == "IPV4 Default Gateway") {
                                    // An empty gateway is dropped and does not count, so an
                                    // adapter with addresses but no gateway ends up not connected.
                                    if (!deviceInfo.m_value.Equals("")) {
                                        haveIPV4 = true;
                                        dataList.Add(new DetailInfoTemplate { m_strTitle = "IPV4 Default Gateway:", m_strValue = deviceInfo.m_value });
                                    }
                                }
                                else if (deviceInfo.m_PropertyName == "IPV6 Default Gateway") {
                                    if (!deviceInfo.m_value.Equals("")) {
                                        haveIPV6 = true;
                                        dataList.Add(new DetailInfoTemplate { m_strTitle = "IPV6 Default Gateway:", m_strValue = deviceInfo.m_value });
                                    }
                                }
                            }
                            else if (deviceInfo.m_key == DiagDeviceInfo.Key.IPV4_NETMASK) {
                                dataList.Add(new DetailInfoTemplate { m_strTitle = (string)Application.Current.FindResource("SystemCheckupNetworkMask"), m_strValue = deviceInfo.m_value });
                            }
                            else if (deviceInfo.m_key == DiagDeviceInfo.Key.ACCESS_POINT) {
                                if (deviceInfo.m_PropertyName == "SSID") {
                                    dataList.Add(new DetailInfoTemplate { m_strTitle = (string)Application.Current.FindResource("SystemCheckupNetworkAccessPoint"), m_strValue = deviceInfo.m_value });
                                }
                            }
                        }

                        // IPv4 wins when both gateways exist: haveIPV6 is cleared so only the IPv4
                        // address and gateway are listed. With neither gateway, the adapter is
                        // shown as not connected.
                        if (haveIPV4) {
                            haveIPV6 = false;
                        }
                        else if (!haveIPV4 && !haveIPV6) {
                            showNotConn();
                            return;
                        }

                        // Entries for the losing protocol are skipped, while mask and SSID rows
                        // pass through unchanged. Titles are rewritten in place on the
                        // DetailInfoTemplate objects before they are added.
                        foreach (var data in dataList) {
                            if (data.m_strTitle.Equals("IPV4 Address:") ) {
                                if (!haveIPV4) {
                                    continue;
                                } else {
                                    data.m_strTitle = (string)Application.Current.FindResource("SystemCheckupNetworkIP");
                                }
                            }
                            else if (data.m_strTitle.Equals("IPV4 Default Gateway:")) {
                                if (!haveIPV4) {
                                    continue;
                                }
                                else {
                                    data.m_strTitle = (string)Application.Current.FindResource("SystemCheckupNetworkGateway");
                                }
                            }
                            else if (data.m_strTitle.Equals("IPV6 Address:")) {
                                if (!haveIPV6) {
                                    continue;
                                }
                                else {
                                    data.m_strTitle = (string)Application.Current.FindResource("SystemCheckupNetworkIP");
                                }
                            }
                            else if (data.m_strTitle.Equals("IPV6 Default Gateway:")) {
                                if (!haveIPV6) {
                                    continue;
                                }
                                else {
                                    data.m_strTitle = (string)Application.Current.FindResource("SystemCheckupNetworkGateway");
                                }
                            }

                            this._pDiagnosticCgElement.DetailInfoContent.Items.Add(data);
                        }

                        // index -1 marks that a device was shown. break leaves the inner loop, and
                        // the check below leaves the outer one.
                        index = -1;
                        break;
                    }
                }
                if (index == -1) {
                    return;
                }
            }
        }

        /// <summary>
        /// Overwrites the result text and colour and shows the suggestion button. Callers return
        /// right after, so no details are listed.
        /// </summary>
        private void showNotConn() {
            this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNoConne");
            var bc = new BrushConverter();
            this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FFFCA000");
            this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Visible;
        }

        public override void CgElementUpdate(TestResult result, float progress) {
            base.CgElementUpdate(result, progress);
        }

        protected override void UpdateTestResult(TestResult result, DateTime dateTime) {
            var bc = new BrushConverter();
            switch (result) {
                case TestResult.Pass:
                    this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupConnect");
                    if (ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer") {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF83B81A");
                    }
                    else {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF9BD71E");
                    }
                    this._pDiagnosticCgElement.NormalStatus.Visibility = Visibility.Visible;
                    // Detail info is only made visible while the test status area is collapsed, so
                    // the two do not show together.
                    if (this._pDiagnosticCgElement.TestStatus.Visibility == Visibility.Collapsed) {
                        this._pDiagnosticCgElement.DetailInfo.Visibility = Visibility.Visible;
                    }
                    this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Collapsed;
                    // The Pass text is set before this refresh so that showNotConn inside
                    // CgElementUpdate can still overwrite it when the selected adapter has no
                    // gateway.
                    string serialNumber = "";
                    CgElementUpdate(this._lHWList, _iHWIndex, ref serialNumber);
                    this._pDiagnosticCgElement.CancelButton.Focusable = false;
                    break;

                case TestResult.FailEbdIssue:
                case TestResult.FailNoLongerBootable:
                    this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNoConne");
                    this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FFFCA000");
                    this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Visible;
                    // Both failure kinds show the same no-connection text and label the suggestion
                    // button with MUI_Diagnostics.
                    this._pDiagnosticCgElement.Suggestion.Content = (string)Application.Current.FindResource("MUI_Diagnostics");
                    break;

                case TestResult.NotTest:
                    // NotTest is logged at error level and still offers the suggestion button,
                    // with a fixed green regardless of model type.
                    Log.e(LogPrefix + "TestProgress: Network test result = " + result);
                    this._pDiagnosticCgElement.Suggestion.Visibility = Visibility.Visible;
                    this._pDiagnosticCgElement.Suggestion.Content = (string)Application.Current.FindResource("MUI_Diagnostics");
                    this._pDiagnosticCgElement.HWResult.Text = (string)Application.Current.FindResource("SystemCheckupNoCheck");
                    this._pDiagnosticCgElement.HWResult.Foreground = (Brush)bc.ConvertFromString("#FF9BD71E");
                    break;

                default:
                    // Other results, such as Testing, leave the row unchanged.
                    return;
            }
        }

        protected override void RunTest() {
            this._pDiagnosticCgElement.TestProgressBarItemsControl.Visibility = Visibility.Visible;
            // A false StartTest is not treated as an error: the row shows Testing at 0 with the
            // waiting text. The check-start event is sent through GA in either case.
            if (!DiagnosticManager.Instance.StartTest(this._lHWList, true)) {
                Log.d(LogPrefix + "TestStart_Click: Hard disk or Battery test is running! Just return.");
                CgElementUpdate(TestResult.Testing, 0.0f);
                this._pDiagnosticCgElement.TestProgress.Text = (string)Application.Current.FindResource("SystemCheckupWaitting");
            }

            GA.Inst.ga_name.SendData(ACCUtilities.GADefine.ActionName.alririo_device_health_check_start, 
                ACCUtilities.GADefine.ActionValue.a16_Diagnostics, null);
        }

        protected override void SuggestionMessageUpdate() {
            // Each interface gets a code from three bits of m_iNetworkDetailResult. The code is -1
            // by default and 0 when its first bit (1, 16, 256) is clear. When its second bit (2,
            // 32, 512) is clear, the code becomes 11 or 1, depending on whether its third bit (4,
            // 64, 1024) is clear or set.
            var resultValue = DiagnosticManager.Instance.m_iNetworkDetailResult;
            var ndfValue = NetworkSuggestion.PingError;
            var lan = -1;
            var wifi = -1;
            var mobile = -1;

            if ((resultValue & 1) == 0) {
                lan = 0;
            }
            if ((resultValue & 16) == 0) {
                wifi = 0;
            }
            if ((resultValue & 256) == 0) {
                mobile = 0;
            }

            // The second-bit check runs after the first and overrides it, so a cleared second bit
            // decides the code whatever the first bit is.
            if ((resultValue & 2) == 0) {
                if ((resultValue & 4) == 0) {
                    lan = 11;
                }
                else {
                    lan = 1;
                }
            }
            if ((resultValue & 32) == 0) {
                if ((resultValue & 64) == 0) {
                    wifi = 11;
                }
                else {
                    wifi = 1;
                }
            }
            if ((resultValue & 512) == 0) {
                if ((resultValue & 1024) == 0) {
                    mobile = 11;
                }
                else {
                    mobile = 1;
                }
            }

            // Codes are checked in priority order: any 11 on LAN or WiFi, then 11 on mobile, then
            // any 1, then the 0 combinations. resultValue 0 makes every code 11 and gives
            // PingError. 802 (2+32+256+512) gives lan 0, wifi 0 and mobile -1, and so
            // LanWifiConnectivityError. If every code stays -1, the PingError default is kept.
            if (lan == 11 || wifi == 11) {
                ndfValue = NetworkSuggestion.PingError;
            }
            else if (mobile == 11) {
                ndfValue = NetworkSuggestion.MobilePingError;
            }
            else if (lan == 1 || wifi == 1 || mobile == 1) {
                ndfValue = NetworkSuggestion.IpError;
            }
            else if (lan == 0 && wifi == 0 && mobile == 0) {
                ndfValue = NetworkSuggestion.AllConnectivityError;
            }
            else if (lan == 0) {
                if (wifi == 0) {
                    ndfValue = NetworkSuggestion.LanWifiConnectivityError;
                }
                else if (mobile == 0) {
                    ndfValue = NetworkSuggestion.LanMobileConnectivityError;
                }
                else {
                    ndfValue = NetworkSuggestion.LanConnectivityError;
                }
            }
            else if (wifi == 0) {
                if (mobile == 0) {
                    ndfValue = NetworkSuggestion.WifiMobileConnectivityError;
                }
                else {
                    ndfValue = NetworkSuggestion.WifiConnectivityError;
                }
            }
            else if (mobile == 0) {
                ndfValue = NetworkSuggestion.MobileConnectivityError;
            }

            // The choice is stored on the static CgElementCtl.SuggestionDialog before Windows
            // network diagnostics starts through Rundll32 and the ndfapi entry point.
            CgElementCtl.SuggestionDialog.DetailSuggestion = ndfValue;


            System.Diagnostics.Process.Start("Rundll32.exe", "ndfapi,NdfRunDllDiagnoseIncident");
        }

        #endregion
    }
}
