using System;
using System.Drawing;
using System.Windows.Forms;

namespace WiFiDevice
{
    /// <summary>
    /// The reconnect prompt that the network plug-ins show while their adapter is not connected. OK asks to check again;
    /// any other answer ends the test. A cancel from the manager (Cancel) closes an open prompt and stays set until
    /// ResetCancelFlag. Each ShowDialog builds its own window, so the prompt can be shown from any test thread.
    /// </summary>
    public class HintMessage
    {
        public bool bIsCancel = false;
        private readonly string m_Message;
        private string m_Title = string.Empty;
        private Form m_Form;

        public HintMessage(string message)
        {
            m_Message = message;
        }

        public void SetMessageTitle(string title)
        {
            m_Title = title ?? string.Empty;
        }

        public void ResetCancelFlag()
        {
            bIsCancel = false;
        }

        public void Cancel()
        {
            bIsCancel = true;
            Form form = m_Form;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke(new Action(() => form.DialogResult = DialogResult.Cancel));
        }

        public DialogResult ShowDialog()
        {
            using (Form form = new Form())
            {
                PictureBox icon = new PictureBox { Image = Properties.Resources.info_icon_1, Location = new Point(12, 12), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom };
                Label label = new Label { Text = m_Message, Location = new Point(56, 12), Size = new Size(300, 80) };
                Button okBtn = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, 100), Size = new Size(75, 23) };
                Button cancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(281, 100), Size = new Size(75, 23) };
                form.Text = m_Title;
                form.ClientSize = new Size(368, 135);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.TopMost = true;
                form.AcceptButton = okBtn;
                form.CancelButton = cancelBtn;
                form.Controls.AddRange(new Control[] { icon, label, okBtn, cancelBtn });
                form.Shown += (s, e) => { if (bIsCancel) form.DialogResult = DialogResult.Cancel; };
                m_Form = form;
                DialogResult result = form.ShowDialog();
                m_Form = null;
                return bIsCancel ? DialogResult.Cancel : result;
            }
        }
    }
}
