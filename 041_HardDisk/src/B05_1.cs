#define BADSECTORCHECK

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Diagnostics;
using LogDebug;
using DiagnosticEvent;

namespace HardDisk
{
    public class CHKDSKConsole : Panel
    {
        private BadSectorForm m_BadSectorForm;
        private List<HDDPartition> m_PartitionHDDList;
        public HDDPartition m_CurrentHDD;
        private int m_PartitionIndex;
        private bool m_IsGetResult;
        private bool m_IsWinPE;
        public RichTextBox RTB = new RichTextBox();
        private string m_CurrentStatusResult = "";
        private string m_BadSectorSize = string.Empty;
        public CHKDSKConsole(GroupBox Parent, BadSectorForm badSectorForm, HDDStorage hdd, bool isWinPE)
        {
            m_IsWinPE = isWinPE;
            m_BadSectorForm = badSectorForm;
            m_PartitionHDDList = hdd.m_PartitionHDDList;

            RTB.ContextMenuStrip = new ContextMenuStrip();
            RTB.ContextMenuStrip.ShowImageMargin = false;

            string[] Menu = { "Cut", "Copy", "Paste" };
            for (int i = 0; i <= Menu.Length - 1; i++)
            {
                RTB.ContextMenuStrip.Items.Add(Menu[i]);
                RTB.ContextMenuStrip.Items[i].Click += new EventHandler(this.MI_Click);
            }

            RTB.Parent = this;
            RTB.BringToFront();
            RTB.Dock = DockStyle.Fill;

            this.Parent = Parent;
        }

        public void MI_Click(object sender, EventArgs e)
        {
            switch (((ToolStripMenuItem)sender).Text)
            {
                case "Cut":
                    RTB.Cut();
                    break;
                case "Copy":
                    RTB.Copy();
                    break;
                case "Paste":
                    RTB.Paste();
                    break;
                default:
                    break;
            }
        }

        public string GetCurrentStatus()
        {
            string strResult = string.Empty;
            bool acquiredLock = false;
            try
            {
                System.Threading.Monitor.Enter(this.m_CurrentStatusResult, ref acquiredLock);
                strResult = this.m_CurrentStatusResult;
            }
            finally
            {
                if (acquiredLock) System.Threading.Monitor.Exit(this.m_CurrentStatusResult);
            }
            return strResult;
        }

        public void Cancel()
        {
            foreach (HDDPartition hdd in m_PartitionHDDList)
            {
                if (hdd.m_IsBSStart == true)
                {
                    hdd.m_BSProcess.CancelOutputRead();
                    hdd.m_BSProcess.OutputDataReceived -= P_OutputDataReceived;
                    hdd.m_BSProcess.Exited -= P_Exited;
                    hdd.m_BSProcess.Kill();
                    hdd.m_BSProcess.Close();
                    hdd.m_IsBSStart = false;
                }
            }            
            m_BadSectorForm.DialogResult = DialogResult.Cancel;
        }

        public void StartBadSector(int index)
        {
            if (m_PartitionHDDList.Count == 0)
            {
                m_BadSectorForm.DialogResult = DialogResult.Ignore;
                return;
            }

            m_CurrentHDD = m_PartitionHDDList[index];

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "chkdsk.exe";
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            if(m_IsWinPE == true)
                info.Arguments = m_CurrentHDD.m_PartitionLetter + " /r";
            else
                info.Arguments = m_CurrentHDD.m_PartitionLetter + " /c";

            m_CurrentStatusResult += System.Environment.NewLine + "Scan " + m_CurrentHDD.m_PartitionLetter + " finish." + System.Environment.NewLine;

            m_CurrentHDD.m_BSProcess = new Process();
            m_CurrentHDD.m_BSProcess.StartInfo = info;
            m_CurrentHDD.m_BSProcess.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
            m_CurrentHDD.m_BSProcess.EnableRaisingEvents = true;
            m_CurrentHDD.m_BSProcess.Exited += new EventHandler(P_Exited);
            m_CurrentHDD.m_BSProcess.Start();
            m_CurrentHDD.m_IsBSStart = true;
            m_CurrentHDD.m_BSProcess.BeginOutputReadLine();
        }

