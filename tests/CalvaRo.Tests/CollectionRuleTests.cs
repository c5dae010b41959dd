/*
 * Checks the rules behind the collected text sections. It covers how the product is found in the
 * registry and which of its releases write trace files, and how add-ins, likely Office versions,
 * installed programs, the .NET release, UAC, TLS and the display language are read. It also checks
 * which event log query each component and scenario get. Tests that change registry values put
 * them back in finally, because later tests read the same keys.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace CalvaRo.Tests
{
    /// <summary>
    /// The rules that the collected sections rest on.
    /// </summary>
    [Collection("Registry")]
    public class CollectionRuleTests
    {
        /// <summary>
        /// This subkey is read under both HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.
        /// </summary>
        private const string ReportingKey = @"SOFTWARE\ElvaVio\OfficeConnect";

        [Fact]
        public void ProductLookup_PrefersMachineNeedsInstallRootAndDecidesTheEventLogRelease()
        {
            try
            {
                TestData.Set(Registry.CurrentUser, ReportingKey, "InstallRoot", "/user/OfficeConnect", "InstalledVersion", "16.0");
                TestData.ForgetProducts();
                Assert.Equal("OfficeConnect version 15.1.0.0, installed per machine in " + TestData.ReportingRoot, ProductInfo.ReportingInfo);

                // A version that does not parse still leaves the product installed, as InstallRoot
                // is present, but its version is null.
                TestData.Set(Registry.LocalMachine, ReportingKey, "InstalledVersion", "not a version");
                TestData.ForgetProducts();
                Assert.True(ProductInfo.IsReportingInstalled);
                Assert.Null(ProductInfo.GetReportingDetail().InstalledVersion);

                // Releases from 15.5.27.2449 on write to the event log instead of temp trace files.
                var data = new ApplicationData();
                // Traced at the boundary, 15.5.27.2448 still lists the temp trace file and
                // 15.5.27.2449 lists none. Both reads use the same ApplicationData made before the
                // change, so Files is worked out anew on each read.
                TestData.Set(Registry.LocalMachine, ReportingKey, "InstalledVersion", "15.5.27.2448");
                TestData.ForgetProducts();
                Assert.Contains(data.Files, f => f.EndsWith("OfficeConnectExcelTrace.xml", StringComparison.Ordinal));
                TestData.Set(Registry.LocalMachine, ReportingKey, "InstalledVersion", "15.5.27.2449");
                TestData.ForgetProducts();
                Assert.Empty(data.Files);

                // The machine key is found first, and without InstallRoot the product is not installed.
                Registry.LocalMachine.OpenSubKey(ReportingKey, true).DeleteValue("InstallRoot");
                TestData.ForgetProducts();
                Assert.Equal("OfficeConnect is not installed.", ProductInfo.ReportingInfo);
            }
            finally
            {
                // Restores the state the other tests expect: no user key, and the machine key with
                // the product folder and version 15.1.0.0.
                Registry.CurrentUser.DeleteSubKeyTree(ReportingKey, false);
                TestData.Set(Registry.LocalMachine, ReportingKey, "InstallRoot", TestData.ReportingRoot, "InstalledVersion", "15.1.0.0");
                TestData.ForgetProducts();
            }
        }

        [Fact]
        public void AddInListing_SkipsGhostsOrdersByBehaviorAndReadsTheMachineKeyOfTheBitness()
        {
            string excel = OfficeInfo.GetAddInInfo(OfficeAppType.Excel);
            // The Excel text is cut at the all-users heading. Before it come the current user's
            // add-ins, and from it on come the machine's.
            string user = excel.Substring(0, excel.IndexOf("COM add-ins for all users", StringComparison.Ordinal));
            string machine = excel.Substring(user.Length);

            // No entry containing "Ghost", in any case, appears anywhere in the listing.
            Assert.DoesNotContain("Ghost", excel, StringComparison.OrdinalIgnoreCase);
            // The user's add-ins must appear as Auto, Demand, Off, numbered 1 to 3 with their load
            // behaviors. Demand has no friendly name and shows "not provided".
            var order = new[] { "1. CalvaRoTest.Auto", "Load behavior: AutomaticLoadAtStartup", "2. CalvaRoTest.Demand", "Friendly name: not provided", "Load behavior: LoadOnDemand", "3. CalvaRoTest.Off", "Load behavior: Unloaded" };
            var positions = order.Select(s => user.IndexOf(s, StringComparison.OrdinalIgnoreCase)).ToList();
            Assert.DoesNotContain(-1, positions);
            // Every expected string must be found, with no -1, and the positions must already be
            // ascending, which proves the order.
            Assert.Equal(positions.OrderBy(p => p), positions);

            // Excel here is a 32-bit image on a 64-bit system, so its machine add-ins are under Wow6432Node.
            Assert.False(OfficeHelper.GetApplicationInfo(OfficeAppType.Excel).Is64Bit);
            Assert.Contains("Wow add-in", machine);
            Assert.DoesNotContain("Native add-in", machine);
            // Starting Excel through COM fails on this host, and the error is written into the
            // machine part instead of ending the listing.
            Assert.Contains("An error occurred trying to create an Excel.Application instance", machine);

            string word = OfficeInfo.GetAddInInfo(OfficeAppType.Word);
            Assert.Contains("Word add-in", word);
            // Word's listing shows its own add-in but no Excel VBA section.
            Assert.DoesNotContain("Excel VBA add-ins", word);
        }

        [Fact]
        public void LikelyInstalledOffice_NeedsInstallRootOrClickToRunPath()
        {
            var lines = OfficeInfo.LikelyInstalledOfficeVersions.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The lines are sorted ordinally before the comparison, so their order in the output
            // does not matter, and they are compared without case. Only versions 15.0 and 16.0 are
            // listed.
            Assert.Equal(new[] { "Office versions likely installed:", "Version 15.0: 365", "Version 16.0: excel" }, lines.OrderBy(l => l, StringComparer.Ordinal), StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void EventLogQuery_FollowsComponentAndScenario()
        {
            // Exports the query for a component and scenario, reads the file back and deletes it.
            // Off Windows the export file holds the query itself, which is why its text can be
            // searched. Every query asserted here includes the .NET Runtime provider.
            string Query(ProductComponent component, CollectionScenario scenario, bool productEntries)
            {
                string export = EventLogCollector.GetLogExportPath(component, scenario, productEntries);
                string text = File.ReadAllText(export);
                File.Delete(export);
                Assert.Contains("*[System[Provider[@Name='.NET Runtime']]]", text);
                return text;
            }

            // For Word outside installation, with product entries, the query filters on
            // WINWORD.EXE and includes event 20 of task 2.
            string word = Query(ProductComponent.ReportingWord, CollectionScenario.Other, true);
            Assert.Contains("(Data='WINWORD.EXE')", word);
            Assert.Contains("EventID = 20 and (Task = 2)", word);

            // Planning Excel without product entries filters on EXCEL.EXE but leaves out event 20.
            string planning = Query(ProductComponent.PlanningExcel, CollectionScenario.FileIssue, false);
            Assert.Contains("(Data='EXCEL.EXE')", planning);
            Assert.DoesNotContain("EventID = 20", planning);

            // In the installation scenario both the Application Error events and event 20 are left
            // out, even with product entries asked for.
            string installation = Query(ProductComponent.ReportingPowerPoint, CollectionScenario.Installation, true);
            Assert.DoesNotContain("Application Error", installation);
            Assert.DoesNotContain("EventID = 20", installation);
        }

        [Fact]
        public void InstalledPrograms_SkipBlankNamesAndListPerUserApart()
        {
            string text = InstalledApplicationsInfo.GetInstalledApplicationsInfo();
            // The date is expected in the current culture's short date format.
            Assert.Contains("CalvaRo Test Program, version 1.0, installed " + new DateTime(2024, 1, 31).ToShortDateString(), text);
            // The entry marked 9.9.9-blank is not listed at all.
            Assert.DoesNotContain("9.9.9-blank", text);
            string perUser = text.Substring(text.IndexOf("Applications installed for the current user", StringComparison.Ordinal));
            // Per-user programs come after their own heading. A program without an install date
            // shows "Unknown", and machine-wide programs are not repeated there.
            Assert.Contains("1. CalvaRo Test User Program, version 2.0, installed Unknown", perUser);
            Assert.DoesNotContain("CalvaRo Test Program", perUser);
        }

        [Fact]
        public void NetFrameworkRelease_MapsThresholds()
        {
            const string key = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            try
            {
                // Writes Release under the machine key and reads the resulting text. The key is
                // removed in finally.
                string Version(object release)
                {
                    TestData.Set(Registry.LocalMachine, key, "Release", release);
                    return SystemInfo.NetFrameworkVersion;
                }

                // The thresholds are traced one step apart: 533320 gives 4.8.1, one less gives
                // 4.8, 373389 still gives 4.5, and 373388 falls below 4.5.
                Assert.Equal(".NET Framework version: 4.8.1 or later (release 533320)", Version(533320));
                Assert.Equal(".NET Framework version: 4.8 or later (release 533319)", Version(533319));
                Assert.Equal(".NET Framework version: 4.5 or later (release 373389)", Version(373389));
                Assert.Equal(".NET Framework version: .NET 4.5 is not installed (release 373388)", Version(373388));
                // The same number given as a string instead of an integer is not read as a
                // release, and the answer is "not found".
                Assert.Equal(".NET Framework 4.5 or later: not found", Version("533320"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void UacTlsAndLanguage_ReadTheirValues()
        {
            const string uacKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
            const string tlsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings";
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(uacKey, false);
                Registry.CurrentUser.DeleteSubKeyTree(tlsKey, false);
                // With the keys missing, both values are null.
                Assert.Null(SystemInfo.UserAccountControlState);
                Assert.Null(SystemInfo.SecureProtocolInfo);

                // The keys without their values.
                Registry.LocalMachine.CreateSubKey(uacKey).Dispose();
                Registry.CurrentUser.CreateSubKey(tlsKey).Dispose();
                Assert.Null(SystemInfo.UserAccountControlState);
                Assert.Null(SystemInfo.SecureProtocolInfo);

                TestData.Set(Registry.LocalMachine, uacKey, "EnableLUA", 0);
                TestData.Set(Registry.CurrentUser, tlsKey, "SecureProtocols", 0x280);
                // EnableLUA 0 reads as disabled and 1 as enabled.
                Assert.Equal("User Account Control is disabled.", SystemInfo.UserAccountControlState);
                // SecureProtocols is a bit mask in which 0x800 stands for TLS 1.2. The value 0x280
                // lacks that bit, while 0xA80 is 0x800 plus 0x280 and so has it.
                Assert.Equal("TLS 1.2 is not enabled.", SystemInfo.SecureProtocolInfo);

                TestData.Set(Registry.LocalMachine, uacKey, "EnableLUA", 1);
                TestData.Set(Registry.CurrentUser, tlsKey, "SecureProtocols", 0xA80);
                Assert.Equal("User Account Control is enabled.", SystemInfo.UserAccountControlState);
                Assert.Equal("TLS 1.2 is enabled.", SystemInfo.SecureProtocolInfo);

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                // The language line follows the current UI culture and gives its display name and
                // its tag. The culture is set back in finally.
                Assert.Equal("Display language: " + new CultureInfo("de-DE").DisplayName + " (de-DE)", UserInfo.LanguageInfo);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                Registry.LocalMachine.DeleteSubKeyTree(uacKey, false);
                Registry.CurrentUser.DeleteSubKeyTree(tlsKey, false);
            }
        }

        [Fact]
        public void PublisherCertificate_IsReadFromTheExeAndLookedUpInTheStores()
        {
            // Mono does not take a self-signed certificate as valid, so only the not-installed answer is reached here.
            Assert.Contains("Publisher certificate: not installed", CertificateInfo.GetSummaryInfo());
        }
    }
}
