/*
 * Hosts a set of pages behind a top tab bar and an optional footer button bar, showing one page at
 * a time in detailPage. Callers register pages with AddTabPage, which assigns keys 1, 2, 3 … in
 * order of addition, and add any foot buttons. They then call CreateTab, which builds a tab button
 * per page, selects tab 1 and marks the control as created. After that, each selection through
 * SelectTabByIndex reports the page's plugin and tab name through _tabGA and _pageLoadedCallBack.
 * Footer visibility follows each page's _hideFootBtn flag, and detailPageHeight changes by 45
 * whenever a bar is hidden or shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUtilities;
using System.Windows.Threading;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for TabController.xaml
    /// </summary>
    /// 
    public partial class TabController : UserControl
    {
        /// <summary>
        /// Receives the plugin name and tab name of the page just shown; it is called on selection
        /// after CreateTab and when the control is loaded.
        /// </summary>
        public delegate void SendGAHandler(GADefine.ActionName _pluginName, GADefine.ActionValue _tabNameEnum);
        public event SendGAHandler _pageLoadedCallBack;

        /// <summary>
        /// Running content height: it starts at 352, each HideTopBar or HideFootBar call adds 45,
        /// and each ShowFootBar call that takes effect subtracts 45.
        /// </summary>
        private double detailPageHeight = 352;

        /// <summary>
        /// Pages keyed by 1-based index; CreateTab iterates keys 1 to Count, so the keys must stay
        /// contiguous.
        /// </summary>
        private Dictionary<int, TabPageStructure> _tabMap;
        private TabTopButtonBar _topBar;
        private TabFootButtonBar _footBar;
        /// <summary>
        /// Set by any AddFootButton or ModifyFootInformation call, or by CreateTab for a system
        /// page; ShowFootBar does nothing while it is false.
        /// </summary>
        public bool isSupportFootBar;

        private GAFactory _gaF;
        private GAFactory.IGA _tabGA;

        private int _currentIndex;
        /// <summary>
        /// False until CreateTab has built the tabs. SelectTabByIndex sends no report before then,
        /// so the automatic selection of tab 1 inside CreateTab is not reported.
        /// </summary>
        private bool isCreated;
		public bool isSupportplg;
        public bool My_systemPage;

        public TabController()
        {
            InitializeComponent();

            if (_tabMap == null)
            {
                _tabMap = new Dictionary<int, TabPageStructure>();
            }
            if (_topBar == null)
            {
                _topBar = new TabTopButtonBar();
            }
            if (_footBar == null)
            {
                _footBar = new TabFootButtonBar();
            }

            if (_gaF == null)
            {
                _gaF = new GAFactory();
            }
            
            // A single client created with HOT_KEY and reused for every tab-selection report.
            _tabGA = _gaF.CreateGAClient(GADefine.KeyName.HOT_KEY);
        }

        public void AddTabPage(ref TabPageStructure tabPage)
        {
            // Keys continue from the current count, so the third page added gets 3; after Release
            // clears the map, numbering restarts at 1.
            int index = _tabMap.Count + 1;

            tabPage._index = index;

            _tabMap.Add(index, tabPage);
        }
        public void UpdatePage(ref TabPageStructure tabPage)
        {
            // Replaces only the page content of the entry already stored under tabPage._index; an
            // index that is not in the map throws KeyNotFoundException.
            _tabMap[tabPage._index]._page = tabPage._page;
        }

        public void AddFootButton(string btnText, BitmapImage imgEnable, BitmapImage imgDisable, TabFootButton.btnFootControllerHandler targetEvent)
        {
            _footBar.addButton(new TabFootButton(btnText, imgEnable, imgDisable, targetEvent));
            this.isSupportFootBar = true;
        }
        public void AddFootButton(UIElement element)
        {
            _footBar.addButton(element);
            this.isSupportFootBar = true;
        }
        public void ModifyFootInformation(string info, BitmapImage image) 
        {
            this.isSupportFootBar = true;
            // Queued with BeginInvoke so it can be called from a worker thread; the flag is set at
            // once, and the footer text changes later on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => {
                _footBar.addInfomation(info, image);
            }));
        }


        public void SelectTabByIndex(int index)
        {
            // Shows the stored page, or a TabLoading placeholder while that page has not been
            // supplied yet (UpdatePage can supply it later).
            detailPage.Children.Clear();

			this._currentIndex = index;
            if (_tabMap[index]._page != null)
            {
                detailPage.Children.Add(this._tabMap[index]._page);
            }
            else
            {
                TabLoading tempWait = new TabLoading();
                detailPage.Children.Add(tempWait);
            }
            _topBar.SetTab(index);

            #region 不論倉底 都可以按tab切換 因為要詳細看資訊
            if (_tabMap[index]._hideFootBtn)
            {
                HideFootBar();
            }
            else
            {
                ShowFootBar();
            }
            #endregion
            // index and _currentIndex are equal at this point, so both lookups read the same
            // entry.
            if (isCreated)
            {
                _tabGA.SendData(_tabMap[index]._pluginName, _tabMap[index]._tabNameEnum);
                if (_pageLoadedCallBack != null)
                {
                    _pageLoadedCallBack(_tabMap[_currentIndex]._pluginName, _tabMap[_currentIndex]._tabNameEnum);
                }
            }
        }
        /// <summary>
        /// Performs the same display steps as SelectTabByIndex, but queued on the dispatcher and
        /// with no report. _currentIndex is updated immediately, before the queued display runs.
        /// </summary>
        public void SelectTab(TabPageStructure page)
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int index = page._index;

                detailPage.Children.Clear();
                if (this._tabMap[index]._page != null)
                {
                    detailPage.Children.Add(this._tabMap[index]._page);
                }
                else
                {
                    detailPage.Children.Add(new TabLoading());
                }
                _topBar.SetTab(index);

                #region 不論倉底 都可以按tab切換 因為要詳細看資訊
                if (page._hideFootBtn)
                {
                    HideFootBar();
                }
                else
                {
                    ShowFootBar();
                }
                #endregion
               
                
            }));
            this._currentIndex = page._index;
        }

        public void CreateTab()
        {
            TabBackground.Background = BtnStyleResource.Instance.tab_bg_color;
            topline.Background = BtnStyleResource.Instance.tab_bg_line;
            bottomline.Background = BtnStyleResource.Instance.tab_bg_line;

            if (_tabMap.Count > 0)
            {
                // Each button gets its index and SelectTabByIndex as its switch callback, so
                // clicking a tab goes through the reporting path.
                for (int i = 1; i <= _tabMap.Count; i++)
                {
                    _tabMap[i].CreateTabButton(i, new TabTopButton.switchTab(this.SelectTabByIndex));
                    _topBar.AddTab(_tabMap[i].GetTabButton());
                }

                tabs.Children.Clear();
                tabs.Children.Add(this._topBar);

                _topBar.InitBarUI();

                // Runs before isCreated is set and before the footer bar is attached below, so
                // ShowFootBar here takes effect only if foot buttons were added before CreateTab.
                SelectTabByIndex(1);

                isCreated = true;
            }

			if (isSupportplg)
			{
				HideTopBar();
			}
            // A system page never gets _footBar placed in footerBar, yet it is treated as
            // supporting a footer, so its bottom area is not hidden.
            if (!My_systemPage)
            {
                footerBar.Children.Add(this._footBar);
            }
            else
            {
                this.isSupportFootBar = true;
            }

            if (!isSupportFootBar)
            {
                #region footer不足正常高度問題
                HideFootBar();
                #endregion
            }
        }

        /// <summary>
        /// For pages added after CreateTab: builds the tab button at once and re-initialises the
        /// bar, but does not select the new page.
        /// </summary>
        public void DynamicAddTab(ref TabPageStructure tabPage)
        {
            int index = _tabMap.Count + 1;

            tabPage._index = index;

            _tabMap.Add(index, tabPage);

            _tabMap[index].CreateTabButton(index, new TabTopButton.switchTab(this.SelectTabByIndex));

            _topBar.DynamicAddTab(this._tabMap[index].GetTabButton());
            _topBar.InitBarUI();
        }

        public void HideTopBar()
        {
            this.detailPageHeight += 45;
            this.topSide.Visibility = Visibility.Collapsed;
        }

        public void ShowFootBar()
        {
            if (this.isSupportFootBar)
            {
                this.detailPageHeight -= 45;//footBar大小有改變，所以修改可用空間
                this.bottomSide.Visibility = Visibility.Visible;
            }
        }
        public void HideFootBar()
        {
            this.detailPageHeight += 45;
            this.bottomSide.Visibility = Visibility.Collapsed;
        }

        public void OnlyFocusOneTab(TabPageStructure focusPage)
        {
            SelectTabByIndex(focusPage._index);
            LockAllTabs(focusPage._index);
        }
        private void LockAllTabs(int focusindex)
        {
            // 0 is never a page key because keys start at 1, so it means no focus and nothing is
            // locked.
            if (focusindex == 0) { return; }

            _footBar.lockButton();
            _topBar.lockTabs(focusindex);
        }
        public void UnLockAllTabs()
        {
            _footBar.unLockButton();
            _topBar.unLockTabs();
        }
        public void LockAllFootButtons()
        {
            _footBar.lockButton();
        }
        public void UnLockAllFootButtons()
        {
            _footBar.unLockButton();
        }

        public void Release()
        {
            _tabMap.Clear();

            if (_topBar != null)
            {
                _topBar.Release();
            }
            if (_footBar != null)
            {
                _footBar.Release();
            }
        }

        /// <summary>
        /// _currentIndex is 0 until a tab is selected, and 0 is not a key, so a tab must have been
        /// selected before this fires with a handler attached.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_pageLoadedCallBack != null)
            {
                _pageLoadedCallBack(_tabMap[_currentIndex]._pluginName, _tabMap[_currentIndex]._tabNameEnum);
            }
        }
    }
}
