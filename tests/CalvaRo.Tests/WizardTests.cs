using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CalvaRo.Tests
{
    /// <summary>
    /// The wizard as Program builds it, used through its pages and buttons.
    /// </summary>
    [Collection("Registry")]
    public class WizardTests
    {
        private static void Click(Control form, string name)
        {
            // PerformClick raises the button's Click as a user click would; Find fails unless
            // exactly one button has this name.
            TestData.Find<Button>(form, name).PerformClick();
        }

        private static string ReviewText(Control form)
        {
            return TestData.Find<TextBox>(form, "summaryInfoTextBox").Text;
        }

        [Fact]
        public void Start_ServesTheFrameworkAndShowsTheProductPageWithExcelChosen()
        {
            // Program's handler serves the wizard framework from the resource embedded in the exe.
            var resolve = typeof(ApplicationData).Assembly.GetType("CalvaRo.Program").GetMethod("CurrentDomain_AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Static);
            // The handler is invoked with a null sender and an assembly name that carries only a
            // version, and the returned assembly must contain the WizardForm type.
            var served = (Assembly)resolve.Invoke(null, new object[] { null, new ResolveEventArgs("Microsoft.WizardFramework, Version=1.0.0.0") });
            Assert.NotNull(served.GetType("Microsoft.WizardFramework.WizardForm"));

            bool closed = false;
            TestData.RunWizard(form =>
            {
                // The handler is attached inside the steps, and the flag is checked after
                // RunWizard returns, so the test shows that the Cancel click itself closed the
                // form.
                form.FormClosed += (sender, e) => closed = true;
                Assert.Equal("Adaptive Environment Info Collector", form.Text);
                Assert.NotNull(TestData.Find<RadioButton>(form, "planningOption"));
                Assert.True(TestData.Find<RadioButton>(form, "reportingExcelOption").Checked);
                // Exactly one control may be named StartPage, and its headline must be the only
                // value in the sequence.
                Assert.Equal(new[] { "Choose an Application" }, form.Controls.Find("StartPage", true).Select(p => ((Microsoft.WizardFramework.WizardPage)p).Headline));
                Click(form, "cancelButton");
            });
            Assert.True(closed);
        }

        [Fact]
        public void ChooseApplication_ReportsForTheChosenProduct()
        {
            TestData.RunWizard(form =>
            {
                // Each tuple holds an option's control name, the trace file the review must list
                // for it, and the process heading it must show. Excel comes last, so the wizard
                // ends on its default choice.
                var expected = new[]
                {
                    Tuple.Create("reportingWordOption", "OfficeConnectWordTrace.xml", "Word processes:"),
                    Tuple.Create("reportingPowerPointOption", "OfficeConnectPowerPointTrace.xml", "PowerPoint processes:"),
                    Tuple.Create("planningOption", "AdaptivePlanningForExcel.xml", "Excel processes:"),
                    Tuple.Create("reportingExcelOption", "OfficeConnectExcelTrace.xml", "Excel processes:"),
                };
                foreach (var option in expected)
                {
                    // Each pass goes forward to the review, checks it, then goes back to the
                    // product page, so every option is checked from the same page.
                    TestData.Find<RadioButton>(form, option.Item1).PerformClick();
                    Click(form, "nextButton");
                    Assert.Contains(option.Item2, ReviewText(form));
                    Assert.Contains(option.Item3, ReviewText(form));
                    Click(form, "backButton");
                }
            });
        }

        [Fact]
        public void Review_ListsFilesThenEverySectionThenTheVersion()
        {
            TestData.RunWizard(form =>
            {
                Click(form, "nextButton");
                // The package name must contain exactly twelve digits between the prefix and .zip.
                Assert.Matches(@"AdaptiveEnvironmentInfoPackage\d{12}\.zip", TestData.Find<Label>(form, "summaryLabel").Text);
                string text = ReviewText(form);
                var sections = new[]
                {
                    "===== Included Files =====" + Environment.NewLine + Path.Combine(Path.GetTempPath(), "OfficeConnectLauncherTrace.xml"),
                    "===== System Information =====", "===== Product Information =====", "OfficeConnect version 15.1.0.0, installed per machine",
                    "===== Office Information =====", "Microsoft Excel COM add-ins for the current user", "===== User Information =====",
                    "===== Certificates =====", "Adaptive Environment Info Collector version ",
                };
                // An ordinal IndexOf gives -1 for a missing section. For example, positions [0,
                // 150, 400, …] pass only if they are already in ascending order, which proves the
                // sections appear in the listed order.
                var positions = sections.Select(s => text.IndexOf(s, StringComparison.Ordinal)).ToList();
                Assert.DoesNotContain(-1, positions);
                Assert.Equal(positions.OrderBy(p => p), positions);
            });
        }

        [Fact]
        public void IncludeInstalledApplications_AddsAndRemovesProgramsAndUpdates()
        {
            TestData.RunWizard(form =>
            {
                Click(form, "nextButton");
                var checkBox = TestData.Find<CheckBox>(form, "includeAppListCheckBox");
                // The installed-programs list is left out of the review until the box is checked.
                Assert.DoesNotContain("CalvaRo Test Program", ReviewText(form));
                checkBox.Checked = true;
                string text = ReviewText(form);
                // The machine-wide program must appear before the current user's program.
                Assert.True(text.IndexOf("CalvaRo Test Program", StringComparison.Ordinal) < text.IndexOf("CalvaRo Test User Program", StringComparison.Ordinal));
                Assert.Contains("===== Installed Updates =====", text);
                checkBox.Checked = false;
                // Unchecking the box must remove the updates section again, not only hide the
                // program names.
                Assert.DoesNotContain("Installed Updates", ReviewText(form));
            });
        }

        [Fact]
        public void Finish_WritesThePackageWithTheDetailsAndTheListedFiles()
        {
            // The trace is written under the name the default Excel option lists, so Finish should
            // copy it into the package.
            string trace = TestData.TempFile("OfficeConnectExcelTrace.xml", "<trace/>");
            string package = null;
            try
            {
                TestData.RunWizard(form =>
                {
                    Click(form, "nextButton");
                    string name = System.Text.RegularExpressions.Regex.Match(TestData.Find<Label>(form, "summaryLabel").Text, @"AdaptiveEnvironmentInfoPackage\d{12}\.zip").Value;
                    package = Path.Combine(Path.GetTempPath(), name);
                    // Deleting first ensures the package opened below is the one this run wrote.
                    File.Delete(package);
                    Click(form, "finishButton");
                    // Finish must close and dispose the form itself.
                    Assert.True(form.IsDisposed);
                });
                // System.IO.Packaging reads the zip, and part URIs start with a slash.
                using (var zip = Package.Open(package, FileMode.Open, FileAccess.Read))
                {
                    var parts = zip.GetParts().Select(p => p.Uri.ToString()).ToList();
                    Assert.Contains("/OfficeConnectExcelTrace.xml", parts);
                    // Only the prefix of the details part's name is fixed, so it is matched with
                    // StartsWith.
                    Assert.Contains(parts, p => p.StartsWith("/UserMachineDetails", StringComparison.Ordinal));
                    // Single requires exactly one details part in the package.
                    using (var reader = new StreamReader(zip.GetParts().Single(p => p.Uri.ToString().StartsWith("/UserMachineDetails", StringComparison.Ordinal)).GetStream()))
                    {
                        Assert.Contains("===== Product Information =====", reader.ReadToEnd());
                    }
                }
            }
            finally
            {
                File.Delete(trace);
                File.Delete(package);
            }
        }
    }
}
