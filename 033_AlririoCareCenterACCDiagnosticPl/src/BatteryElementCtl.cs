/*
 * Battery panel of the diagnostic page, which fills in the overridable steps of CgElementCtl. It
 * sets the panel's name, icon and button styles, loads battery device info from DiagnosticManager,
 * and picks one device by a flat index across all device groups to show its model name. A result
 * maps to a status text, a colour and a last-check line. Starting a test shows the progress
 * controls and asks the manager to run it. When getBatteryLaunchByCortana reports true, the test
 * starts as soon as the panel is updated.
 */
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Diagnostic;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Battery panel. The test runs in DiagnosticManager.RunBatteryTest, which compares the full
    /// charge capacity with the design capacity; progress and the result come back through the
    /// manager's TestProgressEvent.
    /// </summary>
    public class BatteryElementCtl : CgElementCtl
    {
        public BatteryElementCtl(DiagnosticCg diagnosticCg)
            : base(diagnosticCg)
        {
        }
        override protected void BaseInit()
        {
            LogPrefix = "BatteryElementCtl, ";
            _strDeviceType = DiagnosticManager.Instance.BATTERY_TYPE;
        }
        override protected void BuildCgElement()
        {
            // The name starts as the generic resource text. CgElementUpdate replaces it when a
            // model name is found.
            _pDiagnosticCgElement.HWName.Text = Application.Current.FindResource("MySystem_Battery") as string;
            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
            _pDiagnosticCgElement.HWImage.Style = _pDiagnosticCg.FindResource("PageBatteryIcon") as Style;
            _pDiagnosticCgElement.HWImage.SetValue(AutomationProperties.NameProperty, _pDiagnosticCgElement.HWName.Text);

            // Suggestions stay hidden until a Failed or Warning result shows them.
            _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
            _pDiagnosticCgElement.PageLeftBtn.Style = _pDiagnosticCg.FindResource("LeftButton") as Style;
            _pDiagnosticCgElement.PageRightBtn.Style = _pDiagnosticCg.FindResource("RightButton") as Style;
            _pDiagnosticCgElement.CancelButton.Style = _pDiagnosticCg.FindResource("CancelButton") as Style;
        }
        override protected void DiagDeviceInfoUpdate()
        {
            _lHWList = DiagnosticManager.Instance.GetSpecificDeviceInfo(DeviceType.BatteryManager);
        }
        override protected int GetHwListCount(List<MultiDevicesTests> hwList)
        {
            // The count covers every device in every group. A null list gives 0.
            int count = 0;
            if (hwList != null)
            {
                foreach (MultiDevicesTests mdt in hwList)
                {
                    count += mdt.m_lDeviceList.Count;
                }
            }
            return count;
        }
        override protected void CgElementUpdate(List<MultiDevicesTests> hwList, int index, ref string serialNumber)
        {
            // The index counts devices across groups. For example, with groups of 2 and 1 devices,
            // index 2 skips both devices of the first group and picks the device of the second.
            foreach (MultiDevicesTests mdt in hwList)
            {
                foreach (DeviceTests dt in mdt.m_lDeviceList)
                {
                    if (index > 0) { index--; continue; }
                    foreach (DiagDeviceInfo di in dt.m_lDeviceInfo)
                    {
                        // Only a non-empty model name replaces the text. The serial number is
                        // passed back even when it is empty.
                        if (di.m_key == DiagDeviceInfo.Key.ModelName && di.m_value != string.Empty)
                        {
                            _pDiagnosticCgElement.HWName.Text = di.m_value;
                            _pDiagnosticCgElement.HWName.ToolTip = _pDiagnosticCgElement.HWName.Text;
                        }
                        else if (di.m_key == DiagDeviceInfo.Key.SerialNumber)
                        {
                            serialNumber = di.m_value;
                        }
                    }
                    // Setting -1 marks that a device was found, so the outer loop stops too. An
                    // index past the end leaves the name and the serial number unchanged.
                    index = -1;
                    break;
                }
                if (index == -1) break;
            }

            // This runs after the device is shown. The flag is cleared after the start, so a later
            // update does not start the test again.
            if (getBatteryLaunchByCortana())
            {
                TestStart_Click(this, null);
                setBatteryLaunchByCortana(false);
            }
        }
        override protected void UpdateTestResult(TestResult result, System.DateTime dateTime)
        {
            // MinValue means the battery was never tested. A test from today shows the
            // Checkup_Today text, and any other date shows the short date of the current culture.
            string displayTimeString = dateTime == System.DateTime.MinValue ? "None" : (dateTime.Date == System.DateTime.Today.Date) ? Application.Current.FindResource("Checkup_Today") as string : dateTime.ToShortDateString();

            BrushConverter brushConverter = new BrushConverter();
            switch (result)
            {
                case TestResult.Pass:
                    _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupGood") as string;
                    // Pass and None use one green for Consumer models and another for all other
                    // models.
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF9BD71E");
                    }
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                    break;
                case TestResult.Failed:
                case TestResult.Warning:
                    _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNeedAttention") as string;
                    _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FFFCA000");
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Visible;
                    break;
                case TestResult.None:
                    if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF83B81A");
                    }
                    else
                    {
                        _pDiagnosticCgElement.HWResult.Foreground = (Brush)brushConverter.ConvertFromString("#FF9BD71E");
                    }
                    _pDiagnosticCgElement.HWResult.Text = Application.Current.FindResource("SystemCheckupNoCheck") as string;
                    _pDiagnosticCgElement.SuggestionItemsControl.Visibility = Visibility.Collapsed;
                    break;
                // Any other result, such as Testing, calls CgElementFullUpdate with true and
                // returns before the last-check line is set.
                default:
                    this.CgElementFullUpdate(_lHWList, _iHWIndex, true);
                    return;
            }

            if (dateTime == System.DateTime.MinValue)
            {
                _pDiagnosticCgElement.OtherMg.Text = Application.Current.FindResource("SystemCheckupLastCheckedNone") as string;
            }
            else
            {
                _pDiagnosticCgElement.OtherMg.Text = Application.Current.FindResource("SystemCheckupLastCheck") as string + displayTimeString;
            }
            this.CgElementFullUpdate(_lHWList, _iHWIndex, false);
        }
        override protected void RunTest()
        {
            _pDiagnosticCgElement.TestProgressBarItemsControl.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.CheckingItemsControl.Visibility = Visibility.Visible;
            _pDiagnosticCgElement.TestProgressItemsControl.Visibility = Visibility.Visible;

            // The log takes a false return to mean a hard disk or network test is already running.
            // The panel then shows the testing state with a waiting text.
            bool bRet = DiagnosticManager.Instance.StartTest(_lHWList, true);
            if (!bRet)
            {
                LogDebug.Log.d(LogPrefix + "TestStart_Click: Hard disk or Network test is running! Just return.");
                CgElementUpdate(TestResult.Testing, 0);
                _pDiagnosticCgElement.TestProgress.Text = Application.Current.FindResource("SystemCheckupWaitting") as string;
            }
        }
        override protected void SuggestionMessageUpdate()
        {
            DialogType_S.arg arg = new DialogType_S.arg(Application.Current.FindResource("SystemCheckupSuggest") as string, Application.Current.FindResource("Checkup_BatterySg") as string, Application.Current.FindResource("MUI_OK") as string);
            Dialog.Box._Show(Dialog.Type.S, arg);
        }
    }
}
