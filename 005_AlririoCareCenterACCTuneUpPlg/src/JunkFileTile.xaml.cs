/*
 * A tile control shows the scanned junk-file size and a busy indicator, styled by a brand- and
 * DPI-specific resource dictionary loaded in the constructor. Both update methods marshal their
 * work onto the control's dispatcher, so scanning code on any thread can call them, and each call
 * blocks until the UI thread has applied the change. Errors in either update are logged and are
 * not passed back to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>
    /// JunkFileTile.xaml 的互動邏輯
    /// </summary>
    public partial class JunkFileTile : UserControl
    {
        private static string NAME = "[JunkFileTile] ";
        public TuneUpProgressEventHandler m_pTuneUpProgressEvent;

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
            string strModel = string.Empty;
            int iDpi = 96;
            string oem = "Alririo";
            ResourceDictionary reDic = new ResourceDictionary();

            iDpi = CheckEnvironment.Instance.DPI;
            // Spaces are removed from the brand for the file name: a brand of "A B" at 120 DPI
            // looks for ABStyle_120.xaml.
            oem = CheckEnvironment.Instance.Brand.Replace(" ", string.Empty);
            try
            {
                
                reDic.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/" + oem + "Style_" + iDpi.ToString() + ".xaml");
                
            }
            catch (Exception e)
            {
                // The fallback is always the Alririo 96 DPI style, whatever the brand.
                reDic.Source = new Uri(@"pack://application:,,,/" + TuneupUtility.Instance.GetAssemblyName() + ";component/Resource/Style/AlririoStyle_96.xaml");
                LogDebug.Log.e("[LoadResource] Exception when Load Style:" + oem + "Style_" + iDpi + ".xaml", e);
            }

            //Delete all of ResourceDictionary
            if (this.Resources.MergedDictionaries.Count > 0)
            {
                // Clearing first means only the one loaded dictionary stays merged.
                this.Resources.MergedDictionaries.Clear();
            }

                
                //Add ResourceDictionary from file
            if (reDic != null)
            {
                this.Resources.MergedDictionaries.Add(reDic);
            }
        }

        public void UpdateProcessing(bool en_Processing)
        {
            try
            {
                // Invoke runs synchronously on the UI thread, so the caller waits until the
                // visibility has changed.
                this.Dispatcher.Invoke(() =>
                {
                    if (en_Processing)
                    {
                        img_Progressing.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        // Hidden, not Collapsed, keeps the indicator's layout space, so the tile
                        // does not shift when it toggles.
                        img_Progressing.Visibility = System.Windows.Visibility.Hidden;
                    }
                });

            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[UpdateProcessing] Can't update process", e);
            }
        }

        public void UpdateJunkFileSize(SizePresent sizePresent)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // update TextBlock for scan junk file size
                    try
                    {
                        // With Size 12 and Unit "MB" the text is "12 MB"; a non-empty Smaller is
                        // placed in front of that, separated by a space.
                        if (sizePresent.Smaller == string.Empty)
                        {
                            this.tb_JunkFileSize.Text = sizePresent.Size.ToString() + " " + sizePresent.Unit;
                        }
                        else
                        {
                            this.tb_JunkFileSize.Text = sizePresent.Smaller + " " + sizePresent.Size.ToString() + " " + sizePresent.Unit;
                        }
                    }
                    catch (Exception e)
                    {
                        // This catch runs on the UI thread and handles errors while building the
                        // text; the outer catch handles failures of the Invoke call itself.
                        LogDebug.Log.e(NAME + "[UpdateJunkFileSize] can't update junk file size. (Dispatcher)", e);
                    }
                });


            }
            catch (Exception e)
            {
                LogDebug.Log.e(NAME + "[UpdateJunkFileSize] can't update junk file size.", e);
            }
        }
    }
}
