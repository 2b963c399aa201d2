/*
 * Hosts a three-part page: a top row of tab buttons, a middle detail area that shows the selected
 * page, and a footer row of buttons or information. Callers register pages with AddTabPage and
 * footer content with AddFootButton or ModifyFootInformation, and set isSupportplg and
 * My_systemPage. They then call CreateTab, which builds one tab button per page, wires each button
 * back to SelectTabByIndex, and opens page 1. Pages are keyed by a 1-based index equal to their
 * insertion order. After CreateTab, each SelectTabByIndex sends a usage report through the tab GA
 * client and raises _pageLoadedCallBack.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Alririo.CareCenter.ACCUtilities;
using LogDebug;

namespace Alririo.CareCenter.ACCUIElements
{
    //用來管理main page的錶面內容三處面板
    //上方：tab的圖形互動，裡面可能包含logo或是功能列表
    //中間：tab內容的互動，為detail page
    //下方：footbar的互動，裡面可能包含指示列，功能按鈕列
    public partial class TabController : UserControl
    {
        /// <summary>
        /// Keys run 1..Count with no gaps, because both add methods use Count + 1 and nothing
        /// removes single entries; the loop in CreateTab relies on that.
        /// </summary>
        private Dictionary<int, TabPageStructure> _tabMap;
        private TabTopButtonBar _topBar;
        private TabFootButtonBar _footBar;
        /// <summary>
        /// Decides whether the footer row may be shown. Any footer content sets it to true, and
        /// ShowFootBar and CreateTab read it.
        /// </summary>
        public bool isSupportFootBar = false;
        private GAFactory _gaF;
        private GAFactory.IGA _tabGA;

        public delegate void SendGAHandler(GADefine.ActionName _pluginName, GADefine.ActionValue _tabNameEnum);

        /// <summary>
        /// Raised with the current page's plugin name and tab enum when the control loads, and on
        /// every SelectTabByIndex after CreateTab has finished.
        /// </summary>
        public event SendGAHandler _pageLoadedCallBack;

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

            _tabGA = _gaF.CreateGAClient(GADefine.KeyName.Tab);
        }

        /// <summary>
        /// Index of the last selected page. It stays 0 until a page is selected, and the add
        /// methods never use 0 as a key.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Set only at the end of CreateTab, so the first SelectTabByIndex(1) made there sends no
        /// report.
        /// </summary>
        private bool isCreated;
        public bool isSupportplg = false;
        public bool My_systemPage = false;
        //添加tab上的内容
        public void AddTabPage(ref TabPageStructure tabPage)
        {
            // The first page gets 1 and the second gets 2. The index is written back into the
            // caller's structure so SelectTab and OnlyFocusOneTab can find the entry later.
            int idx = _tabMap.Count + 1;
            tabPage._index = idx;
            this._tabMap.Add(idx, tabPage);
        }

        public void UpdatePage(ref TabPageStructure tabPage)
        {
            // Replaces only the stored page and does not redraw the detail area, so a page already
            // on screen changes only on the next selection. An index that is not in the map throws
            // KeyNotFoundException.
            _tabMap[tabPage._index]._page = tabPage._page;
        }

        //添加FootBar上的按鈕
        public void AddFootButton(string btnText, BitmapImage imgEnable, BitmapImage imgDisable, TabFootButton.btnFootControllerHandler targetEvent)
        {
            _footBar.addButton(new TabFootButton(btnText, imgEnable, imgDisable, targetEvent));
            isSupportFootBar = true;
        }

        //添加FootBar上的按鈕
        public void AddFootButton(UIElement element)
        {
            _footBar.addButton(element);
            isSupportFootBar = true;
        }

        //添加FootBar上的副标题
        public void ModifyFootInformation(string info, BitmapImage image)
        {
            // The info is queued on the dispatcher; the flag is set at once, so a CreateTab that
            // runs before the queued work still keeps the footer row.
            isSupportFootBar = true;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _footBar.addInfomation(info, image);
            }));
        }

        //以Index方式选择页面
        public void SelectTabByIndex(int index)
        {
            // An index that is not in the map throws KeyNotFoundException at the lookup below,
            // after the detail area has already been cleared.
            detailPage.Children.Clear();
            this._currentIndex = index;
            if (_tabMap[index]._page != null)
            {
                detailPage.Children.Add(this._tabMap[index]._page);
            }
            else
            {
                // A page that has not been built yet shows a TabLoading placeholder; UpdatePage
                // can supply the real page later.
                TabLoading loading = new TabLoading();
                detailPage.Children.Add(loading);
            }

            _topBar.SetTab(index);
            if (_tabMap[index]._hideFootBtn)
            {
                HideFootBar();
            }
            else
            {
                ShowFootBar();
            }

            if (isCreated)
            {
                _tabGA.SendData(_tabMap[index]._pluginName, _tabMap[index]._tabNameEnum);
                if (_pageLoadedCallBack != null)
                {
                    _pageLoadedCallBack.Invoke(_tabMap[_currentIndex]._pluginName, _tabMap[_currentIndex]._tabNameEnum);
                }
            }


        }

        /// <summary>
        /// Can be called off the UI thread because the visual change is queued. Unlike
        /// SelectTabByIndex, it sends no usage report.
        /// </summary>
        public void SelectTab(TabPageStructure page)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                int idx = page._index;
                detailPage.Children.Clear();
                if (_tabMap[idx]._page != null)
                {
                    detailPage.Children.Add(_tabMap[idx]._page);
                }
                else
                {
                    detailPage.Children.Add(new TabLoading());
                }
                _topBar.SetTab(idx);

                // The footer choice reads the flag from the passed structure, not from the map
                // entry.
                if (page._hideFootBtn)
                {
                    HideFootBar();
                }
                else
                {
                    ShowFootBar();
                }
            }));
            // Set at once, before the queued work runs, so _currentIndex can name the new page
            // while the old one is still on screen.
            this._currentIndex = page._index;
        }

        //在頁面完成建構時，無自訂需求情況底下，需透過此函示來產生介面
        public void CreateTab()
        {
            // 紀錄3C panel控件 背景顏色以及Default情況的情況
            TabBackground.Background = BtnStyleResource.Instance.tab_bg_color;
            topline.Background = BtnStyleResource.Instance.tab_bg_line;
            bottomline.Background = BtnStyleResource.Instance.tab_bg_line;
            //處理TopBar上的按鈕，根據所有的page的sequence，產生對應得tabbutton
            if (_tabMap.Count > 0)
            {
                // Walks indices 1..Count in order, so tab buttons appear in the order the pages
                // were added. Each button calls SelectTabByIndex with its own index.
                for (int i = 1; i <= _tabMap.Count; i++)
                {
                    _tabMap[i].CreateTabButton(i, SelectTabByIndex);
                    _topBar.AddTab(_tabMap[i].GetTabButton());
                }

                this.tabs.Children.Clear();
                this.tabs.Children.Add(_topBar);
                _topBar.InitBarUI();
                //主動先選取第一個頁面
                SelectTabByIndex(1);
                // Set after the first selection so that opening page 1 is not reported. With no
                // pages this stays false, and later selections send no report.
                isCreated = true;
            }

            //提高DetailPage的高度，當不存在TopBar時
            if (isSupportplg)
            {
                HideTopBar();
            }

            // A system page gets no footer bar added here but still keeps the footer row, because
            // isSupportFootBar becomes true.
            if (!My_systemPage)
            {
                this.footerBar.Children.Add(_footBar);
            }
            else
            {
                isSupportFootBar = true;
            }

            if (!isSupportFootBar)
            {
                HideFootBar();
            }
        }

        //動態添加TAB上的頁面
        public void DynamicAddTab(ref TabPageStructure tabPage)
        {
            // Uses the same 1-based numbering as AddTabPage. The button is built and the bar
            // re-initialised at once because CreateTab has already run; the new tab is not
            // selected.
            int idx = _tabMap.Count + 1;
            tabPage._index = idx;
            this._tabMap.Add(idx, tabPage);

            _tabMap[idx].CreateTabButton(idx, SelectTabByIndex);
            _topBar.DynamicAddTab(_tabMap[idx].GetTabButton());
            _topBar.InitBarUI();
        }

        /// <summary>
        /// Starts at 352 and moves by 45 on each hide or show call. For example, HideTopBar then
        /// HideFootBar gives 352 + 45 + 45 = 442.
        /// </summary>
        private double detailPageHeight = 352;
        //隱藏TopBar
        public void HideTopBar()
        {
            detailPageHeight += 45;
            topSide.Visibility = Visibility.Collapsed;
        }

        //顯示footBar
        public void ShowFootBar()
        {
            // Without footer content the call does nothing, so neither the row nor the height
            // value changes.
            if (!isSupportFootBar)
            {
                return;
            }
            detailPageHeight -= 45;
            bottomSide.Visibility = Visibility.Visible;
        }

        //隱藏footBar
        public void HideFootBar()
        {
            detailPageHeight += 45;
            bottomSide.Visibility = Visibility.Collapsed;
        }

        #region 處理上下仲裁

        //仲裁只能focus某個tab，把其他tab都Lock住，只有特定的頁面可以動作
        //使用時機：當有外部窗口時，例如錯誤訊息窗口，為了不讓使用者干擾，只允許該介面
        public void OnlyFocusOneTab(TabPageStructure focusPage)
        {
            // Selects the page first, then locks the footer buttons and every tab except this one;
            // UnLockAllTabs undoes both.
            SelectTabByIndex(focusPage._index);
            LockAllTabs(focusPage._index);
        }

        //只允許有一個區塊可以被選中，其餘的都要UnLock
        //使用時機：必須當錯誤訊息消失後，在把原有介面解鎖
        private void LockAllTabs(int focusindex)
        {
            // Index 0 belongs to no added page, so the call leaves all locks unchanged.
            if (focusindex == 0)
            {
                // top & foot have independent lockbtn, not support focus to one page        
                return;
            }

            _footBar.lockButton();
            _topBar.lockTabs(focusindex);

        }

        public void UnLockAllTabs()
        {
            _footBar.unLockButton();
            _topBar.unLockTabs();
        }

        #endregion

        #region 強制將footbar上的按鈕上鎖

        public void LockAllFootButtons()
        {
            _footBar.lockButton();
        }

        public void UnLockAllFootButtons()
        {
            _footBar.unLockButton();
        }

        #endregion

        //資源釋放區，釋放所有相關記憶體
        public void Release()
        {
            // After the map is cleared, any call that looks up a page index, such as
            // SelectTabByIndex or the Loaded handler, throws KeyNotFoundException.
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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reports the page at _currentIndex, which is page 1 when CreateTab ran before the
            // control loaded.
            if (_pageLoadedCallBack != null)
            {
                _pageLoadedCallBack.Invoke(_tabMap[_currentIndex]._pluginName, _tabMap[_currentIndex]._tabNameEnum);
            }
        }
    }
}
