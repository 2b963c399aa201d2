/*
 * Shows junk-file scan state as a progress image, toggled by UpdateProcessing, and a formatted
 * size text, set by UpdateJunkFileSize. Both update methods marshal their work onto the control's
 * UI thread with Dispatcher.Invoke, so they can be called from a worker thread. They log failures
 * instead of throwing. The constructor merges a style dictionary chosen from the brand and DPI,
 * falling back to the 96 DPI default.
 */
using Alririo.CareCenter.ACCUIElements;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// JunkFileTile.xaml 的互動邏輯
    /// </summary>
    public partial class JunkFileTile : UserControl
    {
        public TuneUpProgressEventHandler m_pTuneUpProgressEvent;
        private static string NAME = "[JunkFileTile] ";

        public JunkFileTile()
        {
            InitializeComponent();
            LoadResource();
        }

        public void Release()
        {
        }

        private void LoadResource()
        {
            string theme = "";
            int dpi = 96;
            ResourceDictionary dic = new ResourceDictionary();

            // Both the DPI and the brand name (spaces removed) pick the style file, e.g. brand
            // "Alririo X" at 120 DPI gives AlririoXStyle_120.xaml.
            dpi = CheckEnvironment.Instance.DPI;

            theme = CheckEnvironment.Instance.Brand.Replace(" ", String.Empty);

            //Try load from resources
            try
            {
                dic.Source = new Uri("pack://application:,,,/" +
                    TuneupUtility.Instance.GetAssemblyName() +
                    ";component/Resource/Style/" + theme + "Style_" + dpi.ToString() + ".xaml");
            }
            catch (Exception e)
            {
                // If building the brand style source throws, the default AlririoStyle_96.xaml is
                // used and the name of the file that failed is logged.
                dic.Source = new Uri("pack://application:,,,/" +
                        TuneupUtility.Instance.GetAssemblyName() +
                        ";component/Resource/Style/AlririoStyle_96.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + theme + "Style_" + dpi + ".xaml", e);
            }

            // Replacing any existing merged dictionaries leaves only the chosen style on this
            // control.
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                this.Resources.MergedDictionaries.Clear();
            }

            if (dic != null)
            {
                this.Resources.MergedDictionaries.Add(dic);
            }
        }

        public void UpdateProcessing(bool en_Processing)
        {
            try {
                // Invoke blocks the caller until the UI thread has applied the change, so the
                // image state is current when this returns.
                this.Dispatcher.Invoke(() =>
                {
                    if (en_Processing == true)
                    {
                        img_Progressing.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Hidden rather than Collapsed keeps the image's layout space, so the tile
                        // does not shift when progress stops.
                        img_Progressing.Visibility = Visibility.Hidden;
                    }
                });
            }
            catch(Exception ex)
            {
                LogDebug.Log.e(NAME + "[UpdateProcessing] Can't update process", ex);
            }
        }

        public void UpdateJunkFileSize(SizePresent sizePresent)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // This inner catch logs errors raised while formatting on the UI thread,
                    // tagged as Dispatcher; the outer catch logs failures of the Invoke call
                    // itself.
                    try
                    {
                        // With no Smaller prefix the text is size and unit, e.g. Size 1.5 and Unit
                        // "GB" give "1.5 GB"; otherwise the prefix comes first, followed by a
                        // space.
                        if (sizePresent.Smaller == string.Empty)
                        {
                            tb_JunkFileSize.Text = sizePresent.Size.ToString() + " " + sizePresent.Unit;
                        }
                        else
                        {
                            tb_JunkFileSize.Text = sizePresent.Smaller + " " +  sizePresent.Size.ToString() + " " + sizePresent.Unit;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Log.e(NAME + "[UpdateJunkFileSize] can't update junk file size. (Dispatcher)", ex);
                    }
                });
            }
            catch(Exception ex)
            {
                LogDebug.Log.e(NAME + "[UpdateJunkFileSize] can't update junk file size.", ex);
            }
        }

    }
}
