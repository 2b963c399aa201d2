/*
 * Shows a resizable window with an embedded browser that loads the address from the application
 * settings when the window first appears, and leaves the verdict to the Pass and Fail buttons,
 * whose DialogResult ends the modal dialog. A cancel can come before or after the window is shown:
 * CancelProcess sets a flag that the Shown handler checks, and posts Cancel to the form's thread
 * once a handle exists.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using LogDebug;

namespace WiFiDevice
{
    /// <summary>
    /// Browse Function Test: opens the page of the host program's setting DefaultBrowseAddress and asks the user whether
    /// it shows. Pass gives Yes, Fail gives No, closing the window or CancelProcess gives Cancel.
    /// </summary>
    public class BrowseForm : Form
    {
        private WebBrowser m_Browser;
        /// <summary>
        /// Set by CancelProcess, possibly before the handle exists; Shown then ends the dialog at
        /// once instead of navigating.
        /// </summary>
        private bool m_IsCancel = false;

        public BrowseForm(string name)
        {
            Button passBtn = new Button { Text = "Pass", DialogResult = DialogResult.Yes, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(556, 530), Size = new Size(68, 25) };
            Button failBtn = new Button { Text = "Fail", DialogResult = DialogResult.No, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(630, 530), Size = new Size(68, 25) };
            Label label = new Label { Text = "Does the web page show correctly?", Anchor = AnchorStyles.Bottom | AnchorStyles.Left, Location = new Point(12, 535), AutoSize = true };
            // Anchored on all four sides so the page area grows with the window while the buttons
            // and label stay at the bottom.
            m_Browser = new WebBrowser { Location = new Point(12, 12), Size = new Size(686, 510), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, ScriptErrorsSuppressed = true };
            Text = "Browse Function Test - " + name;
            ClientSize = new Size(710, 567);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            Controls.AddRange(new Control[] { m_Browser, label, passBtn, failBtn });
            Shown += BrowseForm_Shown;
        }

        private void BrowseForm_Shown(object sender, EventArgs e)
        {
            if (m_IsCancel)
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            string address = ConfigurationManager.AppSettings["DefaultBrowseAddress"];
            Log.d("[WiFiDevice/BrowseForm] Navigate: " + address);
            m_Browser.Navigate(address);
        }

        public void CancelProcess()
        {
            Log.d("[WiFiDevice/BrowseForm] CancelProcess()");
            m_IsCancel = true;
            // Without a handle BeginInvoke cannot be used, so the flag alone makes the Shown
            // handler close the dialog later.
            if (IsHandleCreated)
                BeginInvoke(new Action(() => DialogResult = DialogResult.Cancel));
        }
    }
}
