/*
 * Implements a two-position slide switch. The State setter snaps a sliding image to a left margin
 * of 0 for On or -20 for Off and raises Toggled. A click on an On or Off switch sets State to
 * Transiting and records the target in nextState. Entering Transiting starts a dispatcher timer
 * whose ticks shift the margin 2 pixels at a time toward the target; on arrival a tick assigns the
 * final State, which fires Toggled, and stops the timer. The constructor picks the slider and
 * frame artwork by brand, edition and screen DPI.
 */
using Alririo.CareCenter.ACCUtilities;
using System.Windows.Input;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using PelroRix;
using Brand = PelroRix.Brand;
using System.Runtime.CompilerServices;

namespace Alririo.CareCenter.ACCDiagnosticPlg
{
    public partial class SwitchButton : UserControl
    {
        /// <summary>
        /// Pixels the slider moves per timer tick; with 20 pixels of travel between On and Off, a
        /// full slide takes 10 ticks.
        /// </summary>
        public const int IncreasePixel = 2;

        /// <summary>
        /// The control starts in Initial, which the click handler has no case for, so clicks do
        /// nothing until code sets State to On or Off.
        /// </summary>
        private SwitchButtonState pState = SwitchButtonState.Initial;
        /// <summary>
        /// Target of the current slide; the timer tick acts only when this is On or Off.
        /// </summary>
        private SwitchButtonState nextState = SwitchButtonState.On;
        private BitmapImage switchimage;
        private BitmapImage maskimage;
        private DispatcherTimer transitionTimer;
        /// <summary>
        /// Margin shared by the State setter and the timer tick; only its Left part is ever set
        /// here.
        /// </summary>
        private Thickness move;

        public enum SwitchButtonState { Off, On, Transiting, Initial }

        public event ToggleEventHandler Toggled;
        public event ToggleEventHandler ToggleEvent;

