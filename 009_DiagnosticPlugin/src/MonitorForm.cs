using System;
using System.Windows.Forms;
using LogDebug;

namespace DiagnosticPlugin
{
    /// <summary>
    /// This allows us to receive device changed window messages in multi-threaded applications
    /// </summary>
    public partial class MonitorForm : Form
    {
        private DeviceChangeDetector _DeviceChangeObj = null;
        public MonitorForm(DeviceChangeDetector obj)
        {
            InitializeComponent();
            _DeviceChangeObj = obj;
        }

        /// <summary>
        /// Every message goes to the detector before normal handling; parsing exceptions are logged
        /// and swallowed so base.WndProc always runs.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (null != _DeviceChangeObj)
                {
                    _DeviceChangeObj.ParserWinProcMessage(ref m);
                }
            }
            catch (Exception ex)
            {
                Log.e("[MonitorForm] WndProc(): Exception => " + ex.ToString());
            }
            base.WndProc(ref m);
        }//End of WndProc

    } //End of class MonitorForm
}
