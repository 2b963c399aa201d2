/*
 * Animates an on/off switch whose knob image slides between a left margin of -20 (Off) and 0 (On).
 * A click on a settled switch sets State to Transiting, which starts a 10 ms timer; each tick
 * moves the knob 2 px toward nextState until the end is reached and State is set to the target.
 * Assigning On or Off to State raises Toggled and jumps the knob without animation. The knob and
 * frame images are chosen in the constructor by brand, model type and screen DPI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Carries the state the switch has just settled into.
    /// </summary>
    public class ToggleEventArgs : EventArgs
    {
        private SwitchButton.SwitchButtonState currentState;
        public SwitchButton.SwitchButtonState State { get { return currentState; } }

        public ToggleEventArgs(SwitchButton.SwitchButtonState newState)
        {
            this.currentState = newState;
        }
    }

    /// <summary>
    /// Interaction logic for SwitchButton.xaml
    /// </summary>
    public partial class SwitchButton : UserControl
    {
        /// <summary>
        /// When State becomes Off, Toggled is raised only if a subscriber is attached.
        /// Only the On case catches the exception.
        /// </summary>
        public event ToggleEventHandler Toggled;
        public event ToggleEventHandler ToggleEvent;
        /// <summary>
        /// Pixels the knob moves on each timer tick.
        /// </summary>
        public const Int32 IncreasePixel = 2;
        /// <summary>
        /// Initial holds until the first assignment; clicks are ignored in both Initial and
        /// Transiting.
        /// </summary>
        public enum SwitchButtonState : int { Off = 0, On = 1, Transiting = 2, Initial = 3, };

        public string MUI_GUI_onButtonWord = "";
        public string MUI_GUI_offButtonWord = "";

        /// <summary>
        /// When true, clicks are ignored, but code can still assign State.
        /// </summary>
        public bool islock
        {
            get; set;
        }

        /// <summary>
        /// Starting at Initial makes the first assignment of On or Off count as a change, so it
        /// always raises Toggled.
        /// </summary>
        SwitchButtonState pState = SwitchButtonState.Initial; // current state
        /// <summary>
        /// Target of the running animation, set by the click handler right after State becomes
        /// Transiting.
        /// </summary>
        SwitchButtonState nextState = SwitchButtonState.On; // next state

        BitmapImage switchimage, maskimage;
        DispatcherTimer transitionTimer;
        /// <summary>
        /// Thickness is a struct, so each assignment to Margin copies the current value.
        /// </summary>
        Thickness move;


        /// <summary>
        /// Only a real change does anything. Toggled is raised before the knob is repositioned, so
        /// handlers run while the image is still at its old margin.
        /// </summary>
        public SwitchButtonState State
        {
            get { return pState; }
            set
            {
                if (pState != value)
                {
                    pState = value;    // change new state
                    switch (pState)
                    {
                        case SwitchButtonState.Off:
                            if (Toggled != null) Toggled(this, new ToggleEventArgs(pState));
                            move.Left = -20;
                            SwitchButtonBackground.Margin = move;
                            SwitchButtonBackground.Source = switchimage;
                            break;
                        case SwitchButtonState.On:
                            try
                            {
                                Toggled(this, new ToggleEventArgs(pState));
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                            move.Left = 0;
                            SwitchButtonBackground.Margin = move;
                            SwitchButtonBackground.Source = switchimage;
                            break;
                    }

                    // move to Transiting
                    if (SwitchButtonState.Transiting == value)
                    {
                        // The timer's first tick runs later on the dispatcher, so the click
                        // handler has already set nextState by then.
                        transitionTimer.Start();
                    }
                }
            }
        }
        // Constructor
        public SwitchButton()
        {
            InitializeComponent();
            // alloc timer
            transitionTimer = new DispatcherTimer();
            // TimeSpan ticks are 100 ns each, so 10 * 10000 = 100000 ticks = 10 ms.
            transitionTimer.Interval = new TimeSpan(10 * 10000); // 10ms
            transitionTimer.Tick += new EventHandler(transitionTimer_Tick);

            // load switch image
            switchimage = new BitmapImage();
            maskimage = new BitmapImage();

            string switchimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/Alririo/96/switch_slide_btn.png";
            string maskimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/Alririo/96/switch_slide_frame_setting.png";

            // Exact matches pick the 96, 120 or 144 folders; any other value, such as 168, uses
            // the 192 images.
            int dpi = PelroRix.CommLib.UIDPI();
            PelroRix.Brand brand = PelroRix.CommLib.GetBrand();

            // Consumer models take their images from the ACC folder and any other model from
            // QuateLin.
            string ACCEnv = Alririo.CareCenter.ACCUtilities.CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer" ? "ACC" : "QuateLin";

            // The General brand takes its images from the QuateLin_ControlPanel assembly, with the
            // plain switch_slide_frame mask.
            if (brand == PelroRix.Brand.NotAlririoGroup)
            {
                if (dpi == 96)
                {
                    switchimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/96/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/96/switch_slide_frame.png";
                }
                else if (dpi == 120)
                {
                    switchimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/120/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/120/switch_slide_frame.png";
                }
                else if (dpi == 144)
                {
                    switchimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/144/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/144/switch_slide_frame.png";
                }
                else
                {
                    switchimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/192/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/192/switch_slide_frame.png";
                }
            }
            else
            {
                if (dpi == 96)
                {
                    switchimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/96/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/96/switch_slide_frame_setting.png";
                }
                else if (dpi == 120)
                {
                    switchimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/120/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/120/switch_slide_frame_setting.png";
                }
                else if (dpi == 144)
                {
                    switchimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/144/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/144/switch_slide_frame_setting.png";
                }
                else
                {
                    switchimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/192/switch_slide_btn.png";
                    maskimages = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + ACCEnv + "/Alririo/192/switch_slide_frame_setting.png";
                }
            }


            // BitmapImage takes UriSource only between BeginInit and EndInit, and it loads the
            // pack resource when EndInit is called.
            switchimage.BeginInit();
            switchimage.UriSource = new Uri(switchimages);
            switchimage.EndInit();
            SwitchButtonBackground.Source = switchimage;

            maskimage.BeginInit();
            maskimage.UriSource = new Uri(maskimages);
            maskimage.EndInit();
            Mask.Source = maskimage;

            // always left to right
            this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Works from the knob's current margin. Turning Off from 0 takes ticks at -2, -4 … -18,
        /// and the tenth tick reaches -20 and finishes, about 100 ms in total.
        /// </summary>
        void transitionTimer_Tick(object sender, EventArgs e)
        {
            move = new System.Windows.Thickness();
            int pos = (int)SwitchButtonBackground.Margin.Left;

            switch (nextState)
            {
                case SwitchButtonState.On:
                    pos = pos + IncreasePixel;
                    if (pos >= 0)
                    {
                        pos = 0;
                        // Setting State raises Toggled and puts the knob exactly at 0 before the
                        // timer stops.
                        State = SwitchButtonState.On;
                        // moving to finish, stop the timer
                        transitionTimer.Stop();
                        break;
                    }
                    SwitchButtonBackground.Source = switchimage;
                    move.Left += pos;
                    SwitchButtonBackground.Margin = move;
                    break;
                case SwitchButtonState.Off:
                    pos = pos - IncreasePixel;
                    if (pos <= -20)
                    {
                        pos = -20;
                        // Same as the On case, but settles the knob at -20.
                        State = SwitchButtonState.Off;
                        // moving to finish, stop timer
                        transitionTimer.Stop();
                        break;
                    }
                    SwitchButtonBackground.Source = switchimage;
                    move.Left += pos;
                    SwitchButtonBackground.Margin = move;
                    break;
            }
        }

        /// <summary>
        /// A click starts an animation only from a settled On or Off state.
        /// </summary>
        private void SwitchButtonBackground_Click(object sender, MouseButtonEventArgs e)
        {
            if (islock) return;
            switch (State)
            {
                case SwitchButtonState.On:
                    State = SwitchButtonState.Transiting;
                    // next state should be off
                    nextState = SwitchButtonState.Off;
                    break;
                case SwitchButtonState.Off:
                    State = SwitchButtonState.Transiting;
                    // next state should be on
                    nextState = SwitchButtonState.On;
                    break;
            }
        }
    }
}
