/*
 * Implements a two-position slide switch whose knob image slides between a left margin of 0 (On)
 * and -20 (Off). The constructor picks the knob and frame images by brand, model type and screen
 * DPI. A click sets State to Transiting, which starts a DispatcherTimer, and records the target in
 * nextState. Each tick shifts the margin by IncreasePixel until an end is reached and then sets
 * State to the target. Setting State to On or Off raises Toggled and snaps the knob to its end,
 * and the shared move field carries the margin between the tick handler and the State setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Alririo.CareCenter.ACCUtilities;
using PelroRix;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// Interaction logic for SwitchButton.xaml
    /// </summary>
    public partial class SwitchButton : UserControl
    {
        /// <summary>
        /// Pixels the knob moves per timer tick; with the 10 ms interval and 20 pixels of travel, a
        /// full slide takes 10 ticks.
        /// </summary>
        public const int IncreasePixel = 2;

        /// <summary>
        /// Knob image, reassigned to SwitchButtonBackground on each step; maskimage holds the frame
        /// image shown in the Mask element.
        /// </summary>
        private BitmapImage switchimage;
        private BitmapImage maskimage;

        /// <summary>
        /// Drives the slide; it is started when State becomes Transiting and stopped by the tick
        /// that reaches either end.
        /// </summary>
        private DispatcherTimer transitionTimer;
        /// <summary>
        /// When true, clicks are ignored; assigning State from code is not affected by it.
        /// </summary>
        public bool islock { get; set; }
        public enum SwitchButtonState
        {
            Off,
            On,
            /// <summary>
            /// Set while the knob is moving; the State setter has no case for it and only starts
            /// the timer.
            /// </summary>
            Transiting,
            /// <summary>
            /// Starting value: a click does nothing until State has been set to On or Off, because
            /// the click handler reacts only to those two states.
            /// </summary>
            Initial
        }
        private SwitchButtonState pState = SwitchButtonState.Initial;
        /// <summary>
        /// Assigning the current value does nothing. On and Off raise Toggled with the new state
        /// and then snap the knob to its end margin, 0 or -20. Transiting only starts the timer.
        /// </summary>
        public SwitchButtonState State
        {
            get { return pState; }
            set
            {
                if (pState != value)
                {
                    pState = value;
                    switch (pState)
                    {
                        case SwitchButtonState.Off:
                            // Toggled is raised only if a handler is attached.
                            if (Toggled != null) Toggled(this, new ToggleEventArgs(pState));
                            // move keeps the other sides from the last tick, which are all zero
                            // because each tick starts from a new Thickness, so only Left changes
                            // here.
                            move.Left = -20;
                            SwitchButtonBackground.Margin = move;
                            SwitchButtonBackground.Source = switchimage;
                            break;
                        case SwitchButtonState.On:
                            // Exceptions thrown while raising Toggled are shown in a message box
                            // instead of propagating, so the knob is still moved to 0 below.
                            try
                            {
                                Toggled(this, new ToggleEventArgs(pState));
                            }
                            catch (Exception e)
                            {
                                System.Windows.MessageBox.Show(e.Message);
                            }

                            move.Left = 0;
                            SwitchButtonBackground.Margin = move;
                            SwitchButtonBackground.Source = switchimage;
                            break;
                    }
                    if (SwitchButtonState.Transiting == value)
                    {
                        transitionTimer.Start();
                    }
                }
            }
        }

        public event ToggleEventHandler ToggleEvent;
        public event ToggleEventHandler Toggled;


        public string MUI_GUI_onButtonWord = "";
        public string MUI_GUI_offButtonWord = "";
        private SwitchButtonState nextState = SwitchButtonState.On;

        public SwitchButton()
        {
            InitializeComponent();

            transitionTimer = new DispatcherTimer();
            // TimeSpan ticks are 100 ns each, so 100000 ticks gives a 10 ms interval.
            transitionTimer.Interval = new TimeSpan(100000);
            transitionTimer.Tick += new EventHandler(transitionTimer_Tick);


            switchimage = new System.Windows.Media.Imaging.BitmapImage();
            maskimage = new System.Windows.Media.Imaging.BitmapImage();

            // These defaults are always replaced below, because every brand and DPI branch assigns
            // both paths.
            string switch_btn_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/Alririo/96/switch_slide_btn.png";
            string switch_frame_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/Alririo/96/switch_slide_frame_setting.png";


			// The DPI selects the image folder: 96, 120 and 144 each have their own folder, and
			// any other value uses the 192 set.
			int MyDpi = CommLib.UIDPI();
			Brand MyBrand = CommLib.GetBrand();

            string m_Brand;
            // m_Brand names the image subfolder and is used only in the branch for brands other
            // than 3. A model type of "Consumer" picks ACC, and anything else picks QuateLin.
            if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
            {
                m_Brand = "ACC";
            }
            else
            {
                m_Brand = "QuateLin";
            }

            // Brand 3 takes its artwork from the QuateLin_ControlPanel assembly, whose frame file name
            // has no "_setting" suffix.
            if ((int)MyBrand == 3)
            {
                if (MyDpi == 96)
                {
                    switch_btn_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/96/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/96/switch_slide_frame.png";
                }
                else if (MyDpi == 120)
                {
                    switch_btn_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/120/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/120/switch_slide_frame.png";
                }
                else if (MyDpi == 144)
                {
                    switch_btn_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/144/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/144/switch_slide_frame.png";
                }
                else
                {
                    switch_btn_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/192/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/192/switch_slide_frame.png";
                }
            }
            else
            {
                if (MyDpi == 96)
                {
                    switch_btn_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/96/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/96/switch_slide_frame_setting.png";
                }
                else if (MyDpi == 120)
                {
                    switch_btn_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/120/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/120/switch_slide_frame_setting.png";
                }
                else if (MyDpi == 144)
                {
                    switch_btn_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/144/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/144/switch_slide_frame_setting.png";
                }
                else
                {
                    switch_btn_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/192/switch_slide_btn.png";
                    switch_frame_path = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + m_Brand + "/Alririo/192/switch_slide_frame_setting.png";
                }
            } 

            // UriSource must be set between BeginInit and EndInit; EndInit then loads the image
            // from the pack URI.
            switchimage.BeginInit();
            switchimage.UriSource = new Uri(switch_btn_path);
            switchimage.EndInit();
            SwitchButtonBackground.Source = switchimage;

            maskimage.BeginInit();
            maskimage.UriSource = new Uri(switch_frame_path);
            maskimage.EndInit();
            Mask.Source = maskimage;
            // Forcing left-to-right keeps Margin.Left measured from the left edge, so the slide
            // offsets move the knob the same way even under a right-to-left parent.
            this.FlowDirection = FlowDirection.LeftToRight;
        }
        /// <summary>
        /// Shared margin value: the tick handler rebuilds it on each step, and the State setter
        /// reuses it to place the knob at an end.
        /// </summary>
        Thickness move;

        /// <summary>
        /// Reads the current left margin and moves it IncreasePixel toward nextState's end.
        /// Example, going Off from 0: ticks 1 to 9 apply margins -2, -4 … -18. Tick 10 computes
        /// -20, sets State to Off (which raises Toggled and applies -20) and stops the timer.
        /// </summary>
        private void transitionTimer_Tick(object sender, EventArgs e)
        {
            move = new Thickness();

            int iMargin;
            // The cast truncates any fractional margin toward zero before stepping.
            iMargin = (int)SwitchButtonBackground.Margin.Left;

            switch (nextState)
            {
                case SwitchButtonState.Off:
                    iMargin = iMargin - IncreasePixel;
                    // Reaching or passing -20 ends the slide, and the State setter places the knob
                    // at exactly -20.
                    if (iMargin <= -20)
                    {
                        iMargin = -20;
                        State = SwitchButtonState.Off;
                        transitionTimer.Stop();
                    }
                    else
                    {
                        SwitchButtonBackground.Source = switchimage;
                        move.Left += iMargin;
                        SwitchButtonBackground.Margin = move;
                    }
                    break;
                case SwitchButtonState.On:
                    iMargin = iMargin + IncreasePixel;

                    // The same applies on the way up: reaching 0 hands over to the State setter,
                    // which places the knob at 0.
                    if (iMargin >= 0)
                    {
                        iMargin = 0;
                        State = SwitchButtonState.On;
                        transitionTimer.Stop();
                    }
                    else
                    {
                        SwitchButtonBackground.Source = switchimage;
                        move.Left += iMargin;
                        SwitchButtonBackground.Margin = move;
                    }

                    break;
            }
        }

        /// <summary>
        /// Starts a slide toward the opposite state. It is ignored while islock is set, and also
        /// while State is Transiting or Initial, so a click during a slide does not reverse it.
        /// </summary>
        private void SwitchButtonBackground_Click(object sender, MouseButtonEventArgs e)
        {
            if (islock)
            {
                return;
            }
            switch (State)
            {
                case SwitchButtonState.On:
                    // Setting Transiting starts the timer before nextState is assigned. That order
                    // works because DispatcherTimer ticks run on this same UI thread, and only
                    // after the click handler returns.
                    State = SwitchButtonState.Transiting;
                    nextState = SwitchButtonState.Off;
                    break;
                case SwitchButtonState.Off:
                    State = SwitchButtonState.Transiting;
                    nextState = SwitchButtonState.On;
                    break;
            }
        }
    }
    /// <summary>
    /// Event handler that responds to click event
    /// </summary>
    /// <param name="Sender"></param>
    /// <param name="e"></param>
    public delegate void ClickEventHandler(object Sender, MouseButtonEventArgs e);
    /// <summary>
    /// Event handler that responds to toggle event
    /// </summary>
    /// <param name="Sender"></param>
    /// <param name="e"></param>
    public delegate void ToggleEventHandler(object Sender, ToggleEventArgs e);

    /// <summary>
    /// Data that defines toggle event
    /// </summary>
    public class ToggleEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the state the switch has just entered; it is fixed at construction and exposed
        /// read-only through State.
        /// </summary>
        SwitchButton.SwitchButtonState currentState;
        public SwitchButton.SwitchButtonState State
        {
            get
            {
                return currentState;
            }
        }
        public ToggleEventArgs(SwitchButton.SwitchButtonState newState)
        {
            currentState = newState;
        }
    }
}
