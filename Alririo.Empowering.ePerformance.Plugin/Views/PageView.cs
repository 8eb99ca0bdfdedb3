using System;
using System.Drawing;
using System.Windows.Forms;

namespace Alririo.Empowering.ePerformance.Plugin.Views
{
    /// <summary>
    /// A page of the app page. The presenters call its setters from worker threads too, so every
    /// change of a control goes through onUiThread.
    /// </summary>
    public class PageView : UserControl
    {
        /// <summary>Set while a state from the presenter is shown, so that it is not written back.</summary>
        protected bool showingState = false;

        public PageView()
        {
            // The handle is made now, on the UI thread, so that setters from other threads can be
            // marshalled to it even before the page is first shown.
            this.CreateHandle();
            this.BackColor = Color.White;
        }

        public Control ControlObject
        {
            get { return this; }
        }

        protected void onUiThread(MethodInvoker change)
        {
            if (this.InvokeRequired)
                this.BeginInvoke(change);
            else
                change();
        }

        protected void showState(CheckBox check, bool state)
        {
            onUiThread(delegate
            {
                showingState = true;
                check.Checked = state;
                showingState = false;
            });
        }

        /// <summary>Adds a caption and a value label in the given row and returns the value label.</summary>
        protected Label addFigure(string name, string caption, int row)
        {
            Label captionLabel = new Label();
            captionLabel.Text = caption;
            captionLabel.Location = new Point(16, 16 + row * 30);
            captionLabel.Size = new Size(220, 24);
            Label value = new Label();
            value.Name = name;
            value.Text = "---";
            value.Location = new Point(240, 16 + row * 30);
            value.Size = new Size(90, 24);
            this.Controls.Add(captionLabel);
            this.Controls.Add(value);
            return value;
        }

        protected Button addButton(string name, string text, Point location, EventHandler click)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Location = location;
            button.Size = new Size(140, 26);
            button.Click += click;
            this.Controls.Add(button);
            return button;
        }

        protected CheckBox addSwitch(string name, string text, int row, EventHandler changed)
        {
            CheckBox check = new CheckBox();
            check.Name = name;
            check.Text = text;
            check.Location = new Point(16, 16 + row * 30);
            check.Size = new Size(400, 24);
            check.CheckedChanged += changed;
            this.Controls.Add(check);
            return check;
        }
    }
}