        private void P_Exited(object sender, EventArgs e)
        {
            try
            {
                m_CurrentHDD.m_BSProcess.WaitForExit();
                m_CurrentHDD.m_Result = m_CurrentHDD.m_BSProcess.ExitCode;

                m_CurrentHDD.m_BSProcess.CancelOutputRead();
                m_CurrentHDD.m_BSProcess.OutputDataReceived -= P_OutputDataReceived;

                m_CurrentHDD.m_IsBSStart = false;

                if (m_CurrentHDD.m_Result == 0)
                {
                    m_BadSectorForm.SendProgressEvent((100 / m_PartitionHDDList.Count) * m_PartitionIndex, string.Empty, TestProgressEventArgs.TestStatus.Testing);
                }
                else
                {
                    if (m_CurrentHDD.m_Result == -1)
                    {
                        Log.i("HDD Bad Sector check was cancel");
                        m_BadSectorForm.DialogResult = DialogResult.Cancel;
                        return;
                    }
                    else
                    {
                        Log.i("HDD Bad Sector test reseult is failed device name = " + m_CurrentHDD.m_PartitionLetter + " , error code = " + m_CurrentHDD.m_Result);
                    }

                    if (m_BadSectorSize != string.Empty && m_BadSectorSize != "0")
                    {
                        Log.i("HDD Bad Sector test reseult is failed device name = " + m_CurrentHDD.m_PartitionLetter + " , error code = " + m_CurrentHDD.m_Result);
                        m_BadSectorForm.DialogResult = DialogResult.No;
                        return;
                    }
                    else
                    {
                        m_CurrentHDD.m_Result = 0;
                        m_BadSectorForm.SendProgressEvent((100 / m_PartitionHDDList.Count) * m_PartitionIndex, string.Empty, TestProgressEventArgs.TestStatus.Testing);
                        Log.i("CHKDSK : exit code is not 0 but no bad sector found");
                    }
                }

                m_PartitionIndex++;

                if (m_PartitionIndex == m_PartitionHDDList.Count)
                {
                    int testReult = 0;
                    foreach (HDDPartition hdd in m_PartitionHDDList)
                    {
                        testReult += hdd.m_Result;
                    }

                    if (testReult == 0)
                        m_BadSectorForm.DialogResult = DialogResult.Yes;
                    else
                        return;
                }
                else
                {
                    StartBadSector(m_PartitionIndex);
                }
            }
            catch (Exception Ex)
            {
                Log.e("HDD Bad sector CHKDSK exit failed : " + Ex.Message);
            }
        }

        internal delegate void UpdateRTB(Color SelectionColor, string Text);
        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {

            if (this != null)
            {
                this.Invoke(new UpdateRTB(UpdateRTBMethod), Color.Red, e.Data);
            }
        }

        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e == null || e.Data == null) return;

