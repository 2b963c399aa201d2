using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Alririo.CareCenter.ACCUIElements
{
  public class SettingObj : UserControl, IComponentConnector
  {
    private SettingObj.SwitchDelegate _functionCall = (SettingObj.SwitchDelegate) null;
    private bool _isInitialFinish = false;
    private string _on;
    private string _off;
    internal TextBlock ObjText;
    internal TextBlock OnOff;
    internal SwitchButton _Switch;
    private bool _contentLoaded;

    public SettingObj(string t1, bool _switch, SettingObj.SwitchDelegate function)
    {
      this.InitializeComponent();
      this._functionCall = function;
      this._Switch.Toggled += new ToggleEventHandler(this.switchToggle);
      this._on = Application.Current.Resources["MUI_On"] as string;
      this._off = Application.Current.Resources["MUI_Off"] as string;
      this.ObjText.Text = t1;
      this.ChangeState(_switch);
      this._isInitialFinish = true;
    }

    public void ChangeState(bool state)
    {
      if (state)
      {
        this.OnOff.Text = this._on;
        this._Switch.State = SwitchButton.SwitchButtonState.On;
      }
      else
      {
        this.OnOff.Text = this._off;
        this._Switch.State = SwitchButton.SwitchButtonState.Off;
      }
    }

    public void ThisIsSubITem()
    {
      this.ObjText.Opacity = 0.7;
      this.ObjText.Margin = new Thickness(22.0, 0.0, 0.0, 0.0);
    }

    private void switchToggle(object sender, ToggleEventArgs e)
    {
      if (!this._isInitialFinish)
        return;
      if (e.State == SwitchButton.SwitchButtonState.On)
      {
        this.OnOff.Text = this._on;
        if (this._functionCall == null)
          return;
        this._functionCall(true);
      }
      else
      {
        if (e.State != SwitchButton.SwitchButtonState.Off)
          return;
        this.OnOff.Text = this._off;
        if (this._functionCall == null)
          return;
        this._functionCall(false);
      }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (this._contentLoaded)
        return;
      this._contentLoaded = true;
      Application.LoadComponent((object) this, new Uri("/ACCUIElements;component/settinglist/settingobj.xaml", UriKind.Relative));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    internal Delegate _CreateDelegate(Type delegateType, string handler)
    {
      return Delegate.CreateDelegate(delegateType, (object) this, handler);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      switch (connectionId)
      {
        case 1:
          this.ObjText = (TextBlock) target;
          break;
        case 2:
          this.OnOff = (TextBlock) target;
          break;
        case 3:
          this._Switch = (SwitchButton) target;
          break;
        default:
          this._contentLoaded = true;
          break;
      }
    }

    public delegate void SwitchDelegate(bool state);
  }
}
