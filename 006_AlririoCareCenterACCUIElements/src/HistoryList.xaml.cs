/*
 * Shows the notification history as a single shared panel, filled from an XML file under
 * ProgramData and rebuilt whenever a watched notification registry key changes. load_HistoryXml
 * reads every History entry, wraps it in a HistoryListObj tagged with its 1-based file position
 * and stacks the rows in reverse file order. Removals send a command over the ACC pipe and then
 * update the panel themselves, without rereading the file. load_HistoryXml must run once with a
 * click handler before registry refreshes are useful, because Refresh_Click reuses the handler
 * stored by that first call.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using Alririo.CareCenter.ACCUtilities;
using ACCPipes;
using RegistryUtils;
using System.Runtime.CompilerServices;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for HistoryList.xaml
    /// </summary>
    public partial class HistoryList : UserControl
    {
        /// <summary>
        /// Image folder name: any DPI above 144 collapses to "192", and anything else is used as
        /// its own number, so 120 gives "120" and 240 gives "192".
        /// </summary>
        private static string DPI = ((int)PelroRix.CommLib.UIDPI() > 144) ? "192" : PelroRix.CommLib.UIDPI().ToString();

        private static HistoryList _instance = null;
        /// <summary>
        /// The constructor is private, so this lazily created instance is the only HistoryList; it
        /// is built on first access.
        /// </summary>
        public static HistoryList Inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HistoryList();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Remains null if the constructor's registry setup threw, which is why Release checks it.
        /// </summary>
        RegistryMonitor RM = null;
        #region MUI
        /// <summary>
        /// Each label is replaced only when the application resource exists as a string; otherwise
        /// the XAML default text is kept.
        /// </summary>
        private void MUISetting()
        {
            string Notification = System.Windows.Application.Current.Resources["Notification"] as string;
            if (Notification != null) labelNotification.Text = Notification;

            string Clear = System.Windows.Application.Current.Resources["t_Clear"] as string;
            if (Clear != null) this.btnClearAll.Content = Clear;

            string NonNotif = System.Windows.Application.Current.Resources["MUI_No_Notification"] as string;
            if (NonNotif != null) this.nonNotify.Content = NonNotif;
        }
        #endregion

        /// <summary>
        /// Passed through to every HistoryListObj row so that a click reports the row's plugin
        /// name.
        /// </summary>
        public delegate void btnClickHandler(string PluginName);
        String fileName = @"C:\ProgramData\Alririo\CareCenter\Notification\notif_history.xml";
        /// <summary>
        /// Directory created before the history file is first written.
        /// </summary>
        String fileDictory = @"C:\ProgramData\Alririo\CareCenter\Notification\";
        HistoryList()
        {
            InitializeComponent();

            MUISetting();

            // A Consumer model takes its background from the ACC image folder and any other model
            // from QuateLin, both under the DPI folder chosen above.
            if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
            {
                bgImg.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + DPI + "/bg_notification.png", UriKind.Relative));
            }
            else
            {
                bgImg.Source = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + DPI + "/bg_notification.png", UriKind.Relative));
            }
            try
            {
                // Any failure while opening the key or starting the monitor is logged, and the
                // panel then works without automatic refresh.
                RegistryKey path = Registry.CurrentUser.OpenSubKey("Software\\OEM\\CareCenter\\Notification");
                RM = new RegistryMonitor(path);
                RM.RegChanged += Refresh_Click;
                RM.Start();
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[NotifyHistory] HistoryList() " + ex.Message);
            }

            // Only the background image is mirrored for Arabic; the list layout is left unchanged.
            if (CheckEnvironment.Instance.IsArbic())
            {
                bgImg.FlowDirection = FlowDirection.RightToLeft;
            }
        }

        /// <summary>
        /// Stops registry watching; call it when the panel is no longer needed so change events
        /// stop triggering reloads.
        /// </summary>
        public void Release()
        {
            if (RM != null) RM.Stop();
        }

        btnClickHandler _btnClick = null;

        /// <summary>
        /// The work is queued on the control's dispatcher, so the rows are built on the UI thread
        /// whatever thread calls this; the method returns before the list is rebuilt.
        /// </summary>
        public void load_HistoryXml(btnClickHandler btnClick)
        {
            base.Dispatcher.BeginInvoke(new Action(() =>
            {
                XmlDocument _doc = new XmlDocument();
                XmlNode node = this.getNode_readonly(ref _doc);
                XmlNodeList xnl = node.ChildNodes;

                // Kept so later registry-triggered refreshes can rebuild rows with the same
                // handler.
                _btnClick = btnClick;
                History_list.Children.Clear();
                // Tags follow file order starting at 1, and Remove_Notify(tagNo) sends the same
                // number over the pipe to identify the entry.
                int i = 1; // count for tag
                LogDebug.Log.i("[Notification] load_HistoryXml xnl.Count=" + xnl.Count);
                foreach (XmlNode nd in xnl)
                {
                    XmlElement xel = (XmlElement)nd;

                    string icon;
                    // A missing attribute comes back as an empty string, so the row gets "None" as
                    // its icon.
                    if (xel.GetAttribute("Icon") == "" || xel.GetAttribute("Icon") == null)
                    {
                        icon = "None";
                    }
                    else
                    {
                        icon = xel.GetAttribute("Icon");
                    }

                    // Hardwarechange entries carry an additional HardwareDescription attribute
                    // that the other plugins' rows do not get.
                    if (xel.GetAttribute("Plugin") == "Hardwarechange")
                    {
                        HistoryListObj _obj = new HistoryListObj(xel.GetAttribute("Title"), xel.GetAttribute("Description"), xel.GetAttribute("Time"), xel.GetAttribute("Plugin"), icon, xel.GetAttribute("CanClick"), _btnClick, xel.GetAttribute("HardwareDescription"));
                        _obj.Tag = i;
                        // Inserting at index 0 reverses the order: file entries tagged 1, 2, 3
                        // appear top to bottom as 3, 2, 1.
                        History_list.Children.Insert(0, _obj);
                    }
                    else
                    {
                        HistoryListObj _obj = new HistoryListObj(xel.GetAttribute("Title"), xel.GetAttribute("Description"), xel.GetAttribute("Time"), xel.GetAttribute("Plugin"), icon, xel.GetAttribute("CanClick"), _btnClick);
                        _obj.Tag = i;
                        History_list.Children.Insert(0, _obj);
                    }
                    i++;
                }
                // if list is empty then show "No Notifications"
                if (i == 1)
                {
                    // i is still 1 only when the History node had no children.
                    nonNotify.Visibility = Visibility.Visible;
                    History_scroll.Visibility = Visibility.Collapsed;
                }
                else
                {
                    nonNotify.Visibility = Visibility.Collapsed;
                    History_scroll.Visibility = Visibility.Visible;
                }
            }));
        }

        /// <summary>
        /// Registry change handler; an exception thrown while queuing the reload is logged rather
        /// than propagated.
        /// </summary>
        private void Refresh_Click(Object sender, EventArgs e)
        {
            try
            {
                load_HistoryXml(_btnClick);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[NotifyHistory] Refresh_Click() " + ex.Message);
            }
        }

        /// <summary>
        /// Clears the whole history, then reports the clear-all action to analytics.
        /// </summary>
        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            Remove_Notify();
            GA_Notify.Inst.ga_name.SendData(GADefine.ActionName.NOTIFICATION, GADefine.ActionValue.NOTIFICATIONCLEARALL, null);

        }
        /// <summary>
        /// Asks the pipe server to delete the entry with this tag (sent as a string argument), then
        /// drops the matching row locally; the remaining rows keep their original tags.
        /// </summary>
        public void Remove_Notify(int tagNo)
        {
            TransferData td = new TransferData();
            td.Command = Commands.RemoveNotifyByTagNo;
            PipeClient client = new PipeClient();
            List<object> list = new List<object>();
            list.Add(tagNo.ToString());
            td.argList = list;
            client.SendMsg(ACCPipes.PipeDef._ACCPipeName, td, 10000);

            try
            {
                int i = 1; // count for tag
                // Every child is cast to HistoryListObj, so the panel is expected to hold only
                // those rows.
                foreach (HistoryListObj _obj in History_list.Children)
                {
                    if ((int)_obj.Tag == tagNo)
                    {
                        History_list.Children.Remove(_obj);
                        // Leaving right after Remove stops the enumeration from continuing over a
                        // collection that was changed during the loop.
                        break;
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[NotifyHistory] Remove_Notify(tagNo) " + ex.Message);
            }
        }

        /// <summary>
        /// Sends RemoveNotifyAll, then empties the panel and shows the "no notifications" message
        /// directly instead of reloading the file.
        /// </summary>
        public void Remove_Notify()
        {
            TransferData td = new TransferData();
            td.Command = Commands.RemoveNotifyAll;
            ACCPipes.PipeClient client = new ACCPipes.PipeClient();
            client.SendMsg(ACCPipes.PipeDef._ACCPipeName, td, 10000);

            try
            {
                History_list.Children.Clear();

                nonNotify.Visibility = Visibility.Visible;
                History_scroll.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[NotifyHistory] Remove_Notify() " + ex.Message);
            }
        }

        /// <summary>
        /// If the file is missing it first writes an empty Notification/History skeleton. On any
        /// load error it builds that skeleton in _doc and saves it over fileName.
        /// </summary>
        private XmlNode getNode(ref XmlDocument _doc)
        {
            try
            {
                LogDebug.Log.i("[NotifyHistory][getNode] fileName :" + fileName);
                if (!File.Exists(fileName))
                {
                    System.IO.Directory.CreateDirectory(fileDictory);
                    XmlElement root = _doc.CreateElement("Notification");
                    _doc.AppendChild(root);

                    // for history
                    XmlElement History = _doc.CreateElement("History");
                    root.AppendChild(History);

                    _doc.Save(fileName);
                }

                _doc.Load(fileName);
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[NotifyHistory] getNode()" + ex.Message);
                XmlElement root = _doc.CreateElement("Notification");
                _doc.AppendChild(root);

                // for history
                XmlElement History = _doc.CreateElement("History");
                root.AppendChild(History);

                _doc.Save(fileName);
            }

            // XPath to the History element whose children are the individual notifications.
            return _doc.SelectSingleNode("/Notification/History");
        }
        /// <summary>
        /// Same as getNode, but loads through a read-only stream that is closed before returning.
        /// The failure path writes the empty skeleton to disk only when no file exists.
        /// </summary>
        private XmlNode getNode_readonly(ref XmlDocument _doc)
        {
            try
            {
                LogDebug.Log.i("[NotifyHistory][getNode_readonly] fileName :" + fileName);
                if (!File.Exists(fileName))
                {
                    System.IO.Directory.CreateDirectory(fileDictory);
                    XmlElement root = _doc.CreateElement("Notification");
                    _doc.AppendChild(root);

                    // for history
                    XmlElement History = _doc.CreateElement("History");
                    root.AppendChild(History);

                    _doc.Save(fileName);
                }

                // The read stream is disposed by the using block before the method returns.
                using (Stream s = File.OpenRead(fileName))
                {
                    LogDebug.Log.i("readonly-notif_history.xml");
                    // Clearing the resolver stops Load from fetching external resources such as
                    // DTDs referenced by the file.
                    _doc.XmlResolver = null;
                    _doc.Load(s);
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[NotifyHistory] getNode()" + ex.Message);
                XmlElement root = _doc.CreateElement("Notification");
                _doc.AppendChild(root);

                // for history
                XmlElement History = _doc.CreateElement("History");
                root.AppendChild(History);

                if (!File.Exists(fileName))
                {
                    _doc.Save(fileName);
                }
            }

            return _doc.SelectSingleNode("/Notification/History");
        }

        /// <summary>
        /// The panel is already visible when its close button is clicked, so Show's toggle
        /// collapses it.
        /// </summary>
        void btn_CloseSetting_Click(object sender, RoutedEventArgs e)
        {
            Show();
        }

        /// <summary>
        /// Acts as a toggle. An analytics view event is sent only when the panel goes from hidden
        /// to visible.
        /// </summary>
        public void Show()
        {
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }

            this.Visibility = Visibility.Visible;

            // send GA: LOI
            GA_Notify.Inst.ga_name.SendData(GADefine.ActionName.NOTIFICATION, GADefine.ActionValue.NOTIFICATION_VIEWHISTORY, null);
        }

        public void Hide()
        {
            this.Visibility = Visibility.Collapsed;
        }

        public Visibility GetCurrentDisplayStatus()
        {
            return this.Visibility;
        }
    }
}
