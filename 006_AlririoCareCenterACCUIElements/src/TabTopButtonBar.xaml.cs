/*
 * Hosts a horizontally scrolling strip of tab buttons inside a fixed 496-pixel viewport, with left
 * and right arrow images and mouse dragging to move the strip. Buttons are registered under
 * sequential keys starting at 1, wrapped into grids by InitBarUI, and measured by
 * ColculateEveryTabOffset, which fills per-tab edge and page-offset tables once the panel has
 * loaded. SetTab, the arrow handlers and dragging all end in SetOffset, either directly or through
 * TopTabAnimationController ticks. SetOffset scrolls the ScrollViewer and re-evaluates which
 * arrows are enabled. The lockL and lockR flags mirror the disabled arrow state and gate the arrow
 * mouse handlers.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Alririo.CareCenter.ACCUtilities;
using LogDebug;
using System.Windows.Threading;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for TabTopButtonBar.xaml
    /// </summary>
    public partial class TabTopButtonBar : UserControl
    {
        /// <summary>
        /// Indexed by tab key, with slot 0 unused; for each tab it holds the scroll offset SetTab
        /// animates to when that tab lies past the right edge of the viewport.
        /// </summary>
        private int[] _pageOffsetTable;
        /// <summary>
        /// Right X edge of each tab within the full strip, indexed from 1; slot 0 stays 0.
        /// </summary>
        private int[] _btnRightXTable;
        /// <summary>
        /// Left X edge of each tab within the full strip, so each left edge equals the previous
        /// tab's right edge.
        /// </summary>
        private int[] _btnLeftXTable;

        /// <summary>
        /// Current horizontal scroll offset; SetOffset keeps _locationR equal to this plus
        /// _tabBarDefaultWidth, hence the initial 496.
        /// </summary>
        private int _locationL;
        private int _locationR = 496;
        /// <summary>
        /// Next key for AddTab and DynamicAddTab; every loop over the map runs from 1 to Count, so
        /// the loops depend on keys being contiguous from 1.
        /// </summary>
        private int _index = 1;
        /// <summary>
        /// Key of the selected tab; SetTab resets this tab to Normal before selecting the new one,
        /// so the key must exist in the map.
        /// </summary>
        public int _currentSelectIndex = 1;

        /// <summary>
        /// Sum of all tab widths; while it is below the viewport width, SetOffset ignores scroll
        /// requests.
        /// </summary>
        private int _tabBarTotalWidth;
        private int _tabBarDefaultWidth;
        private Point _mousePosition;
        /// <summary>
        /// X position inside tabBar where the left button went down; drag offsets are measured from
        /// it.
        /// </summary>
        private int _mouseLeftBtnX;
        /// <summary>
        /// True except between a left press on tabBar and its release or the mouse leaving, so
        /// MouseMove drags only in that window.
        /// </summary>
        private bool _mouseSlideLock = true;
        private TopTabAnimationController _animationController;
        private Dictionary<int, TabTopButton> _topButtonMap;
        /// <summary>
        /// Set while the matching arrow shows its disabled image; the arrow mouse handlers then
        /// return early.
        /// </summary>
        private bool lockL;
        private bool lockR;
        /// <summary>
        /// Visual state of an arrow image; each value maps to one BtnStyleResource image, and
        /// Disable also sets the matching lock flag.
        /// </summary>
        private enum ButtomSelectionMode
        {
            Normal = 0,
            Hover, Press, Disable
        }

        public TabTopButtonBar()
        {
            InitializeComponent();
            if (_topButtonMap == null)
            {
                _topButtonMap = new Dictionary<int, TabTopButton>();
            }

            // One-pixel steps at a 5000-tick interval; this single controller serves SetTab and
            // both arrows, and it ignores new starts while one is running.
            _animationController = new TopTabAnimationController(1, 5000);
            

            // In Arabic environments the arrow images are mirrored.
            if (CheckEnvironment.Instance.IsArbic())
            {
                imgArrowR.FlowDirection = FlowDirection.RightToLeft;
                imgArrowL.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        public void AddTab(TabTopButton button)
        {
            // Keys are assigned in call order from 1, and InitBarUI places tabs in key order.
            _topButtonMap.Add(_index, button);
            _index++;
        }

        /// <summary>
        /// Unlike AddTab, this hooks the button's recalculation event, so the offset tables are
        /// rebuilt whenever that button raises it.
        /// </summary>
        public void DynamicAddTab(TabTopButton button)
        {
            _topButtonMap.Add(_index, button);
            _index++;
            button._reCalculateEvent += new TabTopButton.dynamicAddBtn(ColculateEveryTabOffset);
        }

        /// <summary>
        /// Both selectIndex and _currentSelectIndex must be keys in the map, or the dictionary
        /// indexer throws. Scrolling happens only once the tables exist, that is, after the panel's
        /// Loaded handler has run.
        /// </summary>
        public void SetTab(int selectIndex)
        {
            _topButtonMap[_currentSelectIndex].SetSelect(selectMode.Normal);

            _topButtonMap[selectIndex].SetSelect(selectMode.Select);

            if (_pageOffsetTable != null)
            {
                var offset = _pageOffsetTable[selectIndex];

                //向右滑动
                if (_locationL > _btnLeftXTable[selectIndex])
                {
                    // The tab's left edge is hidden left of the viewport, so the strip animates to
                    // 15 pixels before the previous tab's right edge, which equals this tab's left
                    // edge.
                    _animationController.AnimationStart(_locationL, _btnRightXTable[selectIndex - 1] - 15, SetOffset);
                }
                //向左滑动
                if (_locationR < _btnRightXTable[selectIndex])
                {
                    // The tab's right edge is past the viewport, so the strip animates to its
                    // precomputed page offset. For example, with six 120-pixel tabs and a 496
                    // viewport, selecting tab 5 (right edge 600) targets 224.
                    _animationController.AnimationStart(_locationL, _pageOffsetTable[selectIndex], SetOffset);
                }
            }
            _currentSelectIndex = selectIndex;
        }

        /// <summary>
        /// Rebuilds the visual strip. Each button is first removed from its old wrapper grid,
        /// because a WPF element can have only one parent. It is then wrapped in a new
        /// 44-pixel-high grid, in key order.
        /// </summary>
        public void InitBarUI()
        {
            //清空原来的
            foreach (var button in tabBar.Children)
            {
                if (button != null)
                {
                    ((Grid)button).Children.Clear();
                }
            }
            tabBar.Children.Clear();
            //添加界面元素
            for (int i = 1; i <= _topButtonMap.Count; i++)
            {
                Grid grid = new Grid();
                grid.Height = 44;
                grid.MinWidth = 100;
                grid.Margin = new Thickness(0, 0, 0, 0);
                grid.Children.Add(_topButtonMap[i]);
                tabBar.Children.Add(grid);
            }
        }

        /// <summary>
        /// The right arrow is enabled while the viewport's right edge falls short of the total
        /// width, and the left arrow while the offset is above 0. Example: offset 224, viewport 496
        /// and total 720 give a right edge of 720, so only the left arrow is enabled.
        /// </summary>
        private void ColculateAndDetectShowArrows()
        {
            if (_locationR < _tabBarTotalWidth)
            {
                setRightArrowStatus(ButtomSelectionMode.Normal);
            }
            else
            {
                setRightArrowStatus(ButtomSelectionMode.Disable);
            }

            if (_locationL > 0)
            {
                setLeftArrowStatus(ButtomSelectionMode.Normal);
            }
            else
            {
                setLeftArrowStatus(ButtomSelectionMode.Disable);
            }
        }

        /// <summary>
        /// Single sink for every scroll change, from animation ticks and drags. It does nothing
        /// when all tabs fit, and it does not clamp the offset, so callers choose the range.
        /// </summary>
        private void SetOffset(int offset)
        {
            if (_tabBarTotalWidth < _tabBarDefaultWidth)
            {
                return;
            }

            _locationL = offset;
            _locationR = _locationL + _tabBarDefaultWidth;


            tabBarScroll.ScrollToHorizontalOffset(_locationL);
            ColculateAndDetectShowArrows();
        }

        /// <summary>
        /// Locks every registered button in key order.
        /// </summary>
        internal void lockTabs(int focusindex)
        {
            for (int i = 1; i <= _topButtonMap.Count; i++)
            {
                _topButtonMap[i].SetLock();
            }
        }

        internal void unLockTabs()
        {
            for (int i = 1; i <= _topButtonMap.Count; i++)
            {
                _topButtonMap[i].SetUnLock();
            }
        }

        /// <summary>
        /// Releases each button in key order, then empties the map.
        /// </summary>
        internal void Release()
        {
            for (int i = 1; i <= _topButtonMap.Count; i++)
            {
                _topButtonMap[i].Release();
            }
            _topButtonMap.Clear();
        }

        /// <summary>
        /// lockR is true only for Disable, so hover and press images cannot appear again until
        /// ColculateAndDetectShowArrows re-enables the arrow.
        /// </summary>
        private void setRightArrowStatus(ButtomSelectionMode mode)
        {
            if (mode == ButtomSelectionMode.Disable)
            {
                lockR = true;
            }
            else
            {
                lockR = false;
            }
            switch (mode)
            {
                case ButtomSelectionMode.Disable:
                    imgArrowR.Source = BtnStyleResource.Instance.arrowR_d;
                    break;
                case ButtomSelectionMode.Hover:
                    imgArrowR.Source = BtnStyleResource.Instance.arrowR_m;
                    break;
                case ButtomSelectionMode.Normal:
                    imgArrowR.Source = BtnStyleResource.Instance.arrowR_n;
                    break;
                case ButtomSelectionMode.Press:
                    imgArrowR.Source = BtnStyleResource.Instance.arrowR_p;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Mirror of setRightArrowStatus for the left arrow and lockL.
        /// </summary>
        private void setLeftArrowStatus(ButtomSelectionMode mode)
        {
            if (mode == ButtomSelectionMode.Disable)
            {
                lockL = true;
            }
            else
            {
                lockL = false;
            }
            switch (mode)
            {
                case ButtomSelectionMode.Disable:
                    imgArrowL.Source = BtnStyleResource.Instance.arrowL_d;
                    break;
                case ButtomSelectionMode.Hover:
                    imgArrowL.Source = BtnStyleResource.Instance.arrowL_m;
                    break;
                case ButtomSelectionMode.Normal:
                    imgArrowL.Source = BtnStyleResource.Instance.arrowL_n;
                    break;
                case ButtomSelectionMode.Press:
                    imgArrowL.Source = BtnStyleResource.Instance.arrowL_p;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The animation is stopped before the lock check, so releasing the button always ends a
        /// press-driven scroll, even if the arrow became disabled meanwhile.
        /// </summary>
        private void arrowL_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _animationController.AnimationStop();
            if (lockL)
            {
                return;
            }
            setLeftArrowStatus(ButtomSelectionMode.Hover);
        }

        /// <summary>
        /// Holding the left arrow scrolls one step per tick toward offset 0. Release or leaving the
        /// arrow stops it, and reaching 0 disables the arrow through SetOffset.
        /// </summary>
        private void arrowL_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (lockL)
            {
                return;
            }
            setLeftArrowStatus(ButtomSelectionMode.Press);
            _animationController.AnimationStart(_locationL, 0, SetOffset);
        }

        private void arrowL_MouseEnter(object sender, MouseEventArgs e)
        {
            if (lockL)
            {
                return;
            }
            setLeftArrowStatus(ButtomSelectionMode.Hover);
        }

        /// <summary>
        /// Leaving cancels a press scroll only while the arrow is enabled, because a disabled arrow
        /// returns before the stop call.
        /// </summary>
        private void arrowL_MouseLeave(object sender, MouseEventArgs e)
        {
            if (lockL)
            {
                return;
            }
            setLeftArrowStatus(ButtomSelectionMode.Normal);

            _animationController.AnimationStop();
        }

        /// <summary>
        /// Same order as the left arrow: stop first, then restore the hover image only if the arrow
        /// is enabled.
        /// </summary>
        private void arrowR_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _animationController.AnimationStop();
            if (lockR)
            {
                return;
            }
            setRightArrowStatus(ButtomSelectionMode.Hover);
        }

        private void arrowR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (lockR)
            {
                return;
            }

            setRightArrowStatus(ButtomSelectionMode.Press);
            // Target is the largest offset that still fills the viewport, and the arrow disables
            // once the right edge reaches the total width.
            _animationController.AnimationStart(_locationL, _tabBarTotalWidth - _tabBarDefaultWidth, SetOffset);
        }

        private void arrowR_MouseEnter(object sender, MouseEventArgs e)
        {
            if (lockR)
            {
                return;
            }
            setRightArrowStatus(ButtomSelectionMode.Hover);
        }

        private void arrowR_MouseLeave(object sender, MouseEventArgs e)
        {
            if (lockR)
            {
                return;
            }
            setRightArrowStatus(ButtomSelectionMode.Normal);

            _animationController.AnimationStop();
        }

        /// <summary>
        /// Fixes the viewport width at 496 and builds the offset tables once the panel is loaded.
        /// Until then, SetTab skips scrolling because the tables are null.
        /// </summary>
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            _tabBarDefaultWidth = 496;

            ColculateEveryTabOffset();
        }

        /// <summary>
        /// Walks the tabs in key order, recording each tab's left and right edge. As a first pass
        /// it also records the offset that brings that tab's right edge to the viewport's right
        /// edge, or 0 if the tab already fits. Calling it again replaces all three tables and the
        /// total.
        /// </summary>
        public void ColculateEveryTabOffset()
        {
            _pageOffsetTable = new int[_topButtonMap.Count + 1];
            _btnRightXTable = new int[_topButtonMap.Count + 1];
            _btnLeftXTable = new int[_topButtonMap.Count + 1];
            _tabBarTotalWidth = 0;

            //构造向右滑动时候应该到达的偏移量
            for (int i = 1; i <= _topButtonMap.Count; i++)
            {
                _btnLeftXTable[i] = _tabBarTotalWidth;
                _tabBarTotalWidth += _topButtonMap[i]._width;
                _btnRightXTable[i] = _tabBarTotalWidth;
                if (_tabBarTotalWidth <= _tabBarDefaultWidth)
                {
                    _pageOffsetTable[i] = 0;
                }
                else
                {
                    _pageOffsetTable[i] = (_tabBarTotalWidth - _tabBarDefaultWidth);
                }
            }

            // Arrows are refreshed before the early return, so they reflect the new total even
            // when all tabs fit.
            ColculateAndDetectShowArrows();

            if (_tabBarTotalWidth <= _tabBarDefaultWidth)
            {
                return;
            }

            // Second pass, from the last tab backwards: while the tabs from i to the end fit in
            // the viewport together, tab i takes the next tab's offset, so the final page scrolls
            // fully. With six 120-pixel tabs the first pass gives 0,0,0,0,104,224. Tabs 5, 4 and 3
            // then take 224 (sums 240, 360, 480), and tab 2 stops the loop at 600, giving
            // 0,0,224,224,224,224.
            var tagwidth = _topButtonMap[_topButtonMap.Count]._width;
            for (int i = _topButtonMap.Count - 1; i > 0; i--)
            {
                tagwidth += _topButtonMap[i]._width;
                if (tagwidth >= _tabBarDefaultWidth)
                {
                    break;
                }
                _pageOffsetTable[i] = _pageOffsetTable[i + 1];
            }
        }

        /// <summary>
        /// Drag-to-scroll: moving the mouse left raises the offset by the same number of pixels.
        /// Example: offset 100, pressed at X 300 and now at 280 gives 120. Results outside 0 to the
        /// total width are dropped.
        /// </summary>
        private void tabBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseSlideLock)
            {
                return;
            }
            _mousePosition = Mouse.GetPosition(tabBar);
            var i = (int)_mousePosition.X;
            if (i == _mouseLeftBtnX)
            {
                return;
            }

            var result = (_locationL + _mouseLeftBtnX - i);
            if (result <= _tabBarTotalWidth && result >= 0)
            {
                SetOffset(result);
            }
        }

        private void tabBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _mouseSlideLock = true;
        }

        /// <summary>
        /// Starts a drag and records its anchor X.
        /// </summary>
        private void tabBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseSlideLock = false;
            _mouseLeftBtnX = (int)Mouse.GetPosition(tabBar).X;
        }

        /// <summary>
        /// Leaving the strip ends the drag, so a release outside the strip cannot leave dragging
        /// switched on.
        /// </summary>
        private void tabBar_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouseSlideLock = true;
        }
    }
}
