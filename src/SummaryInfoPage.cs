/*
 * Shows a wizard review page that, on each activation, asks the shared ApplicationData for a new
 * package file name, puts it into the heading and fills a read-only text box with the file list,
 * the collected data and the program version. Toggling the checkbox writes the choice back into
 * the shared data and rebuilds the text, so the summary follows the current setting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using Microsoft.WizardFramework;

namespace CalvaRo
{
    public class SummaryInfoPage : WizardPage
    {
        #region Private Fields

        readonly ApplicationData data;
        string packageFileName;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private AutoSizeLabel summaryLabel;
        private System.Windows.Forms.TextBox summaryInfoTextBox;
        private System.Windows.Forms.CheckBox includeAppListCheckBox;
        private ToolTip includeInstalledApplicationsToolTip;

        #endregion

        #region Constructors

        public SummaryInfoPage(WizardForm wizard, ApplicationData data)
            : base(wizard)
        {
            InitializeComponent();

            this.data = data;

            Logo = CalvaRo.Properties.Resources.CompanyLogo;

            includeInstalledApplicationsToolTip.SetToolTip(
                includeAppListCheckBox,
                Strings.IncludeInstalledApplicationDataToolTipText);
        }

        #endregion

        public override bool OnActivate()
        {
            // The name is fetched on every activation rather than once in the constructor, and the
            // same value is shown in the label.
            packageFileName = data.GetNewPackageFileName();
            summaryLabel.Text =
                string.Format(CultureInfo.CurrentCulture, Strings.SummaryInfoText, packageFileName);

            // The designer width of 353 is replaced here: a 505-wide page gives a 425-wide box.
            summaryInfoTextBox.Width = Width - 80;

            summaryInfoTextBox.Text = GetSummaryInfo();

            return base.OnActivate();
        }

        private string GetSummaryInfo()
        {
            // The using block takes down the wait cursor even if collecting the data throws.
            using (new WaitCursor())
            {
                var sb = new StringBuilder();
                sb.AppendFormat(CultureInfo.CurrentCulture, Strings.SectionHeader, Strings.IncludedFilesHeader)
                    .AppendLine();
                sb.AppendLine(string.Join(Environment.NewLine, data.Files));
                sb.AppendLine();
                sb.Append(data.GetCollectedData(true));
                sb.AppendFormat(
                    CultureInfo.CurrentCulture,
                    Strings.ApplicationVersionFormat,
                    Wizard.Title,
                    Application.ProductVersion).AppendLine();

                return sb.ToString();
            }
        }

        private void includeAppListCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Rebuilding is skipped when the shared value already matches, e.g. checked true while
            // the data already holds true.
            if (data.IncludeInstalledApplicationInfo != includeAppListCheckBox.Checked)
            {
                data.IncludeInstalledApplicationInfo = includeAppListCheckBox.Checked;
                summaryInfoTextBox.Text = GetSummaryInfo();
            }
        }

        #region VS Designer

        /// <summary>
        /// The components container owns the tooltip, so disposing it releases that tooltip too.
        /// </summary>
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
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryInfoPage));
                this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
                this.summaryLabel = new AutoSizeLabel();
                this.summaryInfoTextBox = new System.Windows.Forms.TextBox();
                this.includeAppListCheckBox = new System.Windows.Forms.CheckBox();
                this.includeInstalledApplicationsToolTip = new System.Windows.Forms.ToolTip(this.components);
                this.infoPanel.SuspendLayout();
                this.tableLayoutPanel1.SuspendLayout();
                this.SuspendLayout();
                // 
                // infoPanel
                // 
                this.infoPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                this.infoPanel.Controls.Add(this.tableLayoutPanel1);
                this.infoPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                this.infoPanel.Size = new System.Drawing.Size(505, 352);
                this.infoPanel.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
                // 
                // tableLayoutPanel1
                // 
                this.tableLayoutPanel1.AutoSize = true;
                this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                this.tableLayoutPanel1.ColumnCount = 1;
                this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
                this.tableLayoutPanel1.Controls.Add(this.summaryLabel, 0, 0);
                this.tableLayoutPanel1.Controls.Add(this.summaryInfoTextBox, 0, 3);
                this.tableLayoutPanel1.Controls.Add(this.includeAppListCheckBox, 0, 1);
                this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
                this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
                this.tableLayoutPanel1.Name = "tableLayoutPanel1";
                this.tableLayoutPanel1.RowCount = 4;
                this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
                this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
                this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
                this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
                this.tableLayoutPanel1.Size = new System.Drawing.Size(505, 352);
                this.tableLayoutPanel1.TabIndex = 2;
                // 
                // summaryLabel
                // 
                this.summaryLabel.AutoSize = true;
                this.summaryLabel.Dock = System.Windows.Forms.DockStyle.Fill;
                this.summaryLabel.Location = new System.Drawing.Point(3, 0);
                this.summaryLabel.Name = "summaryLabel";
                this.summaryLabel.Size = new System.Drawing.Size(499, 39);
                this.summaryLabel.TabIndex = 0;
                this.summaryLabel.Text = resources.GetString("summaryLabel.Text");
                // 
                // summaryInfoTextBox
                // 
                this.summaryInfoTextBox.Location = new System.Drawing.Point(3, 75);
                this.summaryInfoTextBox.Multiline = true;
                this.summaryInfoTextBox.Name = "summaryInfoTextBox";
                this.summaryInfoTextBox.ReadOnly = true;
                this.summaryInfoTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
                this.summaryInfoTextBox.Size = new System.Drawing.Size(353, 274);
                this.summaryInfoTextBox.TabIndex = 2;
                // 
                // includeAppListCheckBox
                // 
                this.includeAppListCheckBox.AutoSize = true;
                this.includeAppListCheckBox.Location = new System.Drawing.Point(3, 42);
                this.includeAppListCheckBox.Name = "includeAppListCheckBox";
                this.includeAppListCheckBox.Size = new System.Drawing.Size(275, 17);
                this.includeAppListCheckBox.TabIndex = 1;
                this.includeAppListCheckBox.Text = "I&nclude a list of my installed applications and updates";
                this.includeAppListCheckBox.UseVisualStyleBackColor = true;
                this.includeAppListCheckBox.CheckedChanged += new System.EventHandler(this.includeAppListCheckBox_CheckedChanged);
                // 
                // includeInstalledApplicationsToolTip
                // 
                this.includeInstalledApplicationsToolTip.AutoPopDelay = 10000;
                this.includeInstalledApplicationsToolTip.InitialDelay = 500;
                this.includeInstalledApplicationsToolTip.ReshowDelay = 100;
                // 
                // SummaryInfoPage
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.Headline = "Review Collected Data";
                this.InfoRTBoxIcon = null;
                this.Name = "SummaryInfoPage";
                this.ShowInfoPanel = true;
                this.Size = new System.Drawing.Size(505, 352);
                this.StepTitle = "Review";
                this.infoPanel.ResumeLayout(false);
                this.infoPanel.PerformLayout();
                this.tableLayoutPanel1.ResumeLayout(false);
                this.tableLayoutPanel1.PerformLayout();
                this.ResumeLayout(false);
                this.PerformLayout();

        }

        #endregion
    }
}