        /// <summary>
        /// When true, clicks are ignored, but setting State from code still works.
        /// </summary>
        public bool islock { get; set; }
        public SwitchButtonState State
        {
            get
            {
                return pState;
            }
            set
            {
                // Assigning the current value does nothing, so Toggled is not raised twice and the
                // timer is not restarted.
                if (pState != value)
                {
                    pState = value;

                    switch (pState)
                    {
                        case SwitchButtonState.Off:
                            // Handlers run before the slider snaps to -20, and an exception thrown
                            // by a handler here leaves the setter.
                            if (null != Toggled)
                            {
                                Toggled(this, new ToggleEventArgs(pState));
                            }

                            move.Left = -20;
                            SwitchButtonBackground.Margin = move;
                            SwitchButtonBackground.Source = switchimage;
                            break;
                        case SwitchButtonState.On:
                            // Unlike the Off branch, an exception from a Toggled handler is caught
                            // and shown in a message box, so the slider still snaps to 0.
                            try
                            {
                                if (null != Toggled)
                                {
                                    Toggled(this, new ToggleEventArgs(pState));
                                }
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

                    // Transiting raises no Toggled event and moves nothing by itself; the timer
                    // ticks do the sliding.
                    if (SwitchButtonState.Transiting == value)
                        transitionTimer.Start();
                }
            }
        }

        public string MUI_GUI_onButtonWord = "";
        public string MUI_GUI_offButtonWord = "";
        public SwitchButton()
        {
            InitializeComponent();

            transitionTimer = new DispatcherTimer();
            // 100000 ticks of 100 ns each is 10 ms, so a full 20-pixel slide at 2 pixels per tick
            // takes about 100 ms.
            transitionTimer.Interval = TimeSpan.FromTicks(100000); 
            transitionTimer.Tick += transitionTimer_Tick;

            switchimage = new BitmapImage();
            maskimage = new BitmapImage();

            string strBtn = "pack://application:,,,/ACCUIElements;component/Resource/Images/Alririo/96/switch_slide_btn.png";
            string strMask = "pack://application:,,,/ACCUIElements;component/Resource/Images/Alririo/96/switch_slide_frame_setting.png";
            int uiDPI = CommLib.UIDPI();
            Brand brand = CommLib.GetBrand();
            string CarePackName = "";
            // The edition string picks the ACC or QuateLin image folder; it is only used in the
            // non-Dalbero paths below.
            if (CheckEnvironment.Instance.CheckModelTypeStr() == "Consumer")
            {
                CarePackName = "ACC";
            }
            else
            {
                CarePackName = "QuateLin";
            }
            // Dalbero devices take artwork from a different assembly and ignore the edition
            // folder.
            if (brand == Brand.Dalbero)
            {
                // DPI values other than 96, 120 and 144 fall through to the 192 artwork in both
                // branches.
                if (uiDPI == 96)
                {
                    strBtn = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/96/switch_slide_btn.png";
                    strMask = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/96/switch_slide_frame.png";
                }
                else if (uiDPI == 120)
                {
                    strBtn = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/120/switch_slide_btn.png";
                    strMask = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/120/switch_slide_frame.png";
                }
                else if (uiDPI == 144)
                {
                    strBtn = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/144/switch_slide_btn.png";
                    strMask = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/144/switch_slide_frame.png";
                }
                else
                {
                    strBtn = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/192/switch_slide_btn.png";
                    strMask = "pack://application:,,,/QuateLin_ControlPanel;component/Image/F/192/switch_slide_frame.png";
                }
            }
            else
            {
                if (uiDPI == 96)
                {
                    strBtn = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/96/switch_slide_btn.png";
                    strMask = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/96/switch_slide_frame_setting.png";
                }
                else if (uiDPI == 120)
                {
                    strBtn = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/120/switch_slide_btn.png";
                    strMask = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/120/switch_slide_frame_setting.png";
                }
                else if (uiDPI == 144)
                {
                    strBtn = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/144/switch_slide_btn.png";
                    strMask = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/144/switch_slide_frame_setting.png";
                }
                else
                {
                    strBtn = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/192/switch_slide_btn.png";
                    strMask = "pack://application:,,,/ACCUIElements;component/Resource/Images/" + CarePackName + "/Alririo/192/switch_slide_frame_setting.png";
                }
            }
            // BitmapImage loads the UriSource only when it is set between BeginInit and EndInit.
            switchimage.BeginInit();
            switchimage.UriSource = new Uri(strBtn);
            switchimage.EndInit();
            SwitchButtonBackground.Source = switchimage;

            maskimage.BeginInit();
            maskimage.UriSource = new Uri(strMask);
            maskimage.EndInit();
            Mask.Source = maskimage;
            // WPF mirrors margins in a right-to-left layout, so forcing left-to-right keeps the
            // negative Left margin sliding the image left.
            this.FlowDirection = System.Windows.FlowDirection.LeftToRight;
        }

        void transitionTimer_Tick(object sender, EventArgs e)
        {
            // move is rebuilt on each tick so that Top, Right and Bottom stay zero; the State
            // setter later reuses this same field.
            move = new Thickness();
            int move_pixel = (int)SwitchButtonBackground.Margin.Left;


            switch (nextState)
            {
                case SwitchButtonState.Off:
                    move_pixel -= IncreasePixel;
                    // Example from On (0) toward Off: ticks give -2, -4 … -18, and the tenth
                    // reaches -20, where State becomes Off, Toggled fires, the margin snaps to -20
                    // and the timer stops.
                    if (move_pixel <= -20)
                    {
                        move_pixel = -20;
                        State = SwitchButtonState.Off;
                        transitionTimer.Stop();
                    }
                    else
                    {
                        SwitchButtonBackground.Source = switchimage;
                        move.Left += move_pixel;
                        SwitchButtonBackground.Margin = move;
                    }
                    break;
                case SwitchButtonState.On:
                    move_pixel += IncreasePixel;
                    // Mirror of the Off case: from -20 the margin climbs by 2 each tick until it
                    // reaches 0, then State becomes On.
                    if (move_pixel >= 0)
                    {
                        move_pixel = 0;
                        State = SwitchButtonState.On;
                        transitionTimer.Stop();
                    }
                    else
                    {
                        SwitchButtonBackground.Source = switchimage;
                        move.Left += move_pixel;
                        SwitchButtonBackground.Margin = move;
                    }
                    break;
            }
        }

        void SwitchButtonBackground_Click(object sender, MouseButtonEventArgs e)
        {
            if (islock)
            {
                return;
            }

            // State is set to Transiting before nextState is assigned; this works because the
            // timer's first Tick is dispatched only after this handler returns on the UI thread.
            switch (State)
            {
                case SwitchButtonState.On:
                    State = SwitchButtonState.Transiting;
                    nextState = SwitchButtonState.Off;
                    break;
                case SwitchButtonState.Off:
                    State = SwitchButtonState.Transiting;
                    nextState = SwitchButtonState.On;
                    break;
                // Clicks during a slide are ignored, so the direction cannot flip mid-motion.
                case SwitchButtonState.Transiting:
                    break;
            }
        }    
    }

    public delegate void ToggleEventHandler(object sender, ToggleEventArgs e);

    /// <summary>
    /// Carries the state passed to Toggled; from the setter this is only ever On or Off.
    /// </summary>
    public class ToggleEventArgs : EventArgs
    {
        private SwitchButton.SwitchButtonState currentState;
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
