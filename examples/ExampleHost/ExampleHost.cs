/*
 * An example host for the plug-in, in the Empowering framework's place: its window is titled
 * "Alririo Empowering Technology". It shows the plug-in's name, version, images and tooltip (read
 * again on OnUpdateApp), its function buttons and page, its widget when it has the WIDGET feature,
 * and its page again when the widget posts WM_ETFLAUNCH with the plug-in's ID.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.Plugin;
using Alririo.Empowering.Framework.Interface;

namespace Alririo.Empowering.Examples
{
    public class ExampleHost : Form
    {
        /// <summary>
        /// This is the window message WndProc listens for; its WParam carries the ID of the plug-in
        /// whose page should be brought back.
        /// </summary>
        private const int WM_ETFLAUNCH = 0x903;
        private readonly IPlugin plugin;
        private readonly PictureBox icon = new PictureBox();
        private readonly Label tooltip = new Label();

        public ExampleHost(IPlugin plugin)
        {
            this.plugin = plugin;
            this.Text = "Alririo Empowering Technology";
            this.ClientSize = new Size(640, 440);
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(0, 150);

            FlowLayoutPanel header = new FlowLayoutPanel();
            header.Dock = DockStyle.Top;
            header.Height = 60;
            icon.Image = plugin.AppIcon;
            icon.Size = new Size(48, 48);
            icon.Cursor = plugin.AppDNDCursor;
            // Hovering swaps in the first hover image and leaving restores AppIcon, so
            // AppHoverImage needs at least one element or the index throws.
            icon.MouseEnter += delegate { icon.Image = plugin.AppHoverImage[0]; };
            icon.MouseLeave += delegate { icon.Image = plugin.AppIcon; };
            header.Controls.Add(icon);
            // The box takes its size from the image, so AppHoverTextImage must not be null.
            header.Controls.Add(new PictureBox { Image = plugin.AppHoverTextImage, Size = plugin.AppHoverTextImage.Size });
            // Only the first entry of Version is shown under the name.
            header.Controls.Add(new Label { Text = plugin.AppName + "\n" + plugin.Version[0], Size = new Size(240, 40) });
            Button help = new Button { Text = "Help", Size = new Size(60, 26) };
            help.Click += delegate { plugin.LaunchHelp(); };
            header.Controls.Add(help);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Left;
            buttons.Width = 190;
            buttons.Controls.Add(new PictureBox { Image = plugin.AppFormImage, Size = plugin.AppFormImage.Size });
            buttons.Controls.Add(new PictureBox { Image = plugin.AppFormTextImage, Size = plugin.AppFormTextImage.Size });
            foreach (Control button in plugin.AppFuncBtns)
                buttons.Controls.Add(button);

            tooltip.Dock = DockStyle.Bottom;
            tooltip.Text = plugin.Tooltip;
            // The tooltip is read again each time the plug-in raises OnUpdateApp; the handler is
            // never removed.
            plugin.OnUpdateApp += delegate { tooltip.Text = plugin.Tooltip; };

            // WinForms docks controls in reverse order of adding, so header and tooltip take the
            // top and bottom edges first, buttons take the left of what remains, and the page
            // fills the rest.
            plugin.AppPage.Dock = DockStyle.Fill;
            this.Controls.Add(plugin.AppPage);
            this.Controls.Add(buttons);
            this.Controls.Add(header);
            this.Controls.Add(tooltip);
            plugin.ShowPage();
            // The widget is shown only when the plug-in lists the WIDGET feature; the page is
            // always shown first.
            if (plugin.AppFeatures.Contains(AppFeature.WIDGET))
                plugin.ShowWidget();
        }

        protected override void WndProc(ref Message m)
        {
            // A launch message for another plug-in ID is ignored here, and every message, matched
            // or not, still goes on to the base handler.
            if (m.Msg == WM_ETFLAUNCH && m.WParam.ToInt32() == plugin.ID)
            {
                plugin.ShowPage();
                this.Activate();
                this.BringToFront();
            }
            base.WndProc(ref m);
        }

        [STAThread]
        static void Main()
        {
            // The message loop runs until the host window closes.
            Application.Run(new ExampleHost(new ePerformancePlugin()));
        }
    }
}
