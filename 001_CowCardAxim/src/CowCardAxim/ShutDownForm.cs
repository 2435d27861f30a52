/*
 * Shows a fixed shutdown notice while communications finish; with its control box removed the user
 * cannot close it, so the code that shows it must.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CowCardAxim
{
    public class ShutDownForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label label1;

        public ShutDownForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 64);
            this.label1.Text = "Shutting down now, waiting for communications to finish! ";
            // 
            // ShutDownForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(202, 96);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "ShutDownForm";
            this.Text = "Closing!";
            this.Load += new System.EventHandler(this.ShutDownForm_Load);
            this.ResumeLayout(false);

        }

        private void ShutDownForm_Load(object sender, EventArgs e)
        {

        }
    }
}
