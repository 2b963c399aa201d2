/*
 * Wraps a pageable view supplied through IPagination with a strip of numbered page links. The
 * constructor hosts the view's element, caches its item count and page size, and shows page 1.
 * Refresh re-reads the item count, rebuilds the links and returns to page 1. Clicking a link
 * highlights it in green, sets the previous link back to black and asks the view for that page.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Implemented by the hosted view: GetPage returns the element to show, ChangePage receives a
    /// 1-based page number, and the base count acts as the page size.
    /// </summary>
    public interface IPagination
    {
        void ChangePage(int pageIndex);
        object GetPage();
        int GetNumberOfItems();
        int GetBaseNumberOfItems();
    }

    /// <summary>
    /// UserControl_Pagination.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl_Pagination : UserControl
    {
        /// <summary>
        /// Total items and items per page; Refresh re-reads only the total.
        /// </summary>
        int _numberOfItems;
        int _numberOfBaseItems;

        IPagination _page;

        /// <summary>
        /// Currently highlighted link, set back to black when another link is clicked.
        /// </summary>
        private TextBlock _preTextBlock;
        public UserControl_Pagination(IPagination page)
        {
            InitializeComponent();
            _page = page;
            // GetPage must return a UIElement, or the cast throws. The link strip is built by
            // Refresh, not here.
            gdPage.Children.Add((UIElement)_page.GetPage());

            _numberOfItems = _page.GetNumberOfItems();
            _numberOfBaseItems = _page.GetBaseNumberOfItems();
            _page.ChangePage(1);
        }

        /// <summary>
        /// Builds one link per page using ceiling division: 25 items at 10 per page gives 25/10 =
        /// 2, plus 1 for the remainder, so 3 links. When the items fit on one page, the strip is
        /// hidden. Assumes a positive page size.
        /// </summary>
        void InitialIndex()
        {
            spIndex.Children.Clear();
            if (_numberOfItems > _numberOfBaseItems)
            {
                int indexNumber = _numberOfItems / _numberOfBaseItems;
                if (_numberOfItems % _numberOfBaseItems != 0)
                {
                    indexNumber++;
                }
                for (int i = 0; i < indexNumber; ++i)
                {
                    TextBlock tb = new TextBlock();
                    tb.Text = (i + 1).ToString();
                    // Tag carries the 1-based page number that the click handler passes to
                    // ChangePage.
                    tb.Tag = i + 1;
                    tb.MouseLeftButtonUp += TB_MouseLeftButtonUp;
                    tb.Margin = new Thickness(10, 0, 0, 0);
                    spIndex.Children.Add(tb);
                    // Page 1 starts highlighted, matching the ChangePage(1) call in the
                    // constructor and in Refresh.
                    if (i == 0)
                    {
                        var brushConverter = new System.Windows.Media.BrushConverter();
                        tb.Foreground = (Brush)brushConverter.ConvertFromString("#22BA16");
                        _preTextBlock = tb;
                    }
                }
                gdIndex.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                gdIndex.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void TB_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only TextBlock senders are handled, and the handler is attached only to the links
            // built in InitialIndex.
            TextBlock tb = sender as TextBlock;
            if (tb != null)
            {
                var brushConverter = new System.Windows.Media.BrushConverter();
                if (_preTextBlock != null)
                {
                    _preTextBlock.Foreground = (Brush)brushConverter.ConvertFromString("#000000");
                }
                tb.Foreground = (Brush)brushConverter.ConvertFromString("#22BA16");
                _preTextBlock = tb;
                int pageIndex = (int)tb.Tag;

                _page.ChangePage(pageIndex);
            }
        }

        /// <summary>
        /// Call after the view's item count changes; the page size stays as it was at construction.
        /// </summary>
        public void Refresh()
        {
            _numberOfItems = _page.GetNumberOfItems();
            InitialIndex();
            _page.ChangePage(1);
        }

    }
}
