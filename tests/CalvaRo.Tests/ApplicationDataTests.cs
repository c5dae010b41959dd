/*
 * Checks what ApplicationData gathers and packs. It covers how extra logging switches the
 * product's registry trace level on and off and leaves an event log export, which installation
 * logs and which problem file join the file list, and how the package is built from that list.
 * Three tests build a real package and read it back through PackageParts. The Registry collection
 * keeps these tests from running in parallel with CollectionRuleTests, since both change the same
 * product key.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace CalvaRo.Tests
{
    /// <summary>
    /// Logging, installation logs and the problem file through ApplicationData, and the package rules they rest on.
    /// </summary>
    [Collection("Registry")]
    public class ApplicationDataTests
    {
        /// <summary>
        /// Creates the package and returns each part as its URI, an equals sign and its text, such
        /// as "/problem.xlsx=book", so a test can check both that a file went in and what it held.
        /// The package file is deleted in finally even when reading it fails.
        /// </summary>
        private static string[] PackageParts(ApplicationData data)
        {
            data.GetNewPackageFileName();
            string package = data.CreateDataPackage();
            try
            {
                using (var zip = Package.Open(package, FileMode.Open, FileAccess.Read))
                {
                    return zip.GetParts().Select(p => p.Uri.ToString() + "=" + new StreamReader(p.GetStream()).ReadToEnd()).ToArray();
                }
            }
            finally
            {
                File.Delete(package);
            }
        }

        [Fact]
        public void AdditionalLogging_SetsTracingAndPackagesThenDeletesTheEventLogExport()
        {
            var data = new ApplicationData { ProductComponent = ProductComponent.ReportingExcel, CollectionScenario = CollectionScenario.Other };
            string vstoLog = Path.Combine(TestData.ReportingRoot, "AI.OfficeConnect.ExcelDesigner.vsto.log");
            File.WriteAllText(vstoLog, "vsto");
            const string userKey = @"SOFTWARE\ElvaVio\OfficeConnect";

            // Starting the logging writes TraceLevel=Verbose under the user's product key.
            // Stopping removes the value rather than changing it, which is why the second read is
            // null.
            data.StartAdditionalLogging();
            Assert.Equal("Verbose", Registry.CurrentUser.OpenSubKey(userKey).GetValue("TraceLevel"));
            data.StopAdditionalLogging();
            Assert.Null(Registry.CurrentUser.OpenSubKey(userKey).GetValue("TraceLevel"));

            // Once logging stops, Files holds exactly one .evtx export, next to the VSTO log that
            // was written into the product folder beforehand.
            string export = data.Files.Single(f => f.EndsWith(".evtx", StringComparison.Ordinal));
            Assert.Contains(vstoLog, data.Files);
            var parts = PackageParts(data);
            Assert.Contains(parts, p => p.StartsWith("/" + Path.GetFileName(export) + "=", StringComparison.Ordinal));
            Assert.Contains("/AI.OfficeConnect.ExcelDesigner.vsto.log=vsto", parts);
            // After packaging, the export is inside the package but gone from disk, so creating
            // the package removes the event log export it packs.
            Assert.False(File.Exists(export));
        }

        [Fact]
        public void InstallationScenario_ListsSetupLogsAndLeavesOutAddIns()
        {
            string bundle = TestData.TempFile("CalvaRoTest OfficeConnect_202612140001.log");
            string msi = TestData.TempFile("CalvaRoTest OfficeConnect_202612140001_000_Setup.log");
            try
            {
                var data = new ApplicationData { ProductComponent = ProductComponent.ReportingExcel, CollectionScenario = CollectionScenario.Installation };
                // Assert.Equal compares order too: the bundle log, then its _000_Setup log, then
                // the updater trace in the temp folder.
                Assert.Equal(new[] { bundle, msi, Path.Combine(Path.GetTempPath(), "AdaptiveProductUpdaterTrace.xml") }, data.Files);
                string collected = data.GetCollectedData();
                Assert.Contains("===== Office Information =====", collected);
                // In the installation scenario the Office section is still collected, but the COM
                // add-in listing is left out.
                Assert.DoesNotContain("COM add-ins", collected);
            }
            finally
            {
                File.Delete(bundle);
                File.Delete(msi);
            }
        }

        [Fact]
        public void InstallationLogs_TakeTheNewestNameWithTwelveDigits()
        {
            string older = TestData.TempFile("CalvaRoTest OfficeConnect_202612140001.log");
            string newer = TestData.TempFile("CalvaRoTest OfficeConnect_202612140002.log");
            string noDigits = TestData.TempFile("CalvaRoTest OfficeConnect_abcdefghijklmn.log");
            File.SetLastWriteTime(older, DateTime.Now.AddHours(-2));
            File.SetLastWriteTime(newer, DateTime.Now.AddHours(-1));
            try
            {
                var data = new ApplicationData { ProductComponent = ProductComponent.ReportingWord };
                // The file with letters in place of the twelve digits is written last and so is
                // the newest, yet the log from an hour ago is taken. A name needs twelve digits,
                // and among those the later write time beats the one from two hours ago.
                Assert.Equal(new[] { newer, Path.Combine(Path.GetTempPath(), "AdaptiveProductUpdaterTrace.xml") }, data.GetInstallationLogFiles());
                data.ProductComponent = ProductComponent.PlanningExcel;
                // For the planning component the OfficeConnect logs do not count, which leaves a
                // single entry.
                Assert.Single(data.GetInstallationLogFiles());
            }
            finally
            {
                File.Delete(older);
                File.Delete(newer);
                File.Delete(noDigits);
            }
        }

        [Fact]
        public void IncludedProblemFile_JoinsFilesAndPackageOnlyWhenItExists()
        {
            var data = new ApplicationData { IncludedProblemFilePath = Path.Combine(TestData.Root, "missing.txt") };
            // A path to a file that does not exist is not kept, so the property reads back as
            // null.
            Assert.Null(data.IncludedProblemFilePath);

            string problemFile = Path.Combine(TestData.Root, "problem.xlsx");
            File.WriteAllText(problemFile, "book");
            data.IncludedProblemFilePath = problemFile;
            // An existing file joins Files and reaches the package as a part named after the file,
            // holding its content.
            Assert.Contains(problemFile, data.Files);
            Assert.Contains("/problem.xlsx=book", PackageParts(data));
        }

        [Fact]
        public void CreateDataPackage_KeepsTheFirstOfSameNamedFiles()
        {
            string trace = TestData.TempFile("OfficeConnectExcelTrace.xml", "first");
            string sameName = Path.Combine(TestData.Root, "OfficeConnectExcelTrace.xml");
            File.WriteAllText(sameName, "second");
            try
            {
                var data = new ApplicationData { IncludedProblemFilePath = sameName };
                var parts = PackageParts(data);
                // Two files named OfficeConnectExcelTrace.xml reach the list: the trace in the
                // temp folder holding "first" and the problem file holding "second". Only one part
                // of that name is packed, and it holds "first".
                Assert.Equal(new[] { "/OfficeConnectExcelTrace.xml=first" }, parts.Where(p => p.StartsWith("/OfficeConnectExcelTrace.xml", StringComparison.Ordinal)));
                // The name clash does not stop the rest of the package, because the machine
                // details part is still there.
                Assert.Contains(parts, p => p.StartsWith("/UserMachineDetails", StringComparison.Ordinal));
            }
            finally
            {
                File.Delete(trace);
            }
        }
    }
}
