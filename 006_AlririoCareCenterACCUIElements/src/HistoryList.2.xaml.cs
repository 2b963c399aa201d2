using PelroRix;
using ACCPipes;
using Alririo.CareCenter.ACCUtilities;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Alririo.CareCenter.ACCUIElements
{
  public class HistoryList : UserControl, IComponentConnector
  {
    private static HistoryList _instance = (HistoryList) null;
    private static string DPI = CommLib.UIDPI() > 144 ? "192" : ((object) CommLib.UIDPI()).ToString();
    private RegistryMonitor RM;
    private string fileName = "C:\\ProgramData\\Alririo\\CareCenter\\Notification\\notif_history.xml";
    private string fileDictory = "C:\\ProgramData\\Alririo\\CareCenter\\Notification\\";
    private HistoryList.btnClickHandler _btnClick;
    internal Image bgImg;
    internal TextBlock labelNotification;
    internal Button btnClearAll;
    internal Label nonNotify;
    internal ScrollViewer History_scroll;
    internal StackPanel History_list;
    private bool _contentLoaded;

    public static HistoryList Inst
    {
      get
      {
        if (HistoryList._instance == null)
          HistoryList._instance = new HistoryList();
        return HistoryList._instance;
      }
    }

    private void MUISetting()
    {
      string str = Application.Current.Resources["Notification"] as string;
      if (str != null)
        this.labelNotification.Text = str;
      string header = Application.Current.Resources["t_Clear"] as string;
      if (header != null)
        this.btnClearAll.Content = (object) header;
      string fallbackValue = Application.Current.Resources["MUI_No_Notification"] as string;
      if (fallbackValue != null)
        this.nonNotify.Content = (object) fallbackValue;
    }

    private HistoryList()
    {
      this.InitializeComponent();
      this.MUISetting();
      if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
        this.bgImg.Source = (ImageSource) new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/ACC/Alririo/" + HistoryList.DPI + "/bg_notification.png", UriKind.Relative));
      else
        this.bgImg.Source = (ImageSource) new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/QuateLin/Alririo/" + HistoryList.DPI + "/bg_notification.png", UriKind.Relative));
      try
      {
        RegistryKey pollingKey = Registry.CurrentUser.OpenSubKey("Software\\OEM\\CareCenter\\Notification");
        this.RM = new RegistryMonitor(pollingKey);
        this.RM.RegChanged += new EventHandler(this.Refresh_Click);
        this.RM.Start();
      }
      catch (Exception ex)
      {
        LogDebug.Log.e("[NotifyHistory] HistoryList() " + ex.Message);
      }
      if (!CheckEnvironment.Instance.IsArbic())
        return;
      this.bgImg.FlowDirection = FlowDirection.RightToLeft;
    }

    public void Release()
    {
      if (this.RM == null)
        return;
      this.RM.Stop();
    }

    public void load_HistoryXml(HistoryList.btnClickHandler btnClick)
    {
      this.Dispatcher.BeginInvoke((Delegate) new Action(() =>
      {
        XmlDocument _doc = new XmlDocument();
        XmlNodeList childNodes = this.getNode_readonly(ref _doc).ChildNodes;
        this._btnClick = btnClick;
        this.History_list.Children.Clear();
        int tag = 1;
        LogDebug.Log.i("[Notification] load_HistoryXml xnl.Count=" + (object) childNodes.Count);
        foreach (XmlElement xmlElement in childNodes)
        {
          string iconName;
          if (xmlElement.GetAttribute("Icon") == "" || xmlElement.GetAttribute("Icon") == null)
            iconName = "None";
          else
            iconName = xmlElement.GetAttribute("Icon");
          if (xmlElement.GetAttribute("Plugin") == "Hardwarechange")
          {
            HistoryListObj historyListObj1 = new HistoryListObj(xmlElement.GetAttribute("Title"), xmlElement.GetAttribute("Description"), xmlElement.GetAttribute("Time"), xmlElement.GetAttribute("Plugin"), iconName, xmlElement.GetAttribute("CanClick"), this._btnClick, xmlElement.GetAttribute("HardwareDescription"));
            historyListObj1.Tag = (object) tag;
            this.History_list.Children.Insert(0, (UIElement) historyListObj1);
          }
          else
          {
            HistoryListObj historyListObj1 = new HistoryListObj(xmlElement.GetAttribute("Title"), xmlElement.GetAttribute("Description"), xmlElement.GetAttribute("Time"), xmlElement.GetAttribute("Plugin"), iconName, xmlElement.GetAttribute("CanClick"), this._btnClick);
            historyListObj1.Tag = (object) tag;
            this.History_list.Children.Insert(0, (UIElement) historyListObj1);
          }
          ++tag;
        }
        if (tag != 1)
        {
          this.nonNotify.Visibility = Visibility.Collapsed;
          this.History_scroll.Visibility = Visibility.Visible;
          return;
        }
        this.nonNotify.Visibility = Visibility.Visible;
        this.History_scroll.Visibility = Visibility.Collapsed;
      }), new object[0]);
    }

    private void Refresh_Click(object sender, EventArgs e)
    {
      try
      {
        this.load_HistoryXml(this._btnClick);
      }
      catch (Exception ex)
      {
        LogDebug.Log.e("[NotifyHistory] Refresh_Click() " + ex.Message);
      }
    }

    private void ClearAll_Click(object sender, RoutedEventArgs e)
    {
      this.Remove_Notify();
      GA_Notify.Inst.ga_name.SendData(GADefine.ActionName.REMINDER, GADefine.ActionValue.REMINDER_CLEAR_ALL, (string) null);
    }

    public void Remove_Notify(int tagNo)
    {
      TransferData transferData = new TransferData();
      transferData.Command = Commands.UPDATE_HISTORY;
      PipeClient pipeClient = new PipeClient();
      System.Collections.Generic.List<object> objectList = new System.Collections.Generic.List<object>();
      objectList.Add((object) tagNo.ToString());
      transferData.argList = objectList;
      int millisecondsTimeout = 10000;
      pipeClient.SendMsg(PipeDef._ACCPipeName, (object) transferData, millisecondsTimeout);
      XmlDocument _doc = new XmlDocument();
      try
      {
        int num = 1;
        foreach (UIElement uiElement in (System.Collections.IEnumerable) this.History_list.Children)
        {
          if ((int) ((FrameworkElement) uiElement).Tag == tagNo)
          {
            this.History_list.Children.Remove(uiElement);
            break;
          }
          ++num;
        }
      }
      catch (Exception ex)
      {
        LogDebug.Log.e("[NotifyHistory] Remove_Notify(tagNo) " + ex.Message);
      }
    }

    public void Remove_Notify()
    {
      TransferData transferData = new TransferData();
      transferData.Command = Commands.CLEAR_HISTORY;
      PipeClient pipeClient = new PipeClient();
      int millisecondsTimeout = 10000;
      pipeClient.SendMsg(PipeDef._ACCPipeName, (object) transferData, millisecondsTimeout);
      XmlDocument xmlDocument = new XmlDocument();
      try
      {
        this.History_list.Children.Clear();
        this.nonNotify.Visibility = Visibility.Visible;
        this.History_scroll.Visibility = Visibility.Collapsed;
      }
      catch (Exception ex)
      {
        LogDebug.Log.e("[NotifyHistory] Remove_Notify() " + ex.Message);
      }
    }

    private XmlNode getNode(ref XmlDocument _doc)
    {
      try
      {
        LogDebug.Log.i("[NotifyHistory][getNode] fileName :" + this.fileName);
        if (!System.IO.File.Exists(this.fileName))
        {
          Directory.CreateDirectory(this.fileDictory);
          XmlElement element1 = _doc.CreateElement("Notification");
          ((XmlNode) _doc).AppendChild((XmlNode) element1);
          XmlElement element2 = _doc.CreateElement("History");
          ((XmlNode) element1).AppendChild((XmlNode) element2);
          _doc.Save(this.fileName);
        }
        _doc.XmlResolver = (XmlResolver) null;
        _doc.Load(this.fileName);
      }
      catch (Exception ex)
      {
        LogDebug.Log.e("[NotifyHistory] getNode()" + ex.Message);
        XmlElement element1 = _doc.CreateElement("Notification");
        ((XmlNode) _doc).AppendChild((XmlNode) element1);
        XmlElement element2 = _doc.CreateElement("History");
        ((XmlNode) element1).AppendChild((XmlNode) element2);
        _doc.Save(this.fileName);
      }
      return ((XmlNode) _doc).SelectSingleNode("/Notification/History");
    }

    private XmlNode getNode_readonly(ref XmlDocument _doc)
    {
      try
      {
        LogDebug.Log.i("[NotifyHistory][getNode_readonly] fileName :" + this.fileName);
        if (!System.IO.File.Exists(this.fileName))
        {
          Directory.CreateDirectory(this.fileDictory);
          XmlElement element1 = _doc.CreateElement("Notification");
          ((XmlNode) _doc).AppendChild((XmlNode) element1);
          XmlElement element2 = _doc.CreateElement("History");
          ((XmlNode) element1).AppendChild((XmlNode) element2);
          _doc.Save(this.fileName);
        }
        using (Stream inStream = (Stream) System.IO.File.OpenRead(this.fileName))
        {
          LogDebug.Log.i("readonly-notif_history.xml");
          _doc.XmlResolver = (XmlResolver) null;
          _doc.Load(inStream);
        }
      }
      catch (Exception ex)
      {
        LogDebug.Log.e("[NotifyHistory] getNode()" + ex.Message);
        XmlElement element1 = _doc.CreateElement("Notification");
        ((XmlNode) _doc).AppendChild((XmlNode) element1);
        XmlElement element2 = _doc.CreateElement("History");
        ((XmlNode) element1).AppendChild((XmlNode) element2);
        if (!System.IO.File.Exists(this.fileName))
          _doc.Save(this.fileName);
      }
      return ((XmlNode) _doc).SelectSingleNode("/Notification/History");
    }

    private void btn_CloseSetting_Click(object sender, RoutedEventArgs e)
    {
      this.Show();
    }

    public void Show()
    {
      if (this.Visibility == Visibility.Visible)
      {
        this.Visibility = Visibility.Collapsed;
      }
      else
      {
        this.Visibility = Visibility.Visible;
        GA_Notify.Inst.ga_name.SendData(GADefine.ActionName.REMINDER, GADefine.ActionValue.NOTIFICATION_HISTORY, (string) null);
      }
    }

    public void Hide()
    {
      this.Visibility = Visibility.Collapsed;
    }

    public Visibility GetCurrentDisplayStatus()
    {
      return this.Visibility;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent((object) this, new Uri("/ACCUIElements;component/notifyhistory/historylist.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          ((UIElement) target).MouseDown += new MouseButtonEventHandler(this.btn_CloseSetting_Click);
          break;
        case 2:
          this.bgImg = (Image) target;
          break;
        case 3:
          this.labelNotification = (TextBlock) target;
          break;
        case 4:
          this.btnClearAll = (Button) target;
          this.btnClearAll.Click += new RoutedEventHandler(this.ClearAll_Click);
          break;
        case 5:
          this.nonNotify = (Label) target;
          break;
        case 6:
          this.History_scroll = (ScrollViewer) target;
          break;
        case 7:
          this.History_list = (StackPanel) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }

    public delegate void btnClickHandler(string PluginName);
  }
}
