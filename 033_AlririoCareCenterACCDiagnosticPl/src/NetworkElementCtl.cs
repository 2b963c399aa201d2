/*
 * Drives the network check card, one network adapter at a time. BuildCgElement hides the start
 * button, other-message and progress rows, and shrinks the status area. CgElementUpdate treats its
 * index as a flat position across all adapter groups, names the adapter LAN, Wi-Fi or mobile, and
 * fills the detail list with addresses, gateways, mask and SSID. It calls showNotConn when the
 * detail bitmask flags an IP failure or when no gateway is present. UpdateTestResult maps a result
 * to label and colour, and on Pass reruns CgElementUpdate for the current page.
 * SuggestionMessageUpdate decodes the same bitmask into a suggestion key and starts the Windows
 * network troubleshooter.
 */
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Diagnostic;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;


namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public class NetworkElementCtl : CgElementCtl
    {
        private TestResult _enLastResult;
        public NetworkElementCtl(DiagnosticCg diagnosticCg)
            : base(diagnosticCg)
        {
            // _enLastResult starts as None, so the Failed early return in CgElementUpdate does not
            // fire unless it is changed.
            _enLastResult = TestResult.None;
        }
        override protected void BaseInit()
        {
            LogPrefix = "NetworkElementCtl, ";
            // NETWORK_TYPE is the device type key this card reports under.
            _strDeviceType = DiagnosticManager.Instance.NETWORK_TYPE;
        }
        override protected void BuildCgElement()
        {
            _pDiagnosticCgElement.HWName.Text = Application.Current.FindResource("SystemCheckupNetworkHealth") as string;
            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageNetworkIcon") as Style;

            // The start button and its container are collapsed, and the button is taken out of
            // focus order while its container stays focusable.
            _pDiagnosticCgElement.TestStart.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.TestStartItemsControl.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.TestStartItemsControl.Focusable = true;
            _pDiagnosticCgElement.TestStart.Focusable = false;

            _pDiagnosticCgElement.OtherMgItemsControl.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.PageLeftBtn.Focusable = true;
            _pDiagnosticCgElement.PageRightBtn.Focusable = true;
            _pDiagnosticCgElement.PageLeftBtn.Style = _pDiagnosticCg.FindResource("LeftButton") as Style;
            _pDiagnosticCgElement.PageRightBtn.Style = _pDiagnosticCg.FindResource("RightButton") as Style;
            _pDiagnosticCgElement.CancelButton.Style = _pDiagnosticCg.FindResource("CancelButton") as Style;
            //DevBug510357_networkCheck_110292 setting Result String text to "Not Checked" for each start
            _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNoCheck") as string;

            _pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);

            // In S mode the suggestion row is kept collapsed.
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
            }

            _pDiagnosticCgElement.OtherMg.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.TestProgress.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.SwitchMg1.Margin = new System.Windows.Thickness(0, 8, 0, 0);
            // Subtracts 28 from the current Height rather than setting a fixed value, so each call
            // to this method takes off another 28 device-independent units.
            _pDiagnosticCgElement.NormalStatus.Height = _pDiagnosticCgElement.NormalStatus.Height - 28;
        }
        override protected void DiagDeviceInfoUpdate()
        {
            // Loads the network adapter groups that CgElementUpdate and GetHwListCount walk.
            _lHWList = DiagnosticManager.Instance.GetSpecificDeviceInfo(DeviceType.Network);
        }
        override protected int GetHwListCount(List<MultiDevicesTests> hwList)
        {
            int count = 0;
            // Sums the devices over all groups, so a LAN group with 1 device and a Wi-Fi group
            // with 2 give 3; a null list gives 0.
            if (hwList != null && hwList.Count >= 0)
            {
                foreach (MultiDevicesTests mdFT in hwList)
                {
                    count += mdFT.m_lDeviceList.Count;
                }
            }
            return count;
        }
        /// <summary>
        /// index is a flat position across all groups. Each device before it decrements index and
        /// is skipped. With groups LAN[1] and Wi-Fi[2], index 2 skips the LAN device and the first
        /// Wi-Fi device and fills the card from the second Wi-Fi device.
        /// </summary>
        override protected void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber)
        {
            List<DiagnosticCgElement.DetailInfoTemplate> itemSource = new List<DiagnosticCgElement.DetailInfoTemplate>();


            //DevBug510357_networkCheck_110292 added check for validation of result not showing  "Connected" when Test on failure.
            bool bIsIpv4 = false;
            bool bIsIpv6 = false;


            foreach (MultiDevicesTests mdFT in hwList)
            {
                foreach (DeviceTests ttbdInfo in mdFT.m_lDeviceList)
                {
                    if (index > 0) { index--; continue; }
                    // Clearing happens before the early returns below, so a Not Connected result
                    // leaves the detail list empty rather than showing the previous adapter. If
                    // index is past the last device, nothing is cleared or changed.
                    this._pDiagnosticCgElement.DetailInfoContent.Items.Clear();

                    if (mdFT.m_strDeviceType.Equals(DiagnosticManager.Instance.LAN_TYPE))
                    {
                        _pDiagnosticCgElement.HWName.Text = Application.Current.FindResource("SystemCheckupNetworkLAN") as string;
                        _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                        
                    }
                    else if (mdFT.m_strDeviceType.Equals(DiagnosticManager.Instance.WIFI_TYPE))
                    {
                        _pDiagnosticCgElement.HWName.Text = Application.Current.FindResource("SystemCheckupNetworkWiFi") as string;
                        _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                        // m_iNetworkDetailResult is a bitmask; a set WifiIpCheckFailed bit shows
                        // Not Connected and skips the details. LAN adapters have no such check
                        // here.
                        if ((DiagnosticManager.Instance.m_iNetworkDetailResult & (int)NetworkDetailResult.WifiIpCheckFailed) > 0)
                        {
                            showNotConn();
                            return;
                        }
                    }
                    else if (mdFT.m_strDeviceType.Equals(DiagnosticManager.Instance.MOBILE_BROADBAND_TYPE))
                    {
                        _pDiagnosticCgElement.HWName.Text = Application.Current.FindResource("SystemCheckupNetworkMobile") as string;
                        _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                        if ((DiagnosticManager.Instance.m_iNetworkDetailResult & (int)NetworkDetailResult.MobileIpCheckFailed) > 0)
                        {
                            showNotConn();
                            return;
                        }
                    }
                    if (_enLastResult == TestResult.Failed) return;
                    
                    // The gateway flags are reset for the device being shown.
                    bIsIpv4 = false;
                    bIsIpv6 = false;

                    // Collects rows by key and property name. The serial number goes back through
                    // the ref parameter. Gateways are added only when non-empty, and only a
                    // non-empty gateway marks its address family as usable.
                    foreach (DiagDeviceInfo ttbdiInfo in ttbdInfo.m_lDeviceInfo)
                    {

                        switch (ttbdiInfo.m_key)
                        {

                            case DiagDeviceInfo.Key.SerialNumber:
                                serialNumber = ttbdiInfo.m_value;
                                break;
                            case DiagDeviceInfo.Key.IPAddress:
                                if (ttbdiInfo.m_PropertyName == "IPV4 Address")
                                {
                                    // The English titles are temporary markers; the filter loop
                                    // below matches them and swaps in localized resource text.
                                    itemSource.Add(new DiagnosticCgElement.DetailInfoTemplate { m_strTitle = "IPV4 Address:", m_strValue = ttbdiInfo.m_value });
                                }
                                else if (ttbdiInfo.m_PropertyName == "IPV6 Address")
                                {
                                    itemSource.Add(new DiagnosticCgElement.DetailInfoTemplate { m_strTitle = "IPV6 Address:", m_strValue = ttbdiInfo.m_value });
                                }
                                else if (ttbdiInfo.m_PropertyName == "IPV4 Default Gateway")
                                {
                                    if (!ttbdiInfo.m_value.Equals(""))
                                    {
                                        bIsIpv4 = true;
                                        itemSource.Add(new DiagnosticCgElement.DetailInfoTemplate { m_strTitle = "IPV4 Default Gateway:", m_strValue = ttbdiInfo.m_value });
                                    }
                                }
                                else if (ttbdiInfo.m_PropertyName == "IPV6 Default Gateway")
                                {
                                    if (!ttbdiInfo.m_value.Equals(""))
                                    {
                                        bIsIpv6 = true;
                                        itemSource.Add(new DiagnosticCgElement.DetailInfoTemplate { m_strTitle = "IPV6 Default Gateway:", m_strValue = ttbdiInfo.m_value });
                                    }
                                }
                                break;
                            case DiagDeviceInfo.Key.SubnetMask:
                                itemSource.Add(new DiagnosticCgElement.DetailInfoTemplate { m_strTitle = Application.Current.FindResource("SystemCheckupNetworkMask") as string, m_strValue = ttbdiInfo.m_value });
                                break;
                            case DiagDeviceInfo.Key.Others:
                                if (ttbdiInfo.m_PropertyName == "SSID") itemSource.Add(new DiagnosticCgElement.DetailInfoTemplate { m_strTitle = Application.Current.FindResource("SystemCheckupNetworkAccessPoint") as string, m_strValue = ttbdiInfo.m_value });
                                break;
                        }


                    }//foreach (DiagnosticUtility.DiagDeviceInfo ttbdiInfo 

                    //DevBug510357_networkCheck_110292 taken into account Both V4 and V6 Address present or absent, Displaying "Not Connected" accordingly."
                    if (bIsIpv4)
                    {
                        bIsIpv6 = false;
                    }
                    else if (!bIsIpv4 && !bIsIpv6)
                    {
                        showNotConn();
                        return;
                    }

                    // Rows of the unused address family are dropped, and an IPv4 address without
                    // an IPv4 gateway is not shown. Mask and SSID rows match no marker and are
                    // always added.
                    foreach (var toAdd in itemSource)
                    {
                        if (toAdd.m_strTitle.Equals("IPV4 Address:"))
                        {
                            if (!bIsIpv4) continue;
                            toAdd.m_strTitle = Application.Current.FindResource("SystemCheckupNetworkIP") as string;
                        }
                        else if (toAdd.m_strTitle.Equals("IPV4 Default Gateway:"))
                        {
                            if (!bIsIpv4) continue;
                            toAdd.m_strTitle = Application.Current.FindResource("SystemCheckupNetworkGateway") as string;
                        }
                        else if (toAdd.m_strTitle.Equals("IPV6 Address:"))
                        {
                            if (!bIsIpv6) continue;
                            toAdd.m_strTitle = Application.Current.FindResource("SystemCheckupNetworkIP") as string;
                        }
                        else if (toAdd.m_strTitle.Equals("IPV6 Default Gateway:"))
                        {
                            if (!bIsIpv6) continue;
                            toAdd.m_strTitle = Application.Current.FindResource("SystemCheckupNetworkGateway") as string;
                        }
                        this._pDiagnosticCgElement.DetailInfoContent.Items.Add(toAdd);
                    }
                    

                    // -1 tells the outer loop that the selected device was handled, so both loops
                    // stop.
                    index = -1;
                    break;
                }
                if (index == -1) break;//end if for loop
            }//end for loop
        }
        /// <summary>
        /// Sets the result label to the not-connected wording in amber and shows the suggestion
        /// row, leaving the detail list untouched.
        /// </summary>
        private void showNotConn()
        {
            //DevBug510357_networkCheck_110292 taken into account Both V4 and V6 Address present or absent, Displaying "Not Connected" accordingly."
            // all other conditions should output "Not Connected", "need attention"
            this._pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNoConne") as string;
            BrushConverter brushConverter = new BrushConverter();
            this._pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FFFCA000");
            _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Visible;
        }

        public override void CgElementUpdate(TestResult result, float progress)
        {

            base.CgElementUpdate(result, progress);
        }

        /// <summary>
        /// The dateTime argument is not used here, so this card shows no last-checked date.
        /// </summary>
        override protected void UpdateTestResult(TestResult result, System.DateTime dateTime)
        {
            BrushConverter brushConverter = new BrushConverter();
            switch (result)
            {
                case TestResult.Pass:
                    // This connected text is set first but can be replaced, because the
                    // CgElementUpdate call below may run showNotConn for the current adapter.
                    this._pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupConnect") as string;
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        this._pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF9BD71E");
                    }

                    this._pDiagnosticCgElement.NormalStatus.Visibility = Visibility.Visible;
                    // The detail panel is shown only while the test status panel is collapsed.
                    if (_pDiagnosticCgElement.TestStatus.Visibility == Visibility.Collapsed)
                    {
                        this._pDiagnosticCgElement.DetailInfo.Visibility = Visibility.Visible;
                    }
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                    string sn = string.Empty;
                    // The serial number filled in by CgElementUpdate is discarded.
                    this.CgElementUpdate(_lHWList, _iHWIndex, ref sn);
                    _pDiagnosticCgElement.CancelButton.Focusable = false;//Test pass should disable Cancel

                    break;

                case TestResult.Failed:
                case TestResult.Warning:

                    // Failed and Warning both show not connected in amber, and the suggestion
                    // button gets the MUI_Diagnostics label.
                    this._pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNoConne") as string;
                    //DevBug510357_networkCheck_110292 taken into account Both V4 and V6 Address present or absent, Displaying "Not Connected" accordingly."
                    this._pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FFFCA000");
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Visible;//Available action button
                    _pDiagnosticCgElement.Suggestion.Content = Application.Current.FindResource("MUI_Diagnostics") as string;
                    break;

                // None is logged through the error logger, shows the suggestion button and the
                // not-checked text, and always uses the #FF9BD71E green without the model type
                // check done for Pass.
                case TestResult.None:
                    LogDebug.Log.e(LogPrefix + "TestProgress: Network test result = " + result);
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Visible;//Available action button
                    _pDiagnosticCgElement.Suggestion.Content = Application.Current.FindResource("MUI_Diagnostics") as string;
                    _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNoCheck") as string;//DevBug510357_networkCheck_110292 setting Result String text to "Not Checked" for each start
                    _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF9BD71E");
                    break;

                default: break;//nothing to do
            }

        }
        /// <summary>
        /// Shows the progress bar and asks DiagnosticManager to start the test on _lHWList with
        /// true as the second argument. A false return shows Testing at 0 with the waiting text.
        /// </summary>
        override protected void RunTest()
        {
            _pDiagnosticCgElement.TestProgressBarItemsControl.Visibility = Visibility.Visible;
            
            bool bRet = DiagnosticManager.Instance.StartTest(_lHWList, true);
            if (!bRet)
            {
                LogDebug.Log.d(LogPrefix + "TestStart_Click: Hard disk or Battery test is running! Just return.");
                CgElementUpdate(TestResult.Testing, 0);
                _pDiagnosticCgElement.TestProgress.Text = Application.Current.FindResource("SystemCheckupWaitting") as string; ;
            }
            // Sent after the start attempt whether or not StartTest succeeded.
            GA.Inst.ga_name.SendData(GADefine.ActionName.Diagnostics, GADefine.ActionValue.Checkup_Starting_Network, null);
        }

        /// <summary>
        /// Decodes m_iNetworkDetailResult into one suggestion key per adapter kind. -1 means the
        /// NotExist bit is set and no later step changed it; 0 means present but the connection
        /// check failed; 1 means connected but the IP check failed; 11 means both checks passed.
        /// </summary>
        override protected void SuggestionMessageUpdate()
        {
            int result = DiagnosticManager.Instance.m_iNetworkDetailResult;
            string strIndex = NetworkSuggestion.PingError;
            int lanConnIndex = -1;
            int wifiConnIndex = -1;
            int mblyConnIndex = -1;

            if ((result & (int)NetworkDetailResult.LanNotExist) == 0)
            {
                lanConnIndex = 0;
            }
            if ((result & (int)NetworkDetailResult.WifiNotExist) == 0)
            {
                wifiConnIndex = 0;
            }
            if ((result & (int)NetworkDetailResult.MobileNotExist) == 0)
            {
                mblyConnIndex = 0;
            }

            // This step does not look at the NotExist bit, so a clear ConnCheckFailed bit sets 11
            // or 1 even for an adapter flagged as absent.
            if ((result & (int)NetworkDetailResult.LanConnCheckFailed) == 0)
            {
                if ((result & (int)NetworkDetailResult.LanIpCheckFailed) == 0)
                {
                    lanConnIndex = 11;
                }
                else lanConnIndex = 1;
            }
            if ((result & (int)NetworkDetailResult.WifiConnCheckFailed) == 0)
            {
                if ((result & (int)NetworkDetailResult.WifiIpCheckFailed) == 0)
                {
                    wifiConnIndex = 11;
                }
                else wifiConnIndex = 1;
            }
            if ((result & (int)NetworkDetailResult.MobileConnCheckFailed) == 0)
            {
                if ((result & (int)NetworkDetailResult.MobileIpCheckFailed) == 0)
                {
                    mblyConnIndex = 11;
                }
                else mblyConnIndex = 1;
            }

            // The order sets priority: a LAN or Wi-Fi 11 goes first, then a mobile 11, then any 1,
            // then the 0 combinations. Example: LAN -1, Wi-Fi 0, mobile -1 gives
            // WifiConnectivityError. If nothing matches, for instance all -1, the initial
            // PingError stays.
            if (lanConnIndex == 11 || wifiConnIndex == 11)
            {
                strIndex = NetworkSuggestion.PingError;
            }
            else if (mblyConnIndex == 11)
            {
                strIndex = NetworkSuggestion.MobilePingError;
            }
            else if (lanConnIndex == 1 || wifiConnIndex == 1 || mblyConnIndex == 1)
            {
                strIndex = NetworkSuggestion.IpError;
            }
            else if (lanConnIndex == 0 && wifiConnIndex == 0 && mblyConnIndex == 0)
            {
                strIndex = NetworkSuggestion.AllConnectivityError;
            }
            else if (lanConnIndex == 0)
            {
                if (wifiConnIndex == 0)
                {
                    strIndex = NetworkSuggestion.LanWifiConnectivityError;
                }
                else if (mblyConnIndex == 0)
                {
                    strIndex = NetworkSuggestion.LanMobileConnectivityError;
                }
                else
                {
                    strIndex = NetworkSuggestion.LanConnectivityError;
                }
            }
            else if (wifiConnIndex == 0)
            {
                if (mblyConnIndex == 0)
                {
                    strIndex = NetworkSuggestion.WifiMobileConnectivityError;
                }
                else
                {
                    strIndex = NetworkSuggestion.WifiConnectivityError;
                }
            }
            else if (mblyConnIndex == 0)
            {
                strIndex = NetworkSuggestion.MobileConnectivityError;
            }

            // The key is stored in the shared static SuggestionDialog before Rundll32 starts the
            // Windows Network Diagnostics incident (ndfapi NdfRunDllDiagnoseIncident);
            // Process.Start returns without waiting for it.
            CgElementCtl.SuggestionDialog.DetailSuggestion = strIndex;
            System.Diagnostics.Process.Start("Rundll32.exe", "ndfapi,NdfRunDllDiagnoseIncident");
        }
    }
}
