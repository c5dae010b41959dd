using Microsoft.WizardFramework;

namespace CalvaRo
{
    /// <summary>
    /// The collector wizard: the product page, then the summary page; Finish writes the package.
    /// </summary>
    public class CollectorWizardForm : WizardForm
    {
        private readonly ApplicationData data = new ApplicationData();

        public CollectorWizardForm()
        {
            this.Title = "Adaptive Environment Info Collector";
            this.AddPage(new ProductSelectionPage(this, this.data));
            this.AddPage(new SummaryInfoPage(this, this.data));
        }

        protected override void OnFinish()
        {
            this.data.CreateDataPackage();
        }
    }
}
