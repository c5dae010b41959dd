/*
 * Sets up the registry entries and temporary folders that the wizard tests read, and offers small
 * helpers for driving the wizard form. xUnit creates one instance for the "Registry" collection.
 * Its constructor first clears anything left from an earlier run, then writes the keys, and
 * Dispose removes the same key trees and the temp root afterwards. Test parallelization is turned
 * off for the assembly, so tests that share this registry state and the UI run one at a time.
 * RunWizard shows the form and runs a test's steps from its Shown event, then rethrows any failure
 * on the test's own call path.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaRo.Tests
{
    /// <summary>
    /// Writes the products, Office, add-ins and programs that the tests read into Mono's registry
    /// before ProductInfo and OfficeHelper cache them, and removes them after the tests.
    /// </summary>
    public sealed class TestData : IDisposable
    {
        /// <summary>
        /// Everything created on disk lives under this temp folder, and Dispose deletes it
        /// recursively.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "CalvaRoTests");
        /// <summary>
        /// The only folder the constructor creates, and the InstallRoot recorded for the
        /// machine-wide OfficeConnect product.
        /// </summary>
        public static readonly string ReportingRoot = Path.Combine(Root, "OfficeConnect");

        /// <summary>
        /// Top-level keys that Dispose deletes as whole trees. Every key the constructor writes
        /// lies under one of these or under Excel.Sheet, so a new key written elsewhere would
        /// outlive the tests. The constructor uses entries 3 and 4 by index, so the order matters.
        /// </summary>
        private static readonly string[] machineKeys = { @"SOFTWARE\ElvaVio", @"SOFTWARE\Microsoft\Office", @"SOFTWARE\Wow6432Node\Microsoft\Office", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalvaRoTest.A", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalvaRoTest.Blank" };
        private static readonly string[] userKeys = { @"SOFTWARE\ElvaVio", @"SOFTWARE\Microsoft\Office", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\CalvaRoTest.User" };

        public TestData()
        {
            // Dispose tolerates missing keys and folders, so calling it first removes values left
            // by an aborted run without failing on a clean machine.
            this.Dispose();
            Directory.CreateDirectory(ReportingRoot);
            Set(Registry.LocalMachine, @"SOFTWARE\ElvaVio\OfficeConnect", "InstallRoot", ReportingRoot, "InstalledVersion", "15.1.0.0");
            Set(Registry.CurrentUser, @"SOFTWARE\ElvaVio\Planning for Excel", "InstallRoot", Path.Combine(Root, "Planning"), "InstalledVersion", "15.2.0.0");
            // An empty value name writes the key's default value. The exe path is quoted so that a
            // path containing spaces stays one argument.
            Set(Registry.ClassesRoot, @"Excel.Sheet\shell\open\command", string.Empty, "\"" + typeof(ApplicationData).Assembly.Location + "\" \"%1\"");
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Office\16.0\Excel\InstallRoot", "Path", Root);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Office\16.0\Word", "Path", Root);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Office\15.0\ClickToRun", "InstallPath", Root);
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Office\Common\Excel\InstallRoot", "Path", Root);
            Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Office\Excel\Addins\CalvaRoTest.Auto", "FriendlyName", "Auto add-in", "LoadBehavior", 3);
            Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Office\Excel\Addins\CalvaRoTest.Demand", "Description", "Demand add-in", "LoadBehavior", 9);
            Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Office\Excel\Addins\CalvaRoTest.Off", "FriendlyName", "Off add-in", "LoadBehavior", 0);
            // This entry is written with a LoadBehavior but no FriendlyName or Description.
            Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Office\Excel\Addins\CalvaRoTest.Ghost", "LoadBehavior", 0);
            Set(Registry.CurrentUser, @"SOFTWARE\Microsoft\Office\Word\Addins\CalvaRoTest.Word", "FriendlyName", "Word add-in");
            Set(Registry.LocalMachine, @"SOFTWARE\Wow6432Node\Microsoft\Office\Excel\Addins\CalvaRoTest.Wow", "FriendlyName", "Wow add-in");
            Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Office\Excel\Addins\CalvaRoTest.Native", "FriendlyName", "Native add-in");
            Set(Registry.LocalMachine, machineKeys[3], "DisplayName", "CalvaRo Test Program", "DisplayVersion", "1.0", "InstallDate", "20240131");
            // The display name is a single space, so this program entry has a blank name.
            Set(Registry.LocalMachine, machineKeys[4], "DisplayName", " ", "DisplayVersion", "9.9.9-blank");
            Set(Registry.CurrentUser, userKeys[2], "DisplayName", "CalvaRo Test User Program", "DisplayVersion", "2.0");
        }

        /// <summary>
        /// namesAndValues is read as name/value pairs: index 0 is a name, 1 its value, 2 the next
        /// name, and so on. Each name must be a string, or the cast throws. An odd count throws at
        /// i + 1 after the earlier pairs have already been written. CreateSubKey also creates any
        /// missing parent keys, and an int value such as 3 is stored as a DWORD.
        /// </summary>
        public static void Set(RegistryKey root, string path, params object[] namesAndValues)
        {
            using (var key = root.CreateSubKey(path))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        /// <summary>
        /// Makes ProductInfo read the registry again.
        /// </summary>
        public static void ForgetProducts()
        {
            foreach (var name in new[] { "isReportingInstalled", "isPlanningInstalled" })
            {
                // Each name must exist as a non-public static field of ProductInfo whose type
                // accepts null. If a field is renamed, GetField returns null and this line throws.
                typeof(ProductInfo).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>
        /// Writes directly in the temp folder, not under Root, so Dispose never removes it and the
        /// caller must delete it. An existing file with the same name is overwritten.
        /// </summary>
        public static string TempFile(string name, string text = "log")
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(path, text);
            return path;
        }

        public static T Find<T>(Control root, string name)
            where T : Control
        {
            // Searches all nested controls. Single throws when no control, or more than one, has
            // that name.
            return (T)root.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Starts the wizard as Program does and runs the steps once it is shown; the wizard is
        /// closed after them, and their failure fails the test.
        /// </summary>
        public static void RunWizard(Action<CollectorWizardForm> steps)
        {
            var form = new CollectorWizardForm();
            Exception failure = null;
            // Running the steps from Shown means the form and its pages exist and are visible
            // before any control is clicked.
            form.Shown += (sender, e) =>
            {
                try
                {
                    steps(form);
                }
                catch (Exception ex)
                {
                    // The exception is caught and kept here rather than left to escape the event
                    // handler.
                    failure = ex;
                }

                // The steps may already have closed the form through Finish or Cancel; otherwise
                // it is closed here so that Start can return.
                if (!form.IsDisposed)
                {
                    form.Close();
                }
            };
            form.Start();
            // failure is checked only after Start returns, so an exception from the steps is
            // rethrown once the wizard has finished running.
            if (failure != null)
            {
                // Capture and Throw rethrow the original exception with its original stack trace.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        public void Dispose()
        {
            foreach (var path in machineKeys)
            {
                // Passing false means a missing key is skipped instead of throwing.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }

            foreach (var path in userKeys)
            {
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
            }

            // Removes the whole Excel.Sheet class key, not just the open command written under it.
            Registry.ClassesRoot.DeleteSubKeyTree("Excel.Sheet", false);
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }
    }

    /// <summary>
    /// Test classes marked [Collection("Registry")] share one TestData: it is built before their
    /// first test and disposed after their last.
    /// </summary>
    [CollectionDefinition("Registry")]
    public class RegistryCollection : ICollectionFixture<TestData>
    {
    }
}
