/*
 * Builds the diagnostic category page. The constructor picks a grid layout from three checks: S
 * mode, ARM, and whether any battery was found. A thread-pool task then creates the hard disk,
 * battery, memory and network element controls through CgElementCtlBuilder and puts them into rows
 * of MainGrid on the UI thread. Rows and hidden separators set in the constructor must match the
 * rows InitialDetailPage assigns, since both branch on the same three checks. In each branch the
 * last element queued tells DiagnosticManager the page has finished initialising. Release tears
 * down whichever elements exist, and the other members forward navigation and launch flags to the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCUIElements;

using System.Threading;
using System.Runtime.InteropServices;
using LogDebug;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    /// <summary>
    /// DiagnosticCg.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class DiagnosticCg : CategoryControl
    {
        private static string LogPrefix = "DiagnosticCg, ";
        /// <summary>
        /// Native entry point called only on the S mode ARM path; a result greater than zero
        /// decides whether the battery element is shown there.
        /// </summary>
        [DllImport("BatteryInformation.dll")]
        private static extern int InitBatteryInfo();

        /// <summary>
        /// Supplies the brand and language resources read in SetupResource and receives the
        /// init-finished and back-to-main calls; it must be assigned before SetupResource runs.
        /// </summary>
        private DiagnosticManager _pDiagnosticManager;
        /// <summary>
        /// Each element field stays null until its dispatcher action runs, and some are never set
        /// for a given layout, such as hard disk and memory in S mode, so every use checks for
        /// null.
        /// </summary>
        private CgElementCtl _pHddCgCtl;
        private CgElementCtl _pBatteryCgCtl;
        private CgElementCtl _pNetworkCgCtl;
        private CgElementCtl _pMemoryCgCtl;
        /// <summary>
        /// Height of grid row 2 as captured at the end of the constructor: Auto in the S mode ARM
        /// and S mode no-battery layouts, one star in the others.
        /// </summary>
        private object _pGridStarHeight;

        /// <summary>
        /// Number of battery devices found at construction; zero versus non-zero selects both the
        /// constructor layout and the set of elements InitialDetailPage adds.
        /// </summary>
        private int Battery_count;
        public DiagnosticCg(DiagnosticManager diagnosticManager)
        {
            // Assigned first because SetupResource reads the manager's resource dictionaries.
            _pDiagnosticManager = diagnosticManager;
            // Resources are merged before InitializeComponent so they are already in place when
            // the XAML content is loaded.
            SetupResource();
            InitializeComponent();

            List<string> l_DevicesBattery = new List<string>();
            // The list is filled through the ref argument; only its count is kept.
            HardwareDeviceManager.GetDeviceBattery(ref l_DevicesBattery);
            Battery_count = l_DevicesBattery.Count;
            LogDebug.Log.i("[Checkup] Battery_count: " + Battery_count);

            // One converter parses every row height below: "*" gives a proportional star row, "8"
            // a fixed 8-unit spacer row.
            System.Windows.GridLengthConverter gridLengthConverter = new System.Windows.GridLengthConverter();
            // Star rows always sit at even indexes with spacer rows between them at odd indexes,
            // so the row numbers InitialDetailPage passes to Grid.SetRow land on star rows. S mode
            // always gets three rows; the full layout gets seven rows with a battery and five
            // without.
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result())
            {
                if (EnvironmentHelper._Instance.Get_IS_ARM_Result())
                {
                    System.Windows.Controls.RowDefinition rowDef1 = new System.Windows.Controls.RowDefinition();
                    rowDef1.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                    System.Windows.Controls.RowDefinition rowDef1_h = new System.Windows.Controls.RowDefinition();
                    rowDef1_h.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                    System.Windows.Controls.RowDefinition rowDef2 = new System.Windows.Controls.RowDefinition();
                    rowDef2.Height = (GridLength)gridLengthConverter.ConvertFrom("*");

                    this.MainGrid.RowDefinitions.Add(rowDef1);
                    this.MainGrid.RowDefinitions.Add(rowDef1_h);
                    this.MainGrid.RowDefinitions.Add(rowDef2);

                    // Row 2 is switched from star to Auto; only row 0 receives an element on this
                    // path, so the star height left over goes to it.
                    this.MainGrid.RowDefinitions[2].SetValue(RowDefinition.HeightProperty, GridLength.Auto);

                    // This layout shows one element, so all three separators and every
                    // getting-info text but the first are hidden.
                    hLine1.Visibility = Visibility.Collapsed;
                    hLine2.Visibility = Visibility.Collapsed;
                    hLine3.Visibility = Visibility.Collapsed;

                    GettingInfoT2.Visibility = Visibility.Collapsed;
                    GettingInfoT3.Visibility = Visibility.Collapsed;
                    GettingInfoT4.Visibility = Visibility.Collapsed;
                }
                else if (Battery_count > 0)
                {
                    // S mode with a battery: battery goes to row 0 and network to row 2, so only
                    // the first separator and the first two texts stay visible.
                    System.Windows.Controls.RowDefinition rowDef1 = new System.Windows.Controls.RowDefinition();
                    rowDef1.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                    System.Windows.Controls.RowDefinition rowDef1_h = new System.Windows.Controls.RowDefinition();
                    rowDef1_h.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                    System.Windows.Controls.RowDefinition rowDef2 = new System.Windows.Controls.RowDefinition();
                    rowDef2.Height = (GridLength)gridLengthConverter.ConvertFrom("*");

                    this.MainGrid.RowDefinitions.Add(rowDef1);
                    this.MainGrid.RowDefinitions.Add(rowDef1_h);
                    this.MainGrid.RowDefinitions.Add(rowDef2);

                    hLine3.Visibility = Visibility.Collapsed;
                    hLine2.Visibility = Visibility.Collapsed;
                    GettingInfoT3.Visibility = Visibility.Collapsed;
                    GettingInfoT4.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // S mode without a battery shows only the network element in row 0 and uses
                    // the same reduced layout as the ARM case.
                    System.Windows.Controls.RowDefinition rowDef1 = new System.Windows.Controls.RowDefinition();
                    rowDef1.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                    System.Windows.Controls.RowDefinition rowDef1_h = new System.Windows.Controls.RowDefinition();
                    rowDef1_h.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                    System.Windows.Controls.RowDefinition rowDef2 = new System.Windows.Controls.RowDefinition();
                    rowDef2.Height = (GridLength)gridLengthConverter.ConvertFrom("*");

                    this.MainGrid.RowDefinitions.Add(rowDef1);
                    this.MainGrid.RowDefinitions.Add(rowDef1_h);
                    this.MainGrid.RowDefinitions.Add(rowDef2);

                    this.MainGrid.RowDefinitions[2].SetValue(RowDefinition.HeightProperty, GridLength.Auto);

                    hLine1.Visibility = Visibility.Collapsed;
                    hLine2.Visibility = Visibility.Collapsed;
                    hLine3.Visibility = Visibility.Collapsed;

                    GettingInfoT2.Visibility = Visibility.Collapsed;
                    GettingInfoT3.Visibility = Visibility.Collapsed;
                    GettingInfoT4.Visibility = Visibility.Collapsed;
                }
            }
            else if (Battery_count > 0)
            {
                // Full layout with a battery: star rows 0, 2, 4 and 6 hold hard disk, battery,
                // memory and network, with 8-unit spacers at rows 1, 3 and 5; nothing is hidden.
                System.Windows.Controls.RowDefinition rowDef1 = new System.Windows.Controls.RowDefinition();
                rowDef1.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                System.Windows.Controls.RowDefinition rowDef1_h1 = new System.Windows.Controls.RowDefinition();
                rowDef1_h1.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                System.Windows.Controls.RowDefinition rowDef2 = new System.Windows.Controls.RowDefinition();
                rowDef2.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                System.Windows.Controls.RowDefinition rowDef2_h1 = new System.Windows.Controls.RowDefinition();
                rowDef2_h1.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                System.Windows.Controls.RowDefinition rowDef3 = new System.Windows.Controls.RowDefinition();
                rowDef3.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                System.Windows.Controls.RowDefinition rowDef3_h1 = new System.Windows.Controls.RowDefinition();
                rowDef3_h1.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                System.Windows.Controls.RowDefinition rowDef4 = new System.Windows.Controls.RowDefinition();
                rowDef4.Height = (GridLength)gridLengthConverter.ConvertFrom("*");

                this.MainGrid.RowDefinitions.Add(rowDef1);
                this.MainGrid.RowDefinitions.Add(rowDef1_h1);
                this.MainGrid.RowDefinitions.Add(rowDef2);
                this.MainGrid.RowDefinitions.Add(rowDef2_h1);
                this.MainGrid.RowDefinitions.Add(rowDef3);
                this.MainGrid.RowDefinitions.Add(rowDef3_h1);
                this.MainGrid.RowDefinitions.Add(rowDef4);
            }
            else
            {
                // Without a battery the battery row is dropped: hard disk, memory and network take
                // rows 0, 2 and 4, and the third separator and fourth text have nothing left to
                // mark, so they are hidden.
                System.Windows.Controls.RowDefinition rowDef1 = new System.Windows.Controls.RowDefinition();
                rowDef1.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                System.Windows.Controls.RowDefinition rowDef1_h1 = new System.Windows.Controls.RowDefinition();
                rowDef1_h1.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                System.Windows.Controls.RowDefinition rowDef2 = new System.Windows.Controls.RowDefinition();
                rowDef2.Height = (GridLength)gridLengthConverter.ConvertFrom("*");
                System.Windows.Controls.RowDefinition rowDef2_h1 = new System.Windows.Controls.RowDefinition();
                rowDef2_h1.Height = (GridLength)gridLengthConverter.ConvertFrom("8");
                System.Windows.Controls.RowDefinition rowDef3 = new System.Windows.Controls.RowDefinition();
                rowDef3.Height = (GridLength)gridLengthConverter.ConvertFrom("*");

                this.MainGrid.RowDefinitions.Add(rowDef1);
                this.MainGrid.RowDefinitions.Add(rowDef1_h1);
                this.MainGrid.RowDefinitions.Add(rowDef2);
                this.MainGrid.RowDefinitions.Add(rowDef2_h1);
                this.MainGrid.RowDefinitions.Add(rowDef3);

                hLine3.Visibility = Visibility.Collapsed;
                GettingInfoT4.Visibility = Visibility.Collapsed;
            }
            // Element construction is queued to the thread pool so the constructor returns at
            // once; InitialDetailPage sends every UI change back through the Dispatcher.
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(delegate(object stateInfo)
                {
                    InitialDetailPage();
                })
            );

            // Read after the branches above; every layout has at least three rows, so index 2
            // exists.
            _pGridStarHeight = this.MainGrid.RowDefinitions[2].GetValue(RowDefinition.HeightProperty); //將舊的Height值保存起來
            this.Loaded += DiagnosticCg_Loaded;
        }
        /// <summary>
        /// Runs on a thread-pool thread after a 300 ms pause, checks S mode and ARM again, and
        /// queues one dispatcher action per element so each control is created and inserted on the
        /// UI thread. BeginInvoke actions at the same priority run in the order queued, so the
        /// network action, queued last, calls DiagnosticCgInitialFinish only after the other
        /// elements of its branch have been added.
        /// </summary>
        private void InitialDetailPage()
        {
            Thread.Sleep(300);
            if (EnvironmentHelper._Instance.Get_IS_S_Mode_Result() == true)
            {
                if (EnvironmentHelper._Instance.Get_IS_ARM_Result() == true)
                {
                    // Called on the worker thread, not through the dispatcher. If it returns zero
                    // or less, no element is added and DiagnosticCgInitialFinish is not called on
                    // this path.
                    int batteryInfo = InitBatteryInfo();
                    if (batteryInfo > 0)
                    {
                        this.Dispatcher.BeginInvoke(
                                              (Action)(() =>
                                              {
                                                  _pBatteryCgCtl = new CgElementCtlBuilder(this, DeviceType.BatteryManager).Build();
                                                  // Row 0 is the star row kept for the single element
                                                  // of the three-row ARM layout.
                                                  Grid.SetRow(_pBatteryCgCtl.CgElement, 0);
                                                  this.MainGrid.Children.Add(_pBatteryCgCtl.CgElement);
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
                        this.Dispatcher.BeginInvoke(
                                              (Action)(() =>
                                              {
                                                  _pBatteryCgCtl = new CgElementCtlBuilder(this, DeviceType.BatteryManager).Build();
                                                  Grid.SetRow(_pBatteryCgCtl.CgElement, 0);
                                                  this.MainGrid.Children.Add(_pBatteryCgCtl.CgElement);
                                                  _pBatteryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                              }));

                        // Network goes to row 2, the second star row of the S mode battery layout.
                        // An exception while building it is logged, and the manager is then not
                        // told that initialisation finished, because the notification sits inside
                        // the same try.
                        this.Dispatcher.BeginInvoke(
                                              (Action)(() =>
                                              {
                                                  try
                                                  {
                                                      _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                                                      Grid.SetRow(_pNetworkCgCtl.CgElement, 2);
                                                      this.MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                                                      _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;

                                                      LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                                                      _pDiagnosticManager.DiagnosticCgInitialFinish();
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      LogDebug.Log.e("[Checkup] InitialDetailPage() ", ex);
                                                  }
                                              }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(
                                              (Action)(() =>
                                              {
                                                  try
                                                  {
                                                      _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                                                      // With no battery the network element takes row 0,
                                                      // the only row that receives an element in this
                                                      // layout.
                                                      Grid.SetRow(_pNetworkCgCtl.CgElement, 0);
                                                      this.MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                                                      _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;

                                                      LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                                                      _pDiagnosticManager.DiagnosticCgInitialFinish();
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      LogDebug.Log.e("[Checkup] InitialDetailPage() ", ex);
                                                  }
                                              }));
                    }
                }
            }
            else
            {
                if (Battery_count > 0)
                {
                    //HDD
                    this.Dispatcher.BeginInvoke(
                                          (Action)(() =>
                                          {
                                              _pHddCgCtl = new CgElementCtlBuilder(this, DeviceType.HardDisk).Build();
                                              // Rows 0, 2, 4 and 6 used in this branch follow the
                                              // seven-row layout the constructor built for a
                                              // machine with a battery.
                                              Grid.SetRow(_pHddCgCtl.CgElement, 0);
                                              this.MainGrid.Children.Add(_pHddCgCtl.CgElement);
                                              _pHddCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                          }));

                    //Battery Manager
                    this.Dispatcher.BeginInvoke(
                                          (Action)(() =>
                                          {
                                              _pBatteryCgCtl = new CgElementCtlBuilder(this, DeviceType.BatteryManager).Build();
                                              Grid.SetRow(_pBatteryCgCtl.CgElement, 2);
                                              this.MainGrid.Children.Add(_pBatteryCgCtl.CgElement);
                                              _pBatteryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                          }));

                    //Memory Manager
                    this.Dispatcher.BeginInvoke(
                                          (Action)(() =>
                                          {
                                              _pMemoryCgCtl = new CgElementCtlBuilder(this, DeviceType.RAM).Build();
                                              Grid.SetRow(_pMemoryCgCtl.CgElement, 4);
                                              this.MainGrid.Children.Add(_pMemoryCgCtl.CgElement);
                                              _pMemoryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                          }));

                    //Network Manager
                    this.Dispatcher.BeginInvoke(
                                          (Action)(() =>
                                          {
                                              try
                                              {
                                                  // Queued after hard disk, battery and memory, so its
                                                  // call to DiagnosticCgInitialFinish comes once all
                                                  // four elements are in the grid.
                                                  _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                                                  Grid.SetRow(_pNetworkCgCtl.CgElement, 6);
                                                  this.MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                                                  _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;

                                                  LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                                                  _pDiagnosticManager.DiagnosticCgInitialFinish();
                                              }
                                              catch (Exception ex)
                                              {
                                                  LogDebug.Log.e("[Checkup] InitialDetailPage() ", ex);
                                              }
                                          }));
                }
                else
                {
                    //HDD
                    this.Dispatcher.BeginInvoke(
                                          (Action)(() =>
                                          {
                                              // Hard disk, memory and network use rows 0, 2 and 4
                                              // of the five-row layout built for a machine without
                                              // a battery.
                                              _pHddCgCtl = new CgElementCtlBuilder(this, DeviceType.HardDisk).Build();
                                              Grid.SetRow(_pHddCgCtl.CgElement, 0);
                                              this.MainGrid.Children.Add(_pHddCgCtl.CgElement);
                                              _pHddCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                          }));
                    //Memory Manager
                    this.Dispatcher.BeginInvoke(
                                          (Action)(() =>
                                          {
                                              _pMemoryCgCtl = new CgElementCtlBuilder(this, DeviceType.RAM).Build();
                                              // Memory moves up to row 2 because this layout has
                                              // no battery row.
                                              Grid.SetRow(_pMemoryCgCtl.CgElement, 2);
                                              this.MainGrid.Children.Add(_pMemoryCgCtl.CgElement);
                                              _pMemoryCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;
                                          }));
                    //Network Manager
                    this.Dispatcher.BeginInvoke(
                                          (Action)(() =>
                                          {
                                              try
                                              {
                                                  _pNetworkCgCtl = new CgElementCtlBuilder(this, DeviceType.Network).Build();
                                                  Grid.SetRow(_pNetworkCgCtl.CgElement, 4);
                                                  this.MainGrid.Children.Add(_pNetworkCgCtl.CgElement);
                                                  _pNetworkCgCtl.CgElement.IsVisibleChanged += CgElement_IsVisibleChanged;

                                                  LogDebug.Log.i("[Checkup] InitialDetailPage DiagnosticCgInitialFinish()");
                                                  // As in the battery branch, the manager is notified
                                                  // from the action queued last.
                                                  _pDiagnosticManager.DiagnosticCgInitialFinish();
                                              }
                                              catch (Exception ex)
                                              {
                                                  LogDebug.Log.e("[Checkup] InitialDetailPage() ", ex);
                                              }
                                          }));
                }
            }
        }

        /// <summary>
        /// Loaded can fire again whenever the page is added to the visual tree anew, so these two
        /// events are sent once per load, not once per instance.
        /// </summary>
        private void DiagnosticCg_Loaded(object sender, RoutedEventArgs e)
        {
            GA.Inst.ga_name.SendData(GADefine.ActionName.CATEGORY_PAGE, GADefine.ActionValue.CHECKUP);
            GA.Inst.ga_name2.SendData(GADefine.ActionName.CHECKUP, GADefine.ActionValue.SHOW);
        }
        /// <summary>
        /// A field is still null if Release runs before its dispatched action, or if the current
        /// layout never creates that element; each call is therefore guarded.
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
            // Battery calibration is closed only after every element's Release call has run.
            if (_pBatteryCgCtl != null)
            {
                _pBatteryCgCtl.SetCloseBatteryCalibration();
            }

            // Whatever elements exist, the HWMonitoring plugin's HWMonitor_Smart entry gets
            // isTesting set to the string False.
            Monitor_daNetLib4.MonitorDataHelper diagPLuginreg = new Monitor_daNetLib4.MonitorDataHelper(Monitor_daNetLib4.MonitorEnums.Plugins.HWMonitoring);
            diagPLuginreg.UpdateValue("HWMonitor_Smart", "isTesting", "False", Monitor_daNetLib4.MonitorEnums.RegistryValueType.toString);
        }

        /// <summary>
        /// 進入CategoryGroup頁面
        /// </summary>
        /// <returns>true代表允許進入，false不允許</returns>
        public override bool ShowPage()
        {
            // Entry to this page is never refused.
            return true;
        }

        /// <summary>
        /// 當usercontrol做back的對應事件
        /// </summary>
        public override bool ShowPrevious()
        {
            // Hands navigation back to the manager and reports the back request as handled.
            _pDiagnosticManager.BackToMain();
            return true;
        }

        /// <summary>
        /// 必須實作的方法，會回傳this，也就是bodywindow來service
        /// 提供給mainframework component去加入主Frame之中顯示
        /// </summary>
        /// <returns></returns>
        public override object GetUIComponent()
        {
            // The page itself is the UI component handed to the main frame.
            return (object)this;
        }
        private void CgElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clears any merged dictionaries, then adds brand before language; WPF searches merged
        /// dictionaries from the last one added, so a language key overrides a brand key with the
        /// same name. A null resource is skipped.
        /// </summary>
        private void SetupResource()
        {
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            if (_pDiagnosticManager.m_pBrandResource != null)
            {
                this.Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pBrandResource);
            }
            if (_pDiagnosticManager.m_pLanguageResource != null)
            {
                this.Resources.MergedDictionaries.Add(_pDiagnosticManager.m_pLanguageResource);
            }
        }
        #region "Properties"
        /// <summary>
        /// Read-only access to the manager passed to the constructor.
        /// </summary>
        public DiagnosticManager DiagnosticMg
        {
            get { return _pDiagnosticManager; }
        }
        /// <summary>
        /// The launch-flag accessors below keep no state on this page; each forwards to the
        /// matching DiagnosticManager method.
        /// </summary>
        public Boolean getHDDLaunchByCortana()
        {
            return _pDiagnosticManager.getHDDLaunchByCortana();
        }
        public void setHDDLaunchByCortana(Boolean bLaunchByCortana)
        {
            _pDiagnosticManager.setHDDLaunchByCortana(bLaunchByCortana);
        }
        public Boolean getBatteryLaunchByCortana()
        {
            return _pDiagnosticManager.getBatteryLaunchByCortana();
        }
        public void setBatteryLaunchByCortana(Boolean bLaunchByCortana)
        {
            _pDiagnosticManager.setBatteryLaunchByCortana(bLaunchByCortana);
        }
        public Boolean getMemoryLaunchByCortana()
        {
            return _pDiagnosticManager.getMemoryLaunchByCortana();
        }
        public void setMemoryLaunchByCortana(Boolean bLaunchByCortana)
        {
            _pDiagnosticManager.setMemoryLaunchByCortana(bLaunchByCortana);
        }
        #endregion
    }
}