            try
            {
                if (this != null)
                {
                    this.Invoke(new UpdateRTB(UpdateRTBMethod), Color.Green, e.Data);
                }
            }
            catch(Exception Ex)
            {
                Log.e("HDD Bad sector CHKDSK P_OutputDataReceived failed : " + Ex.Message);
            }       
        }

        public void UpdateRTBMethod(Color SelectionColor, String Text)
        {            
            if (Text == null) return;
            try
            {
                bool acquiredLock = false;
                try
                {
                    System.Threading.Monitor.Enter(this.m_CurrentStatusResult, ref acquiredLock);
                    
                    if (Text.Contains("KB total disk space"))
                    {
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                    }
                    if (Text.Contains("KB in bad sectors"))
                    {
                        string[] strArray = Text.Split(' ');

                        for (int i = 0; i < strArray.Length; i++)
                        {
                            if (strArray[i] == "KB")
                            {
                                Log.i("CHKDSKConsole strArray[i] = " + strArray[i]);
                                m_BadSectorSize = strArray[i - 1];
                                break;
                            }
                        }
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                        Log.i("CHKDSKConsole: found " + Text + " m_BadSectorSize = " + m_BadSectorSize);
                    }
                    if (Text.Contains("KB in use by the system"))
                    {
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                    }
                    if (Text.Contains("KB occupied by the log file"))
                    {
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                    }
                    if (Text.Contains("KB available on disk"))
                    {
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                    }
                    if (Text.Contains("bytes in each allocation unit"))
                    {
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                    }
                    if (Text.Contains("total allocation units on disk"))
                    {
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                    }
                    if (Text.Contains("allocation units available on disk"))
                    {
                        m_CurrentStatusResult += Text.Trim() + System.Environment.NewLine;
                    }

                    RTB.SelectionColor = SelectionColor;
                    RTB.SelectedText = Text + System.Environment.NewLine;
                    RTB.ScrollToCaret();
                }
                finally
                {
                    // Ensure that the lock is released.
                    if (acquiredLock) System.Threading.Monitor.Exit(this.m_CurrentStatusResult);
                }
            }
            catch(Exception Ex)
            {
                Log.e("HDD Bad sector CHKDSK UpdateRTBMethod failed : " + Ex.Message);
            }         
        }
    }

    public partial class BadSectorForm : Form
    {
        CHKDSKConsole m_Console;
        TestProgressEventHandler m_TestProgressEvent;
        HDDStorage m_Hdd;
        bool m_IsWinPE;
        public ADCommonType.ExecutionTime Etime;

        private string m_DeviceName = string.Empty;
        private string m_DeviceCaption = string.Empty;
        private string m_DriveNumber = string.Empty;

        public BadSectorForm(TestProgressEventHandler eventHandler, HDDStorage hdd, bool isWinPE)
        {
            InitializeComponent();

            m_TestProgressEvent = eventHandler;
            ConsloeGroup.Text = hdd.m_Caption;
            m_DeviceName = hdd.m_DeviceTypeForMulitDevice;
            m_DeviceCaption = hdd.m_Name;
            m_DriveNumber = hdd.m_DriveNumber;
            m_Hdd = hdd;
            m_IsWinPE = isWinPE;
        }

        ~BadSectorForm()
        {
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.ClientSize = new System.Drawing.Size(this.FontHeight * 40, this.ClientSize.Height);

            m_Console = new CHKDSKConsole(this.ConsloeGroup, this, m_Hdd, m_IsWinPE);
            m_Console.Parent = ConsloeGroup;
            m_Console.Dock = DockStyle.Fill;
#if BADSECTORCHECK
            Start();
#endif
        }

        public void SafeClose()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(SafeClose));
                return;
            }
            Close();
        }

        private void Start()
        {
            Etime = new ADCommonType.ExecutionTime();

            this.ControlBox = false;

            SendProgressEvent((float)0, string.Empty, TestProgressEventArgs.TestStatus.Testing);
            m_Console.StartBadSector(0);
        }

        public string GetCurrentStatus()
        {
            return (m_Console.GetCurrentStatus());
        }

        public void SendProgressEvent(float percentage, string log, TestProgressEventArgs.TestStatus testResult)
        {
            if (m_TestProgressEvent != null)
            {
                Etime.m_EndTime = DateTime.Now;

                m_TestProgressEvent(this, new TestProgressEventArgs(
                    "HardDisk",
                    m_DeviceName,
                    m_DeviceCaption,
                    "Bad Sector Check",
                    percentage,
                    m_DeviceName,
                    log,
                    testResult,
                    this.Etime,
                    true
                   )
               );
            }
        }

        public void Cancel()
        {
            m_Console.Cancel();
        }
    }
}
