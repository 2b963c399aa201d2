using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Alririo.CareCenter.ACCUIElements
{
  public class SettingByPlg : UserControl, IComponentConnector
  {
    private BrushConverter bc = new BrushConverter();
    private Thickness tk = new Thickness(29.0, 0.0, 0.0, 0.0);
    private Style bs;
    internal StackPanel SettingList;
    internal TextBlock ObjText;
    private bool _contentLoaded;

    public SettingByPlg(string plgName)
    {
      this.InitializeComponent();
      this.ObjText.Text = plgName;
      this.bs = (Style) Application.Current.FindResource((object) "PageTextFg");
    }

    public void Add(SettingObj Obj)
    {
      this.SettingList.Children.Add((UIElement) Obj);
      if (this.SettingList.Children.Count > 2 && !string.IsNullOrEmpty(this.ObjText.Text))
      {
        Obj.ObjText.Style = this.bs;
        Obj.ObjText.Margin = this.tk;
      }
      if (this.SettingList.Children.Count != 3 || string.IsNullOrEmpty(this.ObjText.Text))
        return;
      this.ObjText.Visibility = Visibility.Visible;
      ((SettingObj) this.SettingList.Children[1]).ObjText.Style = this.bs;
      ((SettingObj) this.SettingList.Children[1]).ObjText.Margin = this.tk;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent((object) this, new Uri("/ACCUIElements;component/settinglist/settingbyplg.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this.SettingList = (StackPanel) target;
          break;
        case 2:
          this.ObjText = (TextBlock) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }
  }
}
