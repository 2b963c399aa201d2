/*
 * Shows a live signal-quality reading for one wireless interface as a percentage and one of six
 * bar images, refreshed every second by a timer that starts when the window first appears and
 * stops when it closes. The public constructor stores the interface GUID and the wifi client after
 * chaining to the protected one, which builds the layout; GetSignalQuality is virtual so a
 * subclass can supply readings without a real client. Pass and Fail give the verdict;
 * CancelProcess sets a flag checked in Shown and, when a handle exists, posts Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LogDebug;
using NativeWifi;

namespace WiFiDevice
{
    /// <summary>
    /// Signal Check: shows the adapter's signal strength as one of six bars images, read again every second, and asks the
    /// user to judge it. Pass gives Yes, Fail gives No, closing the window or CancelProcess gives Cancel.
    /// </summary>
    public class SignalForm : Form
    {
        private readonly Guid m_InterfaceGuid;
        private readonly WlanClient m_WlanClient;
        private readonly Bitmap[] m_Images = { Properties.Resources.SignalStrength01, Properties.Resources.SignalStrength02, Properties.Resources.SignalStrength03, Properties.Resources.SignalStrength04, Properties.Resources.SignalStrength05, Properties.Resources.SignalStrength06 };
        private PictureBox m_SignalImage;
        private Label m_SignalLabel;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and ShowSignal can touch the
        /// controls directly.
        /// </summary>
        private Timer m_Timer = new Timer { Interval = 1000 };
        private bool m_IsCancel = false;

        /// <summary>
        /// The chained constructor runs first; the GUID and client are used only once Shown calls
        /// ShowSignal and starts the timer.
        /// </summary>
        public SignalForm(string name, Guid interfaceGuid, WlanClient wlanClient) : this(name)
        {
            m_InterfaceGuid = interfaceGuid;
            m_WlanClient = wlanClient;
        }

        protected SignalForm(string name)
        {
            m_SignalImage = new PictureBox { Location = new Point(92, 12), Size = new Size(100, 100), SizeMode = PictureBoxSizeMode.Zoom };
            m_SignalLabel = new Label { Location = new Point(12, 120), Size = new Size(260, 20), TextAlign = ContentAlignment.MiddleCenter };
            Label label = new Label { Text = "Is the signal strength good?", Location = new Point(12, 145), Size = new Size(260, 20), TextAlign = ContentAlignment.MiddleCenter };
            Button passBtn = new Button { Text = "Pass", DialogResult = DialogResult.Yes, Location = new Point(68, 175), Size = new Size(68, 25) };
            Button failBtn = new Button { Text = "Fail", DialogResult = DialogResult.No, Location = new Point(148, 175), Size = new Size(68, 25) };
            Text = "Signal Check - " + name;
            ClientSize = new Size(284, 212);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.AddRange(new Control[] { m_SignalImage, m_SignalLabel, label, passBtn, failBtn });
            m_Timer.Tick += (s, e) => ShowSignal();
            Shown += SignalForm_Shown;
            FormClosed += (s, e) => m_Timer.Stop();
        }

        private void SignalForm_Shown(object sender, EventArgs e)
        {
            if (m_IsCancel)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            ShowSignal();
            m_Timer.Start();
        }

        /// <summary>
        /// Signal quality in percent (0-100) of this adapter's current connection.
        /// </summary>
        protected virtual uint GetSignalQuality()
        {
            // Returns 0 when no interface matches the GUID, which shows the lowest image.
            foreach (WlanClient.WlanInterface wlanIface in m_WlanClient.Interfaces)
            {
                if (wlanIface.InterfaceGuid == m_InterfaceGuid)
                    return wlanIface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality;
            }
            return 0;
        }

        private void ShowSignal()
        {
            uint quality = 0;
            try
            {
                // Clamped to 100 before it is shown and mapped to an image.
                quality = Math.Min(GetSignalQuality(), 100u);
            }
            catch (Exception e)
            {
                Log.e("[WiFiDevice/SignalForm] GetSignalQuality()", e);
            }
            // Maps 0-100 onto six images: 50 gives 300/100 = 3 (the fourth image), 99 gives 5, and
            // 100 gives 6, which Min caps at 5.
            m_SignalImage.Image = m_Images[Math.Min(quality * 6 / 100, 5u)];
            m_SignalLabel.Text = "Signal quality: " + quality + "%";
        }

        public void CancelProcess()
        {
            Log.d("[WiFiDevice/SignalForm] CancelProcess()");
            m_IsCancel = true;
            if (IsHandleCreated)
                BeginInvoke(new Action(() => DialogResult = DialogResult.Cancel));
        }
    }
}
