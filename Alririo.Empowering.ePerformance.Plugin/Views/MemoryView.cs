/*
 * Shows the memory figures, an Optimize now button, two check boxes for automatic optimisation and
 * automatic informing, and a hidden upgrade suggestion. Figures and switch states arrive from the
 * MemoryPresenter through the IMemoryView setters and are marshalled to the UI thread. User
 * changes to the check boxes are written to the presenter's properties unless the change came from
 * showState. The suggestion is asked of the presenter when the presenter is assigned and again
 * whenever the page becomes visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Alririo.Empowering.ePerformance.PresenterInterfaces;
using Alririo.Empowering.ePerformance.Presenters;
using Alririo.Empowering.Shared;

namespace Alririo.Empowering.ePerformance.Plugin.Views
{
    /// <summary>
    /// The Memory page: the memory figures, "optimize now", the service's automatic optimisation
    /// and automatic inform switches, and the memory upgrade suggestion.
    /// </summary>
    public class MemoryView : PageView, IMemoryView
    {
        private MemoryPresenter memory = null;
        private Label availMemory, availPercentage, usedMemory, usedPercentage, totalMemory;
        private CheckBox autoMemOpt, autoInform;
        private Label upgradeSuggestion;

        public MemoryView()
        {
            availMemory = addFigure("availMemory", "Available memory", 0);
            availPercentage = addFigure("availPercentage", "Available", 1);
            usedMemory = addFigure("usedMemory", "Memory in use", 2);
            usedPercentage = addFigure("usedPercentage", "In use", 3);
            totalMemory = addFigure("totalMemory", "Total memory", 4);
            // Row 5 would be at y = 16 + 5 * 30 = 166, so the button takes the row between the
            // five figures and the switches in rows 6 and 7.
            addButton("optimizeNow", "Optimize now", new Point(16, 166), delegate { if (memory != null) memory.FreeMemory(true); });
            autoMemOpt = addSwitch("autoMemOpt", "Optimize memory automatically", 6, new EventHandler(autoMemOpt_CheckedChanged));
            autoInform = addSwitch("autoInform", "Tell me when this computer needs more memory", 7, new EventHandler(autoInform_CheckedChanged));
            upgradeSuggestion = new Label();
            upgradeSuggestion.Name = "upgradeSuggestion";
            upgradeSuggestion.Text = "Memory use has long been high: adding memory is suggested.";
            // 256 is the position row 8 would have, under the two switches.
            upgradeSuggestion.Location = new Point(16, 256);
            upgradeSuggestion.Size = new Size(400, 24);
            upgradeSuggestion.ForeColor = Color.DarkRed;
            upgradeSuggestion.Visible = false;
            this.Controls.Add(upgradeSuggestion);
        }

        private void autoMemOpt_CheckedChanged(object sender, EventArgs e)
        {
            // showingState is set while showState changes Checked, so presenter-driven updates are
            // not written straight back.
            if (showingState || memory == null)
                return;
            memory.AutoMemOptEnabled = autoMemOpt.Checked;
            // The box is set to the value read back from the presenter rather than the click, so
            // it ends at whatever state the presenter reports.
            SetAutoMemOptState(memory.AutoMemOptEnabled);
        }

        private void autoInform_CheckedChanged(object sender, EventArgs e)
        {
            if (showingState || memory == null)
                return;
            memory.AutoInformEnabled = autoInform.Checked;
            SetAutoInformState(memory.AutoInformEnabled);
        }

        private void showUpgradeSuggestion()
        {
            // The presenter is queried on the calling thread and only the Visible change is
            // marshalled; with no presenter the suggestion is hidden.
            bool suggested = memory != null && memory.MemoryUpgradeSuggestion();
            onUiThread(delegate { upgradeSuggestion.Visible = suggested; });
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Checked again each time the page becomes visible, so coming back to it refreshes the
            // suggestion.
            if (this.Visible)
                showUpgradeSuggestion();
        }

        #region IMemoryView Members
        public void SetAvailMemory(long availMem)
        {
            onUiThread(delegate { availMemory.Text = Common.GetSizeString(availMem, "MB", 1); });
        }
        public void SetAvailMemoryPercentage(int availMemPercentage)
        {
            onUiThread(delegate { availPercentage.Text = availMemPercentage + " %"; });
        }
        public void SetUsedMemory(long usedMem)
        {
            onUiThread(delegate { usedMemory.Text = Common.GetSizeString(usedMem, "MB", 1); });
        }
        public void SetUsedMemoryPercentage(int usedMemPercentage)
        {
            onUiThread(delegate { usedPercentage.Text = usedMemPercentage + " %"; });
        }
        public void SetTotalMemory(long totalMem)
        {
            onUiThread(delegate { totalMemory.Text = Common.GetSizeString(totalMem, "MB", 1); });
        }
        public void SetAutoMemOptState(bool state)
        {
            showState(autoMemOpt, state);
        }
        public void SetAutoInformState(bool state)
        {
            showState(autoInform, state);
        }
        public MemoryPresenter Memory
        {
            get { return memory; }
            set
            {
                memory = value;
                if (null != memory)
                {
                    memory.AttachView((IMemoryView)this);
                    // Checked right away as well, since the page may already be visible when the
                    // presenter arrives.
                    showUpgradeSuggestion();
                }
            }
        }
        #endregion
    }
}
