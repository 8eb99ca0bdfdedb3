/*
 * Stand-ins for the Empowering framework's widget controls: a borderless widget form, its picture
 * box and its button.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Alririo.Empowering.Windows.Forms
{
    /// <summary>
    /// A borderless form with a close button. The controls a widget lists in lstOtherObject are put
    /// on the form behind the widget's own children when it loads; pressing the mouse on the form
    /// or on them drags the widget.
    /// </summary>
    public class BaseWidget : Form
    {
        protected Button buttonClose;
        protected ArrayList lstOtherObject = new ArrayList();
        private Point dragFrom = Point.Empty;

        public BaseWidget()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.buttonClose = new Button();
            this.buttonClose.Size = new Size(20, 20);
            this.buttonClose.FlatStyle = FlatStyle.Flat;
            this.buttonClose.Text = "x";
            this.buttonClose.Click += delegate { this.Close(); };
            this.Controls.Add(this.buttonClose);
            hookDrag(this);
        }

        protected override void OnLoad(EventArgs e)
        {
            for (int i = lstOtherObject.Count - 1; i >= 0; i--)
            {
                Control other = (Control)lstOtherObject[i];
                if (!this.Controls.Contains(other))
                {
                    this.Controls.Add(other);
                    hookDrag(other);
                }
                other.SendToBack();
            }
            base.OnLoad(e);
        }

        /// <summary>Repaints the widget now.</summary>
        public void OnPaint()
        {
            this.Refresh();
        }

        private void hookDrag(Control control)
        {
            control.MouseDown += delegate(object sender, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                    dragFrom = Control.MousePosition;
            };
            control.MouseMove += delegate(object sender, MouseEventArgs e)
            {
                if (dragFrom == Point.Empty)
                    return;
                Point now = Control.MousePosition;
                this.Location = new Point(this.Location.X + now.X - dragFrom.X, this.Location.Y + now.Y - dragFrom.Y);
                dragFrom = now;
            };
            control.MouseUp += delegate { dragFrom = Point.Empty; };
        }
    }

    public class PictureBox : System.Windows.Forms.PictureBox
    {
    }
}

namespace Alririo.Empowering.Shared.UI
{
    public class WidgetButton : Button
    {
    }
}
