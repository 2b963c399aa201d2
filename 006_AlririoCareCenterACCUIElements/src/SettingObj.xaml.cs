/*
 * Shows one labeled settings row with a SwitchButton, localized On/Off text and an accessibility
 * name of the form "label : state". When the switch settles on a new state after construction, the
 * row updates its text and calls the SwitchDelegate with true or false. ChangeState sets the
 * switch directly, so after construction it also triggers the delegate whenever it actually
 * changes the state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for SettingObj.xaml
    /// </summary>
    public partial class SettingObj : UserControl
    {
        public delegate void SwitchDelegate(bool state);
        private SwitchDelegate _functionCall;
        /// <summary>
        /// Still false while the constructor's ChangeState call raises Toggled, so the initial
        /// state never reaches the delegate.
        /// </summary>
        private bool _isInitialFinish = false;
        private string _on;
        private string _off;

        public SettingObj(string t1, bool _switch, SwitchDelegate function)
        {
            InitializeComponent();

            _functionCall = function;
            _Switch.Toggled += switchToggle;

            // If either resource is missing, the value is null and the On/Off label shows empty
            // text.
            _on = Application.Current.Resources["MUI_On"] as string;
            _off = Application.Current.Resources["MUI_Off"] as string;

            //Set text
            ObjText.Text = t1;

            // set Switch position
            ChangeState(_switch);

            _isInitialFinish = true;
        }

        public void ChangeState(bool state)
        {
            if (state == true)
            {
                OnOff.Text = _on;
                _Switch.State = SwitchButton.SwitchButtonState.On;
            }
            else
            {
                OnOff.Text = _off;
                _Switch.State = SwitchButton.SwitchButtonState.Off;
            }
 
            // Screen readers then announce, for example, "Sync : Off".
            _Switch_Button.SetValue(AutomationProperties.NameProperty, ObjText.Text + " : " + OnOff.Text);
        }

        /// <summary>
        /// Dims the label and indents it 22 px, marking the row as a child of the setting above it.
        /// </summary>
        public void ThisIsSubITem()
        {
            ObjText.Opacity = 0.7;
            ObjText.Margin = new Thickness(22, 0, 0, 0); // left margin
        }

        /// <summary>
        /// Only On and Off are handled, because SwitchButton raises Toggled only when it settles on
        /// one of those two states.
        /// </summary>
        private void switchToggle(object sender, ToggleEventArgs e)
        {
            if (_isInitialFinish)
            {
                if (e.State == SwitchButton.SwitchButtonState.On)
                {
                    OnOff.Text = _on;
                    _Switch_Button.SetValue(AutomationProperties.NameProperty, ObjText.Text + " : " + _on);

                    if (_functionCall != null)
                    {
                        _functionCall(true);
                    }
                }
                else if (e.State == SwitchButton.SwitchButtonState.Off)
                {
                    OnOff.Text = _off;

                    _Switch_Button.SetValue(AutomationProperties.NameProperty, ObjText.Text + " : " + _off);

                    if (_functionCall != null)
                    {
                        _functionCall(false);
                    }
                }
            }
        }


    }
}
