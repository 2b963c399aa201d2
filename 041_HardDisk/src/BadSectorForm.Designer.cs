namespace HardDisk
{
    partial class BadSectorForm
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox ConsloeGroup;

        /// <summary>
        /// 清除所有使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所必須的方法。
        /// 請勿使用程式碼編輯器修改此方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.ConsloeGroup = new System.Windows.Forms.GroupBox();
            this.SuspendLayout();
            // 
            // ConsloeGroup
            // 
            this.ConsloeGroup.Location = new System.Drawing.Point(12, 23);
            this.ConsloeGroup.Name = "ConsloeGroup";
            this.ConsloeGroup.Size = new System.Drawing.Size(558, 518);
            this.ConsloeGroup.TabIndex = 1;
            this.ConsloeGroup.TabStop = false;
            // 
            // BadSectorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(582, 553);
            this.ControlBox = false;
            this.Controls.Add(this.ConsloeGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BadSectorForm";
            this.Text = "Bad Sector check";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
