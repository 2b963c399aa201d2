namespace EthernetDevice
{
    partial class DownloadHugeFileForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadHugeFileForm));
            this.FailBtn = new System.Windows.Forms.Button();
            this.PassBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.LabelDownload = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // FailBtn
            // 
            this.FailBtn.DialogResult = System.Windows.Forms.DialogResult.No;
            this.FailBtn.Location = new System.Drawing.Point(191, 215);
            this.FailBtn.Name = "FailBtn";
            this.FailBtn.Size = new System.Drawing.Size(68, 25);
            this.FailBtn.TabIndex = 17;
            this.FailBtn.Text = "Fail";
            this.FailBtn.UseVisualStyleBackColor = true;
            // 
            // PassBtn
            // 
            this.PassBtn.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.PassBtn.Enabled = false;
            this.PassBtn.Location = new System.Drawing.Point(118, 215);
            this.PassBtn.Name = "PassBtn";
            this.PassBtn.Size = new System.Drawing.Size(68, 25);
            this.PassBtn.TabIndex = 16;
            this.PassBtn.Text = "Pass";
            this.PassBtn.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.LabelDownload);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(260, 130);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Test Information";
            // 
            // LabelDownload
            // 
            this.LabelDownload.AutoSize = true;
            this.LabelDownload.Location = new System.Drawing.Point(6, 17);
            this.LabelDownload.MaximumSize = new System.Drawing.Size(250, 0);
            this.LabelDownload.Name = "LabelDownload";
            this.LabelDownload.Size = new System.Drawing.Size(246, 105);
            this.LabelDownload.TabIndex = 12;
            this.LabelDownload.Text = resources.GetString("LabelDownload.Text");
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(52, 169);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(170, 18);
            this.progressBar.TabIndex = 20;
            // 
            // DownloadHugeFileForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.FailBtn);
            this.Controls.Add(this.PassBtn);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadHugeFileForm";
            this.ShowIcon = false;
            this.Text = "Download Huge File Test";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button FailBtn;
        private System.Windows.Forms.Button PassBtn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label LabelDownload;
        private System.Windows.Forms.ProgressBar progressBar;
    }
}
