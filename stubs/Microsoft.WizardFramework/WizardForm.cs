// Stand-in for WizardForm of Visual Studio's wizard framework, written from CalvaRo's calls:
// a form that shows one page at a time under a header, with Back, Next, Finish and Cancel.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WizardFramework
{
    public class WizardForm : Form
    {
        private readonly List<WizardPage> pages = new List<WizardPage>();
        private readonly Panel pageHost = new Panel { Dock = DockStyle.Fill };
        private readonly Label headlineLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private readonly PictureBox logoBox = new PictureBox { Dock = DockStyle.Right, Width = 64, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly Button backButton = new Button { Name = "backButton", Text = "< &Back" };
        private readonly Button nextButton = new Button { Name = "nextButton", Text = "&Next >" };
        private readonly Button finishButton = new Button { Name = "finishButton", Text = "&Finish" };
        private readonly Button cancelButton = new Button { Name = "cancelButton", Text = "Cancel" };
        private int currentIndex;

        public WizardForm()
        {
            this.headlineLabel.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            var header = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = Color.White };
            header.Controls.Add(this.headlineLabel);
            header.Controls.Add(this.logoBox);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { this.cancelButton, this.finishButton, this.nextButton, this.backButton });
            this.backButton.Click += (sender, e) => this.ShowPage(this.currentIndex - 1);
            this.nextButton.Click += (sender, e) => this.ShowPage(this.currentIndex + 1);
            this.finishButton.Click += (sender, e) =>
            {
                this.OnFinish();
                this.Close();
            };
            this.cancelButton.Click += (sender, e) => this.Close();
            this.CancelButton = this.cancelButton;

            this.Controls.Add(this.pageHost);
            this.Controls.Add(buttons);
            this.Controls.Add(header);
            this.ClientSize = new Size(540, 480);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// The caption of the wizard window.
        /// </summary>
        public string Title
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public void AddPage(WizardPage page)
        {
            this.pages.Add(page);
        }

        /// <summary>
        /// Shows the first page and runs the wizard until it closes.
        /// </summary>
        public void Start()
        {
            this.ShowPage(0);
            Application.Run(this);
        }

        /// <summary>
        /// Called when Finish is clicked, before the wizard closes.
        /// </summary>
        protected virtual void OnFinish()
        {
        }

        private void ShowPage(int index)
        {
            this.currentIndex = index;
            WizardPage page = this.pages[index];
            page.Dock = DockStyle.Fill;
            this.pageHost.Controls.Clear();
            this.pageHost.Controls.Add(page);
            this.headlineLabel.Text = page.Headline;
            this.logoBox.Image = page.Logo;
            this.backButton.Enabled = index > 0;
            this.nextButton.Enabled = index < this.pages.Count - 1;
            this.finishButton.Enabled = index == this.pages.Count - 1;
            page.OnActivate();
        }
    }
}
