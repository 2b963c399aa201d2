/*
 * Defines an empty form that holds only a component container and a title, with no controls or
 * handlers of its own.
 */
using System.Windows.Forms;
using System.Management;
using System.Security.Permissions;
using Microsoft.Win32;

namespace RAM_TEST
{
    public class Form1 : Form
    {
        private System.ComponentModel.IContainer components = null;

        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "Form1";
        }
    }
}
