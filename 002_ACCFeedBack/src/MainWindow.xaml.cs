/*
 * Lets the user attach pictures to the feedback. A picked file is opened in a PreviewWindow, and
 * its path is added to PictureList only when that window's result equals CheckPicture.OK. A file
 * the preview cannot open is logged and reported with a localized popup instead.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace ACCFeedBack
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Previews the chosen picture; only OK keeps it in the list.
        /// </summary>
        private void AttachBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
            // ShowDialog returns a nullable bool, so both cancel (false) and null end here with
            // nothing added.
            if (dlg.ShowDialog(this) != true)
                return;

            PreviewWindow preview;
            try
            {
                preview = new PreviewWindow(dlg.FileName);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("PreviewWindow", ex);
                new PopupWindow(this.TryFindResource("MUI_PictureError") as string).ShowDialog();
                return;
            }
            // The preview is modal, so result is read only after the user has closed it.
            preview.ShowDialog();
            if (preview.result == (int)CheckPicture.OK)
                PictureList.Items.Add(dlg.FileName);
        }

        private void PolicyBtn_Click(object sender, RoutedEventArgs e)
        {
            new PolicyWindow(this.TryFindResource("MUI_PolicyText") as string).ShowDialog();
        }
    }
}
