/*
 * Builds a fixed-size, always-on-top dialog centred on the screen that says memory use has long
 * been high and suggests adding RAM. Its single OK button closes the form, and Enter does the
 * same.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alririo.Empowering.ePerformance.PopupWindow
{
    /// <summary>
    /// Shown by the memory-check service when memory use has long been high.
    /// </summary>
    public class MemoryUpgradeForm : Form
    {
        private Label message;
        private Button okButton;

        public MemoryUpgradeForm()
        {
            this.message = new Label();
            this.okButton = new Button();
            // Layout is suspended while the controls are set up and resumed once at the end, so
            // the form lays itself out only once.
            this.SuspendLayout();
            this.message.Location = new Point(12, 12);
            this.message.Size = new Size(336, 60);
            this.message.Text = "Memory use on this computer has long been high. "
                + "Adding more memory (RAM) is suggested to keep it running quickly.";
            this.okButton.Location = new Point(136, 80);
            this.okButton.Size = new Size(88, 26);
            this.okButton.Text = "OK";
            this.okButton.Click += new EventHandler(okButton_Click);
            // Making OK the accept button lets Enter close the dialog through the same Click
            // handler.
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(360, 118);
            this.Controls.Add(this.message);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Alririo ePerformance Management - Memory upgrade suggested";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
