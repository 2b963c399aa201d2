using PelroRix;
using Alririo.CareCenter.ACCUtilities;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
  public partial class HistoryListObj : UserControl
  {
    private string _pluginName;
    private bool CanClick;
    private BitmapImage xx_img_Normal;
    private BitmapImage xx_img_Hover;
    private BitmapImage xx_img_Press;
    private BitmapImage xx_img_Disable;
    private bool eventBlock;
    private static string DPI = CommLib.UIDPI() > 144 ? "192" : CommLib.UIDPI().ToString();
    private static string Evr = CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";
    private event HistoryList.btnClickHandler _btnClickEventObj;

    public HistoryListObj(string _title, string _descri, string _time, string _plg, string _iconName, string _CanClick, HistoryList.btnClickHandler btnClickHandler)
    {
      this.InitializeComponent();
      this._pluginName = _plg;
      this._btnClickEventObj += btnClickHandler;
      this.title.Text = _title;
      this.descri.Text = _descri;
      this.time.Text = _time;
      this.plg.Text = _plg;
      this.xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + HistoryListObj.Evr + "/Alririo/" + HistoryListObj.DPI + "/btn_popup_close_n.png", UriKind.Relative));
      this.xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + HistoryListObj.Evr + "/Alririo/" + HistoryListObj.DPI + "/btn_popup_close_m.png", UriKind.Relative));
      this.xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + HistoryListObj.Evr + "/Alririo/" + HistoryListObj.DPI + "/btn_popup_close_p.png", UriKind.Relative));
      this._close.Source = (ImageSource) this.xx_img_Normal;
      if (_iconName == "None")
        this._icon.Source = (ImageSource) this.convertIcon(_plg);
      else
        this._icon.Source = (ImageSource) this.convertIcon(_iconName);
      bool.TryParse(_CanClick, out this.CanClick);
      this.descri.MaxHeight = 54.0;
      this.Height = 70.0;
    }

    public HistoryListObj(string _title, string _descri, string _time, string _plg, string _iconName, string _CanClick, HistoryList.btnClickHandler btnClickHandler, string hardwareChange)
    {
      this.InitializeComponent();
      this._pluginName = _plg;
      this._btnClickEventObj += btnClickHandler;
      this.title.Text = _title;
      this.descri.Text = _descri;
      this.time.Text = _time;
      this.plg.Text = _plg;
      this.hardwaredescri.Text = hardwareChange;
      this.xx_img_Normal = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + HistoryListObj.Evr + "/Alririo/" + HistoryListObj.DPI + "/btn_popup_close_n.png", UriKind.Relative));
      this.xx_img_Hover = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + HistoryListObj.Evr + "/Alririo/" + HistoryListObj.DPI + "/btn_popup_close_m.png", UriKind.Relative));
      this.xx_img_Press = new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + HistoryListObj.Evr + "/Alririo/" + HistoryListObj.DPI + "/btn_popup_close_p.png", UriKind.Relative));
      this._close.Source = (ImageSource) this.xx_img_Normal;
      if (_iconName == "None")
        this._icon.Source = (ImageSource) this.convertIcon(_plg);
      else
        this._icon.Source = (ImageSource) this.convertIcon(_iconName);
      bool.TryParse(_CanClick, out this.CanClick);
      this.hardwaredescri.Margin = new Thickness(71.0, 45.0, 0.0, 0.0);
      this.descri.Margin = new Thickness(71.0, 65.0, 0.0, 0.0);
      this.Height = 70.0;
    }

    private void List_Click(object sender, MouseButtonEventArgs e)
    {
      if (this.hardwaredescri.Text.Length != 0)
      {
        this.Height = 70.0 + (Math.Ceiling((double) this.descri.Text.Length / 38.0) + Math.Floor((double) this.hardwaredescri.Text.Length / 38.0) + 1.0) * 15.0;
      }
      else
      {
        if (this.Height == 70.0)
          this.Height = 70.0 + Math.Ceiling((double) ((this.hardwaredescri.Text.Length + this.descri.Text.Length) / 38)) * 15.0;
        else
          this.Height = 70.0;
      }
      if (this.CanClick && !this.eventBlock && this._btnClickEventObj != null)
        this._btnClickEventObj(this._pluginName);
    }

    private void List_MouseEnter(object sender, MouseEventArgs e)
    {
      if (HistoryListObj.Evr == "QuateLin")
        this.Background = (Brush) new SolidColorBrush(Color.FromRgb((byte) 68, (byte) 68, (byte) 68));
      else
        this.Background = (Brush) new SolidColorBrush(Color.FromRgb((byte) 218, (byte) 218, (byte) 218));
      if (this.hardwaredescri.Text.Length != 0)
      {
        this.Height = 70.0 + (Math.Ceiling((double) this.descri.Text.Length / 38.0) + Math.Floor((double) this.hardwaredescri.Text.Length / 38.0) + 1.0) * 15.0;
        Console.WriteLine(this.descri.Text.Length);
        Console.WriteLine(Math.Ceiling((double) this.descri.Text.Length / 38.0) + " " + (object) Math.Floor((double) this.hardwaredescri.Text.Length / 38.0));
      }
      else
        this.Height = 70.0 + Math.Min(Math.Ceiling((double) this.descri.Text.Length / 38.0) - 1.0, 2.0) * 15.0;
    }

    private void List_MouseLeave(object sender, MouseEventArgs e)
    {
      this.Background = (Brush) Brushes.Transparent;
      this.Height = 70.0;
    }

    private void Close_clk(object sender, RoutedEventArgs e)
    {
      this._close.Source = (ImageSource) this.xx_img_Press;
    }

    private void Close_MouseEnter(object sender, RoutedEventArgs e)
    {
      this.eventBlock = true;
      this._close.Source = (ImageSource) this.xx_img_Hover;
    }

    private void Close_MouseLeave(object sender, RoutedEventArgs e)
    {
      this._close.Source = (ImageSource) this.xx_img_Normal;
      this.eventBlock = false;
    }

    private void Close_MouseLeftButtonUp(object sender, RoutedEventArgs e)
    {
      this._close.Source = (ImageSource) this.xx_img_Normal;
      HistoryList.Inst.Remove_Notify((int) this.Tag);
      GA_Notify.Inst.ga_name.SendData(GADefine.ActionName.REMINDER, GADefine.ActionValue.REMINDER_DISMISS, (string) null);
    }

    private BitmapImage convertIcon(string plg)
    {
      string str;
      switch (plg)
      {
        case "AOM_Agent":
          str = "_aom";
          break;
        case "Update":
          str = "_update";
          break;
        case "eRecovery":
          str = "_recovery";
          break;
        case "Support":
          str = "_register";
          break;
        case "StartupApp":
          str = "_startup";
          break;
        case "JunkFile":
          str = "_junk";
          break;
        case "DiskDefrag":
          str = "_disk";
          break;
        case "Hardwarechange":
          str = "_warning";
          break;
        default:
          str = "";
          break;
      }
      return new BitmapImage(new Uri("/ACCUIElements;component/Resource/Images/" + HistoryListObj.Evr + "/Alririo/" + HistoryListObj.DPI + "/ic_notification" + str + ".png", UriKind.Relative));
    }
  }
}
