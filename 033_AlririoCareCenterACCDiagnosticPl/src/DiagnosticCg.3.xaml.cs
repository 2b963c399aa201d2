/*
 * Builds a diagnostic page whose grid layout depends on Get_IS_S_Mode_Result, Get_IS_ARM_Result
 * and how many batteries HardwareDeviceManager reports, then fills it with per-device element
 * controls made by CgElementCtlBuilder. The constructor loads resources, adds the grid rows and
 * collapses unneeded hLine and GettingInfoT elements synchronously, then queues InitialDetailPage
 * on the thread pool. That method hands each element's creation back to the dispatcher in row
 * order, and the last action queued in each branch calls DiagnosticCgInitialFinish on the
 * DiagnosticManager. Release tears the built elements down, and the remaining members forward
 * navigation and launch flags to the same manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;
using Alririo.CareCenter.ACCEvents;
using Alririo.CareCenter.ACCPlugin;
using System.Threading;
using Monitor_daNetLib4;
using Alririo.ADS.Manager;
using System.Runtime.InteropServices;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// Interaction logic for DiagnosticCg.xaml
    /// </summary>
    public partial class DiagnosticCg : CategoryControl
    {
        private static string LogPrefix = "DiagnosticCg, ";

        /// <summary>
        /// Number of entries GetDeviceBattery puts in its list; set once in the constructor and
        /// read again by InitialDetailPage, so both choose the same layout branch.
        /// </summary>
        private int Battery_count = default;

        /// <summary>
        /// Holds the brand and language resources, launch flags and navigation; every pass-through
        /// member below and the finish notification go to it.
        /// </summary>
        private DiagnosticManager _pDiagnosticManager;

        /// <summary>
        /// One field per element kind; each stays null unless the dispatcher action that builds it
        /// has run, which is why Release checks each one.
        /// </summary>
        private CgElementCtl _pHddCgCtl;
        private CgElementCtl _pBatteryCgCtl;
        private CgElementCtl _pNetworkCgCtl;
        private CgElementCtl _pMemoryCgCtl;

        /// <summary>
        /// Height of grid row 2, read at the end of the constructor.
        /// </summary>
        private object _pGridStarHeight;

        /// <summary>
        /// Native call made from the worker thread in the ARM branch of InitialDetailPage; that
        /// branch adds the battery element only when the result is above zero.
        /// </summary>
        [DllImport(@"BatteryInformation.dll", EntryPoint = "InitBatteryInfo")]
        static extern int InitBatteryInfo();

        public DiagnosticCg(DiagnosticManager diagnosticManager)
        {
            
            // The manager must be stored before SetupResource reads its dictionaries, and the
            // dictionaries must be merged before InitializeComponent loads the XAML so its
            // resource lookups can find them.
            _pDiagnosticManager = diagnosticManager;
            SetupResource();
            InitializeComponent();
            
            // The list is filled by reference; only its count is kept.
            List<String> bats = new List<string>();
            HardwareDeviceManager.GetDeviceBattery(ref bats);
            Battery_count = bats.Count;
            LogDebug.Log.i("[Checkup] Battery_count: " + Battery_count);

            RowDefinition tRow1;
            RowDefinition tRow2;
             RowDefinition tRow3;
            RowDefinition tRow4;
            RowDefinition tRow5;
            RowDefinition tRow6;
            RowDefinition tRow7;
            // Every layout follows one pattern: star-height content rows at even indexes separated
            // by rows 8 device-independent pixels high, so elements go in rows 0, 2, 4 and 6 and
            // the odd rows are fixed spacers.
            System.Windows.GridLengthConverter MainGridLengthConvert = new System.Windows.GridLengthConverter();
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result() == true)
            {
                // Both results true: three rows with row 2 switched to Auto, and hLine1 to hLine3
                // and GettingInfoT2 to GettingInfoT4 collapsed; only row 0 later receives an
                // element.
                if (EnvironmentHelper._Instance.Get_IS_ARM_Result() == true)
                {
                    tRow1 = new RowDefinition();
                    tRow1.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow2 = new RowDefinition();
                    tRow2.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow3 = new RowDefinition();
                    tRow3.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    MainGrid.RowDefinitions.Add(tRow1);
                    MainGrid.RowDefinitions.Add(tRow2);
                    MainGrid.RowDefinitions.Add(tRow3);

                    MainGrid.RowDefinitions[2].SetValue(RowDefinition.HeightProperty, GridLength.Auto);

                    hLine1.Visibility = Visibility.Collapsed;
                    hLine2.Visibility = Visibility.Collapsed;
                    hLine3.Visibility = Visibility.Collapsed;

                    GettingInfoT2.Visibility = Visibility.Collapsed;
                    GettingInfoT3.Visibility = Visibility.Collapsed;
                    GettingInfoT4.Visibility = Visibility.Collapsed;
                }
                else if (Battery_count > 0)
                {
                    tRow1 = new RowDefinition();
                    tRow1.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow2 = new RowDefinition();
                    tRow2.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow3 = new RowDefinition();
                    tRow3.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    MainGrid.RowDefinitions.Add(tRow1);
                    MainGrid.RowDefinitions.Add(tRow2);
                    MainGrid.RowDefinitions.Add(tRow3);

                    hLine3.Visibility = Visibility.Collapsed;
                    hLine2.Visibility = Visibility.Collapsed;

                    GettingInfoT3.Visibility = Visibility.Collapsed;
                    GettingInfoT4.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // No battery: the same shape as the ARM branch, since only the network element
                    // is placed, in row 0.
                    tRow1 = new RowDefinition();
                    tRow1.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow2 = new RowDefinition();
                    tRow2.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow3 = new RowDefinition();
                    tRow3.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    MainGrid.RowDefinitions.Add(tRow1);
                    MainGrid.RowDefinitions.Add(tRow2);
                    MainGrid.RowDefinitions.Add(tRow3);

                    MainGrid.RowDefinitions[2].SetValue(RowDefinition.HeightProperty, GridLength.Auto);

                    hLine1.Visibility = Visibility.Collapsed;
                    hLine2.Visibility = Visibility.Collapsed;
                    hLine3.Visibility = Visibility.Collapsed;

                    GettingInfoT2.Visibility = Visibility.Collapsed;
                    GettingInfoT3.Visibility = Visibility.Collapsed;
                    GettingInfoT4.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // Outside S mode with a battery: seven rows, for hard disk, battery, memory and
                // network at rows 0, 2, 4 and 6, and nothing is collapsed.
                if (Battery_count > 0)
                {
                    tRow1 = new RowDefinition();
                    tRow1.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow2 = new RowDefinition();
                    tRow2.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow3 = new RowDefinition();
                    tRow3.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow4 = new RowDefinition();
                    tRow4.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow5 = new RowDefinition();
                    tRow5.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow6 = new RowDefinition();
                    tRow6.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow7 = new RowDefinition();
                    tRow7.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    MainGrid.RowDefinitions.Add(tRow1);
                    MainGrid.RowDefinitions.Add(tRow2);
                    MainGrid.RowDefinitions.Add(tRow3);
                    MainGrid.RowDefinitions.Add(tRow4);
                    MainGrid.RowDefinitions.Add(tRow5);
                    MainGrid.RowDefinitions.Add(tRow6);
                    MainGrid.RowDefinitions.Add(tRow7);
                }
                else
                {
                    // Without a battery: five rows for hard disk, memory and network at rows 0, 2
                    // and 4, with hLine3 and GettingInfoT4 collapsed.
                    tRow1 = new RowDefinition();
                    tRow1.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow2 = new RowDefinition();
                    tRow2.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow3 = new RowDefinition();
                    tRow3.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    tRow4 = new RowDefinition();
                    tRow4.Height = (GridLength)MainGridLengthConvert.ConvertFrom("8");

                    tRow5 = new RowDefinition();
                    tRow5.Height = (GridLength)MainGridLengthConvert.ConvertFrom("*");

                    MainGrid.RowDefinitions.Add(tRow1);
                    MainGrid.RowDefinitions.Add(tRow2);
                    MainGrid.RowDefinitions.Add(tRow3);
                    MainGrid.RowDefinitions.Add(tRow4);
                    MainGrid.RowDefinitions.Add(tRow5);

                    hLine3.Visibility = Visibility.Collapsed;

                    GettingInfoT4.Visibility = Visibility.Collapsed;
                }
            }

            // Element creation runs on a pool thread, so the constructor returns with an empty,
            // laid-out grid and the elements arrive later.
            System.Threading.ThreadPool.QueueUserWorkItem(stateInfo =>
            {
                InitialDetailPage();
            });
            
            // Every branch adds at least three rows, so index 2 exists; the value is Auto in the
            // two branches that set it and a one-star height otherwise.
            _pGridStarHeight = MainGrid.RowDefinitions[2].GetValue(RowDefinition.HeightProperty);
            // The start and detail-page events are sent each time Loaded fires, not at
            // construction.
            Loaded += DiagnosticCg_Loaded;
        }

     

        /// <summary>
        /// Runs on a thread-pool thread and touches MainGrid only inside Dispatcher.BeginInvoke
        /// actions, because WPF elements belong to the dispatcher thread. It branches on the same
        /// conditions as the constructor so each element lands in a row that exists; actions queued
        /// at the same priority run in queue order, so the action that calls
        /// DiagnosticCgInitialFinish runs after the elements queued before it are added.
        /// </summary>
        private void InitialDetailPage()
        {
            Thread.Sleep(300);

            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result() == true)
            {
                if (EnvironmentHelper._Instance.Get_IS_ARM_Result() == true)
                {
                    // When InitBatteryInfo returns zero or less, no element is added and
                    // DiagnosticCgInitialFinish is not called from this method.
                    if (InitBatteryInfo() > 0)
                    {
                        Dispatcher.BeginInvoke(new Action(() => {
                            _pBatteryCgCtl = new CgElementCtlBuilder(this, DeviceType.BatteryManager).Build();
                            System.Windows.Controls.Grid.SetRow(_pBatteryCgCtl.CgElement, 0);
                            MainGrid.Children.Add(_pBatteryCgCtl.CgElement);
                            _pBatteryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                            LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");

                            _pDiagnosticManager.DiagnosticCgInitialFinish();
                        }));
                    }
                }
                else
                {
                    if (Battery_count > 0)
                    {
                        Dispatcher.BeginInvoke(new Action(() => {
                            _pBatteryCgCtl = new CgElementCtlBuilder(this, DeviceType.BatteryManager).Build();
                            System.Windows.Controls.Grid.SetRow(_pBatteryCgCtl.CgElement, 0);
                            MainGrid.Children.Add(_pBatteryCgCtl.CgElement);
                            _pBatteryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                        }));
                        // Queued after the battery action so it runs second; if building or adding
                        // the network element throws, the error is logged and
                        // DiagnosticCgInitialFinish is skipped.
                        Dispatcher.BeginInvoke(new Action(() => {
                            try
                            {
                                _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                                System.Windows.Controls.Grid.SetRow(_pNetworkCgCtl.CgElement, 2);
                                MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                                _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                                _pDiagnosticManager.DiagnosticCgInitialFinish();
                            }
                            catch (Exception e)
                            {
                                LogDebug.Log.e("[Checkup] InitialDetailPage() ", e);
                            }
                        }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() => {
                            try
                            {
                                _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                                // Row 0 here, because this layout has no battery element above it.
                                System.Windows.Controls.Grid.SetRow(_pNetworkCgCtl.CgElement, 0);
                                MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                                _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                                _pDiagnosticManager.DiagnosticCgInitialFinish();
                            }
                            catch (Exception e)
                            {
                                LogDebug.Log.e("[Checkup] InitialDetailPage() ", e);
                            }
                        }));
                    }
                }
            }
            else
            {
                if (Battery_count > 0)
                {
                    // Outside S mode four actions are queued in row order: hard disk 0, battery 2,
                    // memory 4, network 6.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _pHddCgCtl = new CgElementCtlBuilder(this, DeviceType.HardDisk).Build();
                        System.Windows.Controls.Grid.SetRow(_pHddCgCtl.CgElement, 0);
                        MainGrid.Children.Add(_pHddCgCtl.CgElement);
                        _pHddCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                    }));

                    Dispatcher.BeginInvoke(new Action(() => {
                        _pBatteryCgCtl = new CgElementCtlBuilder(this, DeviceType.BatteryManager).Build();
                        System.Windows.Controls.Grid.SetRow(_pBatteryCgCtl.CgElement, 2);
                        MainGrid.Children.Add(_pBatteryCgCtl.CgElement);
                        _pBatteryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                    }));

                    Dispatcher.BeginInvoke(new Action(() => {
                        _pMemoryCgCtl = new CgElementCtlBuilder(this, DeviceType.RAM).Build();
                        System.Windows.Controls.Grid.SetRow(_pMemoryCgCtl.CgElement, 4);
                        MainGrid.Children.Add(_pMemoryCgCtl.CgElement);
                        _pMemoryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                    }));

                    // Only this last action reports DiagnosticCgInitialFinish, after the three
                    // earlier queued elements have been added.
                    Dispatcher.BeginInvoke(new Action(() => {
                        try
                        {
                            _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                            System.Windows.Controls.Grid.SetRow(_pNetworkCgCtl.CgElement, 6);
                            MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                            _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                            LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                            _pDiagnosticManager.DiagnosticCgInitialFinish();
                        }
                        catch (Exception e)
                        {
                            LogDebug.Log.e("[Checkup] InitialDetailPage() ", e);
                        }
                    }));

                }
                else
                {
                    // Without a battery the rows shift up: hard disk 0, memory 2, network 4.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _pHddCgCtl = new CgElementCtlBuilder(this, DeviceType.HardDisk).Build();
                        System.Windows.Controls.Grid.SetRow(_pHddCgCtl.CgElement, 0);
                        MainGrid.Children.Add(_pHddCgCtl.CgElement);
                        _pHddCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                    }));

                    Dispatcher.BeginInvoke(new Action(() => {
                        _pMemoryCgCtl = new CgElementCtlBuilder(this, DeviceType.RAM).Build();
                        System.Windows.Controls.Grid.SetRow(_pMemoryCgCtl.CgElement, 2);
                        MainGrid.Children.Add(_pMemoryCgCtl.CgElement);
                        _pMemoryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                    }));

                    Dispatcher.BeginInvoke(new Action(() => {
                        try
                        {
                            _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                            System.Windows.Controls.Grid.SetRow(_pNetworkCgCtl.CgElement, 4);
                            MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                            _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                            LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                            _pDiagnosticManager.DiagnosticCgInitialFinish();
                        }
                        catch (Exception e)
                        {
                            LogDebug.Log.e("[Checkup] InitialDetailPage() ", e);
                        }
                    }));

                }

            }
        }
        private void DiagnosticCg_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            GA.Inst.ga_name.SendData(GADefine.ActionName.Diagnostic, GADefine.ActionValue.Diagnostic_Start, null);
            GA.Inst.ga_name2.SendData(GADefine.ActionName.Diagnostic, GADefine.ActionValue.Diagnostic_Detail_Page);
        }

        /// <summary>
        /// Calls Release on each element that was built; an element whose queued action has not run
        /// yet is still null and is skipped. SetCloseBatteryCalibration on the battery element
        /// comes after all four Release checks.
        /// </summary>
        public void Release()
        {
            if (_pHddCgCtl != null)
            {
                _pHddCgCtl.Release();
            }

            if (_pBatteryCgCtl != null)
            {
                _pBatteryCgCtl.Release();
            }

            if (_pNetworkCgCtl != null)
            {
                _pNetworkCgCtl.Release();
            }

            if (_pMemoryCgCtl != null)
            {
                _pMemoryCgCtl.Release();
            }

            if (_pBatteryCgCtl != null)
            {
                _pBatteryCgCtl.SetCloseBatteryCalibration();
            }

            // Writes the string "False" to "isTesting" under "HWMonitor_Smart" through
            // MonitorDataHelper for the Diagnostic plugin, on every call whether or not any
            // element was built.
            new MonitorDataHelper(MonitorEnums.Plugins.Diagnostic).UpdateValue("HWMonitor_Smart", "isTesting", "False", MonitorEnums.RegistryValueType.String);
        }

        /// <summary>
        /// Always reports the page as shown; no work is done here.
        /// </summary>
        public override bool ShowPage()
        {
            return true;
        }

        /// <summary>
        /// Hands navigation back to the manager's main view, then reports the request as handled.
        /// </summary>
        public override bool ShowPrevious()
        {
            _pDiagnosticManager.BackToMain();

            return true;
        }

        /// <summary>
        /// The control is its own UI component.
        /// </summary>
        public override object GetUIComponent()
        {
            return this;
        }

        /// <summary>
        /// Subscribed on every element's IsVisibleChanged; the body is empty, so visibility changes
        /// have no effect here.
        /// </summary>
        private void CgElement_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing first leaves only the manager's dictionaries merged; language is added after
        /// brand, and WPF searches merged dictionaries last-added first, so a key defined in both
        /// resolves to the language value. Either may be null and is then left out.
        /// </summary>
        private void SetupResource()
        {
            if (Resources.MergedDictionaries.Count > 0) { Resources.MergedDictionaries.Clear(); }

            if (_pDiagnosticManager.m_pBrandResource != null)
            {
                Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pBrandResource);
            }

            if (_pDiagnosticManager.m_pLanguageResource != null)
            {
                Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pLanguageResource);
            }
        }

        /// <summary>
        /// Exposes the manager to code that holds this control.
        /// </summary>
        public DiagnosticManager DiagnosticMg
        {
            get
            {
                return _pDiagnosticManager;
            }
        }

        /// <summary>
        /// These get/set pairs only forward to DiagnosticManager; the flags are stored there, not
        /// in this control.
        /// </summary>
        public bool getHDDLaunchByCortana()
        {
            return _pDiagnosticManager.getHDDLaunchByCortana();
        }

        public void setHDDLaunchByCortana(bool bLaunchByCortana)
        {
            _pDiagnosticManager.setHDDLaunchByCortana(bLaunchByCortana);
        }

        public bool getBatteryLaunchByCortana()
        {
            return _pDiagnosticManager.getBatteryLaunchByCortana();
        }

        public void setBatteryLaunchByCortana(bool bLaunchByCortana)
        {
            _pDiagnosticManager.setBatteryLaunchByCortana(bLaunchByCortana);
        }

        public bool getMemoryLaunchByCortana()
        {
            return _pDiagnosticManager.getMemoryLaunchByCortana();
        }

        public void setMemoryLaunchByCortana(bool bLaunchByCortana)
        {
            _pDiagnosticManager.setMemoryLaunchByCortana(bLaunchByCortana);
        }
    }
}
