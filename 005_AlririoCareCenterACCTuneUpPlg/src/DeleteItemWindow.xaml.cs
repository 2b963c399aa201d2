/*
 * Shows a confirmation window for deleting one file, with its name, type description, size text
 * and short date. Yes or No raises m_DeleteItemEvent with the choice, the stored path and the byte
 * size, then closes the window. ShowWindow disables hit testing on the main window and
 * Window_Closed re-enables it, so the main window stays blocked until this window closes by any
 * means. Closing the window without a button raises no event.
 */
using Alririo.CareCenter.ACCUtilities;
using LogDebug;
using Shell32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public partial class DeleteItemWindow : Window
    {
        #region Events 

        /// <summary>
        /// This is a plain delegate field, so callers assign or combine handlers directly. With no
        /// handler attached, the buttons only close the window.
        /// </summary>
        public DeleteItemEventHandler m_DeleteItemEvent;

        #endregion 

        #region Variables 

        private static string NAME = "[DeleteItemWindow] ";

        private long _longByteSize = new long();
        private string _strFilePath = String.Empty;

        #endregion 

        #region Constructor 

        /// <summary>
        /// Leaves the path empty and the byte size 0. UpdateContent later fills the shown fields
        /// and the path, but never the byte size.
        /// </summary>
        public DeleteItemWindow()
        {
            // Change the flow direction if UI unltra
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            InitializeComponent();
            LoadResource();
        }

        public DeleteItemWindow(string str_FilePath, string name, string extension, string size, DateTime date, long long_ByteSize)
        {
            // Change the flow direction if UI unltra
            if (CultureInfo.CurrentUICulture.Parent.Name.ToLower().Equals("ar", StringComparison.CurrentCultureIgnoreCase))
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

            InitializeComponent();
            LoadResource();
            // The byte size is set only by this constructor and is sent unchanged with both Yes
            // and No.
            _longByteSize = long_ByteSize;
            UpdateContent(str_FilePath, name, extension, size, date);
        }

        #endregion 

        #region Public Methods and Event 

        /// <summary>
        /// Picks the style dictionary by model type and DPI. For example, DPI 120 loads
        /// AlririoStyle_120.xaml. If that fails to load, the 96 DPI file is used. Any merged
        /// dictionaries are replaced.
        /// </summary>
        private void LoadResource()
        {
            String strAppDir = String.Empty;
            int iDPI = 96;
            ResourceDictionary rd = new ResourceDictionary();

            iDPI = CheckEnvironment.Instance.DPI;                    // Change the icon resource by DPI 
            string str_Brand = CheckEnvironment.Instance.Brand.Replace(" ", String.Empty);
            if (CheckEnvironment.Instance.CheckModelType() == Plugin.ACCPlugin.ModelType.Commercial)
            {
                // Load the resource by DPI 
                try
                {
                    rd.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + @";component/Resource/Style/CareCenter/AlririoStyle_" + iDPI + ".xaml");
                    // The light-gray border is applied only for the commercial model and only when
                    // the DPI-specific dictionary loads, because it follows that assignment inside
                    // the try.
                    _boder.Background = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                }
                catch (Exception)
                {
                    rd.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + @";component/Resource/Style/CareCenter/AlririoStyle_96.xaml");
                }
            }
            else
            {
                // Load the resource by DPI 
                try
                {
                    rd.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + @";component/Resource/Style/QuateLin/AlririoStyle_" + iDPI + ".xaml");
                }
                catch (Exception)
                {
                    rd.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + @";component/Resource/Style/QuateLin/AlririoStyle_96.xaml");
                }
            }

            // Clear the originary resource
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }
            // Merge the resource
            if (rd != null)
            {
                this.Resources.MergedDictionaries.Add(rd);
            }
        }

        /// <summary>
        /// An empty type description falls back to the extension without its leading dot, so .log
        /// becomes log. The path is stored last, so an exception in an earlier step is logged and
        /// the previous path stays in place.
        /// </summary>
        public void UpdateContent(string str_FilePath, string name, string extension, string size, DateTime date)
        {
            try
            {
                tb_NameContent.Text = name;

                string strDescription = TuneupUtility.Instance.GetFileTypeDescription(extension);
                if (strDescription == String.Empty)
                {
                    strDescription = extension.TrimStart('.');
                }
                tb_TypeContent.Text = strDescription;
                tb_SizeContent.Text = size;
                tb_DateContent.Text = date.ToShortDateString();
                _strFilePath = str_FilePath;
            }
            catch (Exception ex)
            {
                Log.w(NAME + "[Show] Can't show the selected file info.", ex);
            }
       }

        private void btn_Yes_Click(object sender, RoutedEventArgs e)
        {
            if (m_DeleteItemEvent != null)
            {
                m_DeleteItemEvent(this, new DeleteItemEventArgs(true, _strFilePath, _longByteSize));
            }
            Close();
        }

        private void btn_NO_Click(object sender, RoutedEventArgs e)
        {
            if (m_DeleteItemEvent != null)
            {
                m_DeleteItemEvent(this, new DeleteItemEventArgs(false, _strFilePath, _longByteSize));
            }
            Close();
        }

        /// <summary>
        /// Call this instead of Show so the main window is blocked while the dialog is open;
        /// Window_Closed undoes the block.
        /// </summary>
        public void ShowWindow()
        {
            Application.Current.MainWindow.IsHitTestVisible = false;
            this.Show();
        }

        #endregion 

        private void Window_Closed(object sender, EventArgs e)
        {
            Application.Current.MainWindow.IsHitTestVisible = true;
        }
    }
}
