/*
 * Wizard page that stores the product component the user picks into the ApplicationData object
 * shared with the wizard.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WizardFramework;

namespace CalvaRo
{
    public partial class ProductSelectionPage : WizardPage
    {
        private readonly ApplicationData data;

        public ProductSelectionPage(WizardForm wizard, ApplicationData data)
            : base(wizard)
        {
            this.InitializeComponent();
            this.data = data;
            this.Logo = Properties.Resources.CompanyLogo;
        }

        /// <summary>
        /// All four radio buttons share this handler, and a switch fires it for both the cleared
        /// and the newly checked button. Each run reads the current states, so the last call leaves
        /// the checked option. The designer's initial Excel check happens before the handler is
        /// attached, so it does not set the component.
        /// </summary>
        private void option_CheckedChanged(object sender, EventArgs e)
        {
            if (this.reportingExcelOption.Checked)
            {
                this.data.ProductComponent = ProductComponent.ReportingExcel;
            }
            else if (this.reportingWordOption.Checked)
            {
                this.data.ProductComponent = ProductComponent.ReportingWord;
            }
            else if (this.reportingPowerPointOption.Checked)
            {
                this.data.ProductComponent = ProductComponent.ReportingPowerPoint;
            }
            else if (this.planningOption.Checked)
            {
                this.data.ProductComponent = ProductComponent.PlanningExcel;
            }
        }
    }
}
