// Stand-in for WizardPage of Visual Studio's wizard framework, written from CalvaRo's calls:
// a page with a headline, a logo and an info panel that holds the page's controls and info text.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WizardFramework
{
    public class WizardPage : UserControl
    {
        protected Panel infoPanel;

        private readonly Label infoLabel = new Label { Dock = DockStyle.Top, AutoSize = true };

        public WizardPage(WizardForm wizard)
        {
            this.Wizard = wizard;
            this.infoPanel = new Panel { Dock = DockStyle.Fill };
            this.infoPanel.Controls.Add(this.infoLabel);
            this.Controls.Add(this.infoPanel);
        }

        public WizardForm Wizard { get; }

        public Image Logo { get; set; }

        public string Headline { get; set; }

        public string Id { get; set; }

        public string StepTitle { get; set; }

        public string InfoRTBoxText
        {
            get { return this.infoLabel.Text; }
            set { this.infoLabel.Text = value; }
        }

        public Image InfoRTBoxIcon
        {
            get { return this.infoLabel.Image; }
            set { this.infoLabel.Image = value; }
        }

        public bool ShowInfoPanel
        {
            get { return this.infoPanel.Visible; }
            set { this.infoPanel.Visible = value; }
        }

        /// <summary>
        /// Called each time the page is shown.
        /// </summary>
        public virtual bool OnActivate()
        {
            return true;
        }
    }
}
