/*
 * Gathers diagnostic text about the machine, installed components and Office hosts, and zips it
 * with related log files into a package in the temp folder. ApplicationData carries one collection
 * run: its component, scenario and optional problem file decide which log paths Files yields and
 * which summary sections GetCollectedData builds from the static info classes. Callers start and
 * stop extra logging, and stopping also exports recent Application event log entries through
 * EventLogCollector. GetNewPackageFileName must run before CreateDataPackage, which reads the name
 * it stores. Exported event log files go into a cleanup set shared between the file listing and
 * packaging, and are deleted once a package is written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CalvaRo
{
    /// <summary>
    /// One instance keeps state across a whole run: the cached summary, the latest event log export
    /// and the files awaiting deletion. The same instance must therefore be used from
    /// StartAdditionalLogging through CreateDataPackage.
    /// </summary>
    public class ApplicationData
    {
        /// <summary>
        /// Filters the bundle log candidates from the wildcard search. IsMatch is unanchored and
        /// the dot is unescaped, so any name that contains twelve consecutive digits, then one
        /// character, then "log" passes.
        /// </summary>
        private static readonly Regex bundleLogFileNameRegex = new Regex(@"[ \w]*\d{12}.log", RegexOptions.Compiled);

        /// <summary>
        /// Summary text cached by GetCollectedData and reused until a caller asks for a refresh.
        /// </summary>
        private string collectedData;

        private string selectedFilePath;

        /// <summary>
        /// Path of the latest .evtx export, set by StopAdditionalLogging. It is set even when the
        /// export failed, so the file may not exist.
        /// </summary>
        private string eventLogExportPath;

        /// <summary>
        /// Filled as a side effect of reading ComponentLogFilePaths and emptied after packaging. As
        /// a set, it does not gain duplicates when Files is read several times.
        /// </summary>
        private HashSet<string> cleanupFiles = new HashSet<string>();

        public ProductComponent ProductComponent { get; set; }

        public CollectionScenario CollectionScenario { get; set; }

        public string LastCreatedPackageName { get; private set; }

        public bool IncludeInstalledApplicationInfo { get; set; }

        public string IncludedProblemFilePath
        {
            get
            {
                return this.selectedFilePath;
            }

            // An empty or nonexistent path is stored as null, so the getter returns either null or
            // a path that existed when it was set.
            set
            {
                if (string.IsNullOrEmpty(value) || !File.Exists(value))
                {
                    this.selectedFilePath = null;
                }
                else
                {
                    this.selectedFilePath = value;
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read and does not check most paths for existence.
        /// CreateDataPackage skips the ones that are missing. Reading it can also add the event log
        /// export to cleanupFiles.
        /// </summary>
        public IEnumerable<string> Files
        {
            get
            {
                var result = new List<string>();
                if (this.CollectionScenario == CollectionScenario.Installation)
                {
                    result.AddRange(this.GetInstallationLogFiles());
                }
                else
                {
                    result.AddRange(this.ComponentLogFilePaths);
                }

                // Existence is checked again because the file may have been removed after the
                // setter accepted it.
                if (!string.IsNullOrEmpty(this.IncludedProblemFilePath) && File.Exists(this.IncludedProblemFilePath))
                {
                    result.Add(this.IncludedProblemFilePath);
                }

                return result;
            }
        }

        /// <summary>
        /// Only PlanningExcel gets the planning name. Every other value, including an unrecognised
        /// one, gets the general reporting name.
        /// </summary>
        public string ProductNameGeneral
        {
            get
            {
                return ProductComponent == ProductComponent.PlanningExcel ? Strings.PlanningProductName : Strings.ReportingProductNameGeneral;
            }
        }

        public string ProductName
        {
            get
            {
                switch (ProductComponent)
                {
                    case ProductComponent.ReportingExcel:
                        return Strings.ReportingExcelProductName;
                    case ProductComponent.ReportingWord:
                        return Strings.ReportingWordProductName;
                    case ProductComponent.ReportingPowerPoint:
                        return Strings.ReportingPowerPointProductName;
                    case ProductComponent.PlanningExcel:
                        return Strings.PlanningProductName;
                    default:
                        // An unrecognised component yields an empty name here, whereas
                        // OfficeAppType throws for the same value.
                        return string.Empty;
                }
            }
        }

        public string GetCollectedData()
        {
            return this.GetCollectedData(false);
        }

        /// <summary>
        /// The non-short-circuit | gives the same result as ||. The text is rebuilt when the cache
        /// is empty or refresh is true. OfficeAppType throws for an unknown component, so the build
        /// fails before anything is cached. Changing IncludeInstalledApplicationInfo or
        /// CollectionScenario after the first call has no effect until a refresh.
        /// </summary>
        public string GetCollectedData(bool refresh)
        {
            if (string.IsNullOrEmpty(this.collectedData) | refresh)
            {
                var builder = new StringBuilder();
                builder.AppendLine(SystemInfo.GetSummaryInfo(this.OfficeAppType));
                builder.AppendLine(ProductInfo.GetSummaryInfo());
                builder.AppendLine(OfficeInfo.GetSummaryInfo());

                if (this.CollectionScenario != CollectionScenario.Installation)
                {
                    builder.AppendLine(OfficeInfo.GetAddInInfo(this.OfficeAppType));
                }

                builder.AppendLine(UserInfo.GetSummaryInfo());
                builder.AppendLine(CertificateInfo.GetSummaryInfo());

                if (this.IncludeInstalledApplicationInfo)
                {
                    builder.AppendLine(InstalledApplicationsInfo.GetSummaryInfo());
                }

                this.collectedData = builder.ToString();
            }

            return this.collectedData;
        }

        /// <summary>
        /// The timestamp has minute precision. Two calls within the same minute give the same name,
        /// and the second package then replaces the first, because Package.Open uses
        /// FileMode.Create.
        /// </summary>
        public string GetNewPackageFileName()
        {
            string result = $"AdaptiveEnvironmentInfoPackage{DateTime.Now.ToString("yyyyMMddHHmm")}.zip";
            this.LastCreatedPackageName = result;
            return result;
        }

        /// <summary>
        /// Writes the summary to a timestamped .txt file in temp, then packs it together with Files
        /// into a zip named by LastCreatedPackageName. If GetNewPackageFileName was never called,
        /// that name is null and Path.Combine throws.
        /// </summary>
        public string CreateDataPackage()
        {
            string filePath = Path.Combine(Path.GetTempPath(), $"UserMachineDetails{DateTime.Now.ToString("yyyyMMddHHmm")}.txt");
            File.WriteAllText(filePath, this.GetCollectedData());

            string packagePath = Path.Combine(Path.GetTempPath(), this.LastCreatedPackageName);
            using (var package = Package.Open(packagePath, FileMode.Create))
            {
                // Part names come only from file names, so two paths with the same file name map
                // to one part URI. CreatePart throws InvalidOperationException for the second
                // path, which is caught and skipped, so the earlier path in this order wins. The
                // summary comes last.
                var paths = this.Files.Concat(new[] { filePath });
                foreach (var path in paths)
                {
                    if (File.Exists(path))
                    {
                        // CreatePartUri turns a relative name such as "app.log" into the part URI
                        // "/app.log".
                        var relativeUri = new Uri(Path.GetFileName(path), UriKind.Relative);
                        var uri = PackUriHelper.CreatePartUri(relativeUri);
                        var mime = GetMimeType(Path.GetExtension(path));
                        PackagePart part = null;

                        try
                        {
                            part = package.CreatePart(uri, mime, CompressionOption.Maximum);
                        }
                        catch (InvalidOperationException)
                        {
                        }

                        if (part == null)
                        {
                            continue;
                        }

                        // FileShare.ReadWrite lets a log still held open for writing by another
                        // process be read.
                        using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            fileStream.CopyTo(part.GetStream());
                        }
                    }
                }
            }

            // Runs after the package is disposed and flushed, so every exported event log has
            // already been copied in. Clearing the set stops a later package from deleting those
            // files again.
            foreach (string file in this.cleanupFiles)
            {
                DeleteFile(file);
            }

            this.cleanupFiles.Clear();

            return packagePath;
        }

        /// <summary>
        /// Turns on verbose product tracing. Outside installation it also turns on VSTO logging
        /// when the add-in's log path is known. A VSTO log older than one hour is deleted first, so
        /// the package holds mainly the new session. If the delete raises an IOException, the old
        /// log is kept.
        /// </summary>
        public void StartAdditionalLogging()
        {
            ProductInfo.StartVerboseTracing(this.ProductComponent);
            if (this.CollectionScenario != CollectionScenario.Installation)
            {
                var vstoLogFilePath = GetVstoLogPath(this.ProductComponent);
                if (!string.IsNullOrEmpty(vstoLogFilePath))
                {
                    FileInfo vstoLogInfo = new FileInfo(vstoLogFilePath);
                    if (vstoLogInfo.Exists)
                    {
                        // For example, a log created 90 minutes ago is deleted, while one created
                        // 20 minutes ago is kept.
                        if (vstoLogInfo.CreationTime < DateTime.Now.AddHours(-1))
                        {
                            try
                            {
                                vstoLogInfo.Delete();
                            }
                            catch (IOException)
                            {
                            }
                        }
                    }

                    OfficeInfo.StartVstoLogging();
                }
            }
        }

        /// <summary>
        /// Mirrors StartAdditionalLogging, then replaces the previous event log export. The old
        /// file is deleted and dropped from the cleanup set before a fresh export of the last 30
        /// minutes is taken. Call this after reproducing the problem and before reading Files.
        /// </summary>
        public void StopAdditionalLogging()
        {
            ProductInfo.StopVerboseTracing(this.ProductComponent);
            if (this.CollectionScenario != CollectionScenario.Installation && !string.IsNullOrEmpty(GetVstoLogPath(this.ProductComponent)))
            {
                OfficeInfo.StopVstoLogging();
            }

            if (!string.IsNullOrEmpty(this.eventLogExportPath))
            {
                DeleteFile(this.eventLogExportPath);
                this.cleanupFiles.Remove(this.eventLogExportPath);
            }

            // DoesReleaseUseEventLog decides whether entries from the product's own sources are
            // added to the export query.
            this.eventLogExportPath = EventLogCollector.GetLogExportPath(this.ProductComponent, this.CollectionScenario, this.DoesReleaseUseEventLog);
        }

        /// <summary>
        /// Upper-casing with the invariant culture makes ".Log", ".log" and ".LOG" match alike. For
        /// example, ".xml" gives text/xml, while ".evtx" or an empty extension gives
        /// application/octet-stream.
        /// </summary>
        private static string GetMimeType(string extension)
        {
            switch (extension.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
            {
                case ".TXT":
                case ".LOG":
                    return "text/plain";
                case ".XML":
                    return "text/xml";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Only IOException is swallowed, so an UnauthorizedAccessException still propagates.
        /// File.Delete does not throw for a file that is already gone.
        /// </summary>
        private static void DeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (IOException)
            {
                // best effort only, ignore failures
            }
        }

        /// <summary>
        /// Both Excel components map to Excel. An unrecognised component throws, and the exception
        /// surfaces from GetCollectedData.
        /// </summary>
        private OfficeAppType OfficeAppType
        {
            get
            {
                switch (this.ProductComponent)
                {
                    case ProductComponent.ReportingExcel:
                        return OfficeAppType.Excel;
                    case ProductComponent.ReportingWord:
                        return OfficeAppType.Word;
                    case ProductComponent.ReportingPowerPoint:
                        return OfficeAppType.PowerPoint;
                    case ProductComponent.PlanningExcel:
                        return OfficeAppType.Excel;
                    default:
                        throw new InvalidOperationException("Unknown component.");
                }
            }
        }

        /// <summary>
        /// Returns the newest bundle log and the newest MSI log found in temp, plus the updater
        /// trace path. The trace path is added whether or not the file exists. When temp is a
        /// numeric per-process folder holding no matches, the search moves up to its parent.
        /// </summary>
        public IEnumerable<string> GetInstallationLogFiles()
        {
            string bundleLogPattern;
            string msiLogPattern;
            string updaterTraceFilePath = null;
            if (this.ProductComponent == ProductComponent.PlanningExcel)
            {
                // Each "?" stands for exactly one character, so the bundle pattern needs at least
                // 14 characters between the last underscore match and ".log". Those candidates are
                // narrowed further by bundleLogFileNameRegex.
                bundleLogPattern = "*Planning for Excel_*??????????????.log";
                msiLogPattern = "*Planning for Excel_*_000*.log";
            }
            else
            {
                bundleLogPattern = "*OfficeConnect_*??????????????.log";
                msiLogPattern = "*OfficeConnect_*_000*.log";
            }

            var directoryInfo = new DirectoryInfo(Path.GetTempPath());

            IEnumerable<FileInfo> GetSetupLogFiles(DirectoryInfo dirInfo)
            {
                // GetFiles runs at once, so the directory is read during this call. Of the
                // candidates that pass the regex, the one with the latest LastWriteTime is kept.
                var bundleLog =
                    dirInfo.GetFiles(bundleLogPattern).Where(f => bundleLogFileNameRegex.IsMatch(f.Name))
                        .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();

                var msiLog =
                    dirInfo.GetFiles(msiLogPattern)
                        .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();

                // This is assigned as a side effect of enumerating. It therefore holds a value
                // only after the local function has run, and that run happens before the return
                // at the end of this method reads it.
                updaterTraceFilePath = Path.Combine(directoryInfo.FullName, "AdaptiveProductUpdaterTrace.xml");
                // Dropping nulls leaves zero, one or two setup logs.
                return new[] { bundleLog, msiLog }.Where(l => l != null);
            }

            var setupLogFiles = GetSetupLogFiles(directoryInfo);

            // When running under a host process, the "\Temp\[pid]" directory is used to save logs.
            // If we didn't find anything in this directory, and the name is just a pid, then try .\Temp.
            if (!setupLogFiles.Any() && new Regex("^[\\d]+$").Matches(directoryInfo.Name).Count > 0)
            {
                // For example, if temp is "...\Temp\4711" and holds no matches, the name is all
                // digits, so "...\Temp" is searched instead. The rerun also reassigns
                // updaterTraceFilePath to the parent folder.
                directoryInfo = directoryInfo.Parent;
                setupLogFiles = GetSetupLogFiles(directoryInfo);
            }

            // The trace path is read after the last GetSetupLogFiles run, so it names the folder
            // that was searched last.
            return setupLogFiles.Select(f => f.FullName).Concat(new[] { updaterTraceFilePath });
        }

        private static readonly Version FirstEventLogReleaseVersion = new Version(15, 5, 27, 2449);

        /// <summary>
        /// True only when the matching product is installed at or above
        /// FirstEventLogReleaseVersion. Version compares its fields in order, so 15.5.27.2450
        /// qualifies and 15.5.26.9999 does not.
        /// </summary>
        private bool DoesReleaseUseEventLog
        {
            get
            {
                return this.ProductComponent == ProductComponent.PlanningExcel ?
                    ProductInfo.IsPlanningInstalled && ProductInfo.GetPlanningDetail().InstalledVersion >= FirstEventLogReleaseVersion :
                    ProductInfo.IsReportingInstalled && ProductInfo.GetReportingDetail().InstalledVersion >= FirstEventLogReleaseVersion;
            }
        }

        /// <summary>
        /// Lists the temp-folder trace files only for releases that do not log to the event log.
        /// Both kinds of release also get the event log export and the VSTO log when those files
        /// exist. As a side effect, the export is registered for deletion after packaging.
        /// </summary>
        private IEnumerable<string> ComponentLogFilePaths
        {
            get
            {
                var result = new List<string>();

                var tempDirectoryPath = Path.GetTempPath();

                var vstoPath = GetVstoLogPath(this.ProductComponent);

                var productUsesEventLog = this.DoesReleaseUseEventLog;

                if (this.ProductComponent == ProductComponent.PlanningExcel)
                {
                    if (!productUsesEventLog)
                    {
                        result.Add(Path.Combine(tempDirectoryPath, "adaptiveExcel.log"));
                        result.Add(Path.Combine(tempDirectoryPath, "AdaptivePlanningForExcel.xml"));
                    }
                }
                else  // ElvaVio reporting component
                {
                    if (!productUsesEventLog)
                    {
                        result.Add(Path.Combine(tempDirectoryPath, "OfficeConnectLauncherTrace.xml"));

                        switch (this.ProductComponent)
                        {
                            case ProductComponent.ReportingExcel:
                                result.Add(Path.Combine(tempDirectoryPath, "OfficeConnectExcelTrace.xml"));
                                break;
                            case ProductComponent.ReportingWord:
                                result.Add(Path.Combine(tempDirectoryPath, "OfficeConnectWordTrace.xml"));
                                break;
                            case ProductComponent.ReportingPowerPoint:
                                result.Add(Path.Combine(tempDirectoryPath, "OfficeConnectPowerPointTrace.xml"));
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Existence is checked because the export may have failed, or
                // StopAdditionalLogging may not have run yet.
                if (!string.IsNullOrEmpty(this.eventLogExportPath) && File.Exists(this.eventLogExportPath))
                {
                    result.Add(this.eventLogExportPath);
                    this.cleanupFiles.Add(this.eventLogExportPath);
                }

                // File.Exists returns false for a null or empty path, so an unknown VSTO path is
                // skipped without a separate check.
                if (File.Exists(vstoPath))
                {
                    result.Add(vstoPath);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns null when the needed installation path is unknown, and an empty string for an
        /// unrecognised component. The reporting detail is read even for PlanningExcel, where its
        /// path goes unused.
        /// </summary>
        private static string GetVstoLogPath(ProductComponent component)
        {
            var reportingPath = string.Empty;
            var reportingInfo = ProductInfo.GetReportingDetail();
            if (reportingInfo != null)
            {
                reportingPath = reportingInfo.InstallationPath;
            }

            // Reporting components need the reporting install path. PlanningExcel is checked
            // against its own path in its case below.
            if (component != ProductComponent.PlanningExcel && string.IsNullOrEmpty(reportingPath))
            {
                return null;
            }

            switch (component)
            {
                case ProductComponent.ReportingExcel:
                    return Path.Combine(reportingPath, "AI.OfficeConnect.ExcelDesigner.vsto.log");
                case ProductComponent.ReportingWord:
                    return Path.Combine(reportingPath, "Rivet.Crossfire.WordDesigner.vsto.log");
                case ProductComponent.ReportingPowerPoint:
                    return Path.Combine(reportingPath, "Rivet.Crossfire.PowerPointDesigner.vsto.log");
                case ProductComponent.PlanningExcel:
                    string planningPath = string.Empty;
                    var planningInfo = ProductInfo.GetPlanningDetail();
                    if (planningInfo != null)
                    {
                        planningPath = planningInfo.InstallationPath;
                    }

                    if (string.IsNullOrEmpty(planningPath))
                    {
                        return null;
                    }

                    return Path.Combine(planningPath, "ElvaVio.Planning.ExcelAddIn.vsto.log");
                default:
                    return string.Empty;
            }
        }
    }
    /// <summary>
    /// Plain data holder. The setters are internal, so only this assembly fills the values.
    /// </summary>
    public class ApplicationInfo
    {
        public string Name { get; internal set; }

        public string Identifier { get; internal set; }

        public string Location { get; internal set; }

        public Version Version { get; internal set; }

        public bool Is64Bit { get; internal set; }

        public string DefaultProgId { get; internal set; }

        public string ExecutableName { get; internal set; }

        /// <summary>
        /// For example, a Location of "...\app.exe" gives "...\app.exe.config". A missing Location
        /// gives an empty string, not ".config".
        /// </summary>
        public string ConfigurationFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(this.Location))
                {
                    return string.Empty;
                }

                return this.Location + ".config";
            }
        }
    }
    /// <summary>
    /// Measuring with WordBreak inside the proposed size makes auto-sizing wrap the text within the
    /// offered width instead of growing as one line.
    /// </summary>
    public class AutoSizeLabel : Label
    {
        public override Size GetPreferredSize(Size proposedSize)
        {
            return TextRenderer.MeasureText(this.Text, this.Font, proposedSize, TextFormatFlags.WordBreak); 
        }
    }
    /// <summary>
    /// Builds the certificate section, which reports whether the embedded publisher certificate is
    /// present in the TrustedPublisher stores.
    /// </summary>
    public static class CertificateInfo
    {
        public static string GetSummaryInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat(Strings.SectionHeader, Strings.CertificateInfoHeader).AppendLine();
            sb.AppendLine(PublisherCertificateInfo());
            return sb.ToString();
        }

        /// <summary>
        /// The resource name is the namespace plus ".Resources." plus the file name, for example
        /// "CalvaRo.Resources.&lt;name&gt;". A missing resource returns null rather than throwing.
        /// The stream is copied into memory because this constructor takes a byte array.
        /// </summary>
        private static X509Certificate2 GetCertificate(string certificateName)
        {
            var resourceName = typeof(CertificateInfo).Namespace + ".Resources." + certificateName;
            using (var certFileStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (certFileStream == null)
                {
                    return null;
                }

                using (var memoryStream = new MemoryStream())
                {
                    certFileStream.CopyTo(memoryStream);
                    return new X509Certificate2(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// A missing embedded certificate yields the search error text instead of an exception.
        /// </summary>
        private static string PublisherCertificateInfo()
        {
            var cert = GetCertificate("Adaptive.cer");
            return string.Format(Strings.CertificateInfoPublisherCertFormat,
                cert == null ? Strings.CertificateInfoSearchError : CertificateStatus(System.Security.Cryptography.X509Certificates.StoreName.TrustedPublisher, cert));
        }

        /// <summary>
        /// Checks CurrentUser before LocalMachine and reports the first store that holds a match.
        /// Find with validOnly true counts only certificates that pass validation, so an installed
        /// but invalid copy reports as not installed. The finally block closes the store even on
        /// the early return.
        /// </summary>
        private static string CertificateStatus(StoreName certificateStore, X509Certificate2 expectedCertificate)
        {
            foreach (var storeLocation in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(certificateStore, storeLocation);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, expectedCertificate.Thumbprint, true);
                    if (certificates.Count > 0)
                    {
                        return string.Format(Strings.CertificateInfoInstalledStatus, storeLocation.ToString());
                    }
                }
                finally
                {
                    store?.Close();
                }
            }

            return Strings.CertificateInfoNotInstalledStatus;
        }
    }
    /// <summary>
    /// Exports recent Application event log entries to a temporary .evtx file, using an XML
    /// QueryList built from XPath parts.
    /// </summary>
    public static class EventLogCollector
    {
        /// <summary>
        /// Builds up to three Select queries, each limited to the last 30 minutes. The .NET Runtime
        /// query is always included. Host crash events and product entries are added only outside
        /// installation, and product entries only when includeProductEntries is true. An
        /// EventLogException is swallowed and the path is still returned, so callers must check
        /// File.Exists, as ComponentLogFilePaths does.
        /// </summary>
        public static string GetLogExportPath(ProductComponent component, CollectionScenario scenario, bool includeProductEntries)
        {
            var productLogCategories = GetCategories(component, scenario);

            // Thirty minutes becomes 1800000 in the time filter built by CreateTimeQueryPart.
            var recentTimeSpan = TimeSpan.FromMinutes(30);
            string netRuntimeQuery = CreateQuery(CreateTimeQueryPart(recentTimeSpan), NetRuntimeQueryPart);

            string officeAppQuery = null;
            string productComponentQuery = null;
            if (scenario != CollectionScenario.Installation)
            {
                var officeProcessName = GetOfficeProcessName(component);
                if (!string.IsNullOrEmpty(officeProcessName))
                {
                    officeAppQuery = CreateQuery(CreateTimeQueryPart(recentTimeSpan), CreateOfficeApplicationQueryPart(officeProcessName));
                }

                if (includeProductEntries)
                {
                    productComponentQuery = CreateQuery(CreateTimeQueryPart(recentTimeSpan), CreateProductComponentQueryPart(productLogCategories));
                }
            }

            string queryList = CreateQueryList(netRuntimeQuery, officeAppQuery, productComponentQuery);

            // A new GUID name per call means repeated exports never collide. Old files are removed
            // only through cleanupFiles or StopAdditionalLogging.
            string destinationFile = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString() + ".evtx");

            using (var session = new EventLogSession())
            {
                try
                {
                    session.ExportLogAndMessages("Application", PathType.LogName, queryList, destinationFile);
                }
                catch (EventLogException)
                {
                    return destinationFile;
                }
            }

            return destinationFile;
        }

        /// <summary>
        /// The result is compared with the event data of Application Error events, so it must be
        /// the executable name as Windows records it.
        /// </summary>
        private static string GetOfficeProcessName(ProductComponent component)
        {
            switch (component)
            {
                case ProductComponent.ReportingExcel:
                case ProductComponent.PlanningExcel:
                    return "EXCEL.EXE";
                case ProductComponent.ReportingWord:
                    return "WINWORD.EXE";
                case ProductComponent.ReportingPowerPoint:
                    return "POWERPNT.EXE";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates a combined XML QueryList string from the set of input queries.
        /// Null or empty query strings are dropped.
        /// Example: queries = { "query1", null, "query2", null, null }
        ///     returns "&lt;QueryList&gt;&lt;Query Id='0' Path='Application'&gt;query1query2&lt;/Query&gt;&lt;/QueryList&gt;"
        /// </summary>
        private static string CreateQueryList(params string[] queries)
        {
            var builder = new StringBuilder();
            builder.Append("<QueryList>" + "<Query Id='0' Path='Application'>");
            foreach (string query in queries.Where(q => !string.IsNullOrEmpty(q)))
            {
                builder.Append(query);
            }

            builder.Append("</Query>" + "</QueryList>");
            return builder.ToString();
        }

        /// <summary>
        /// Creates a Select element whose XPath query joins the given parts with "and".
        /// Example: parts = { "partA", "partB" }
        ///     returns "&lt;Select Path='Application'&gt;partA and partB&lt;/Select&gt;"
        /// </summary>
        private static string CreateQuery(params string[] parts)
        {
            var builder = new StringBuilder();
            builder.Append("<Select Path='Application'>");
            for (int i = 0; i < parts.Length; i++)
            {
                builder.Append(parts[i]);
                if (i < parts.Length - 1)
                {
                    builder.Append(" and ");
                }
            }

            builder.Append("</Select>");
            return builder.ToString();
        }

        private static string CreateTimeQueryPart(TimeSpan timeSpan)
        {
            // "&lt;" is escaped because the query is embedded in QueryList XML. A raw '<' would
            // break parsing.
            return "*[System[TimeCreated[timediff(@SystemTime) &lt;= " + timeSpan.TotalMilliseconds.ToString() + "]]]";
        }

        /// <summary>
        /// Selects Application Error events with ID 1000 and task 100 whose event data contains a
        /// Data element equal to the process name, such as "EXCEL.EXE".
        /// </summary>
        private static string CreateOfficeApplicationQueryPart(string appProcessName)
        {
            return "*[System[Provider[@Name='Application Error'] and EventID = 1000 and Task = 100]] and *[EventData[Data and (Data='" + appProcessName + "')]]";
        }

        /// <summary>
        /// Every entry in productSourceNames is joined with "or" inside Provider, then the
        /// categories are joined with "or" as Task filters. For example, {PlanningExcel} gives
        /// "...@Name ='...'] and EventID = 20 and (Task = 5)]]".
        /// </summary>
        private static string CreateProductComponentQueryPart(List<ProductLogCategory> categories)
        {
            var builder = new StringBuilder();
            builder.Append("*[System[Provider[");
            for (int i = 0; i < productSourceNames.Length; i++)
            {
                builder.AppendFormat("@Name ='{0}'", productSourceNames[i]);
                if (i < productSourceNames.Length - 1)
                {
                    builder.Append(" or ");
                }
            }

            builder.Append("]");
            builder.Append(" and EventID = 20 and (");
            for (int i = 0; i < categories.Count; i++)
            {
                builder.Append("Task = " + (int)categories[i]);
                if (i < categories.Count - 1)
                {
                    builder.Append(" or ");
                }
            }

            builder.Append(")]]");
            return builder.ToString();
        }

        /// <summary>
        /// Adds one category per recognised component. The Installation scenario also adds
        /// ProductUpdater.
        /// </summary>
        private static List<ProductLogCategory> GetCategories(ProductComponent component, CollectionScenario scenario)
        {
            var categories = new List<ProductLogCategory>();
            switch (component)
            {
                case ProductComponent.ReportingExcel:
                    categories.Add(ProductLogCategory.ReportingExcel);
                    break;
                case ProductComponent.ReportingWord:
                    categories.Add(ProductLogCategory.ReportingWord);
                    break;
                case ProductComponent.ReportingPowerPoint:
                    categories.Add(ProductLogCategory.ReportingPowerPoint);
                    break;
                case ProductComponent.PlanningExcel:
                    categories.Add(ProductLogCategory.PlanningExcel);
                    break;
            }

            if (scenario == CollectionScenario.Installation)
            {
                categories.Add(ProductLogCategory.ProductUpdater);
            }

            return categories;
        }

        /// <summary>
        /// Event sources joined with "or" in the product query. Adding a name here widens which
        /// providers match.
        /// </summary>
        private static readonly string[] productSourceNames = { "Adaptive OfficeConnect", "ElvaVio" };
        private static readonly string NetRuntimeQueryPart = "*[System[Provider[@Name='.NET Runtime']]]";

        /// <summary>
        /// The numeric values are written directly into the Task filter, so renumbering changes
        /// which events the export selects.
        /// </summary>
        private enum ProductLogCategory
        {
            ReportingExcel = 1,
            ReportingWord = 2,
            ReportingPowerPoint = 3,
            ReportingLauncher = 4,
            PlanningExcel = 5,
            ProductUpdater = 6
        }
    }
    /// <summary>
    /// Lists installed programs from the registry uninstall keys, plus recent Windows Update
    /// history, as numbered text.
    /// </summary>
    public static class InstalledApplicationsInfo
    {
        public static string GetSummaryInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine(GetInstalledApplicationsInfo());
            sb.AppendLine(GetInstalledUpdatesInfo());
            return sb.ToString();
        }

        /// <summary>
        /// Machine-wide entries from both registry views are merged into one sorted, numbered list.
        /// Per-user entries follow in a separate list with numbering restarted, shown only when
        /// there are any. The ordinal sort puts uppercase before lowercase, so "Zeta" comes before
        /// "alpha".
        /// </summary>
        public static string GetInstalledApplicationsInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format(Strings.SectionHeader, Strings.InstalledProgramInfoInstalledApplicationsHeader)).AppendLine();
            List<InstalledApplicationInfo> infoList = new List<InstalledApplicationInfo>();
            infoList.AddRange(GetApplications(false, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"));
            // On a 64-bit OS, 32-bit programs register under Wow6432Node, and a program listed in
            // both views appears twice.
            if (Environment.Is64BitOperatingSystem)
            {
                infoList.AddRange(GetApplications(false, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"));
            }

            int iteration = 0;
            Comparison<InstalledApplicationInfo> comparison = (x, y) => string.CompareOrdinal(x.Name, y.Name);
            infoList.Sort(comparison);
            infoList.ForEach(item =>
            {
                // Entries without a parsable install date show the Unknown text.
                sb.AppendFormat(Strings.InstalledProgramsInfoItemFormat, ++iteration, item.Name, item.Version, item.InstalledDate?.ToShortDateString() ?? Strings.Unknown).AppendLine();
            });

            infoList.Clear();
            infoList.AddRange(GetApplications(true, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"));
            infoList.Sort(comparison);
            iteration = 0;
            if (infoList.Count > 0)
            {
                sb.AppendLine().AppendLine(Strings.SectionSeparator).AppendLine(Strings.InstalledProgramsInfoInstalledPerUserApplicationsHeader).AppendLine(Strings.SectionSeparator);
                infoList.ForEach(item =>
                {
                    sb.AppendFormat(Strings.InstalledProgramsInfoItemFormat, ++iteration, item.Name, item.Version, item.InstalledDate?.ToShortDateString() ?? Strings.Unknown).AppendLine();
                });
            }

            return sb.ToString();
        }

        /// <summary>
        /// Queries the local update history offline and lists at most 100 entries. On a COM or
        /// access failure, only the error text is returned, without the section header.
        /// </summary>
        public static string GetInstalledUpdatesInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format(Strings.SectionHeader, Strings.InstalledProgramsInfoInstalledUpdatesHeader)).AppendLine();

            try
            {
                // If Windows Update Service is disabled, calling CreateUpdateSearcher() throws a UnauthorizedAccessException.
                // https://support.microsoft.com/kb/3025126
                var updateSearcher = new WUApiLib.UpdateSession().CreateUpdateSearcher();
                // With Online false the search uses local data and does not contact the update
                // server.
                updateSearcher.Online = false;
                var history = updateSearcher.QueryHistory(0, 100);
                var iteration = 0;
                foreach (WUApiLib.IUpdateHistoryEntry2 item in history)
                {
                    // Any operation other than installation is shown as uninstalled.
                    sb.AppendFormat(
                        Strings.InstalledProgramsInfoUpdateItemFormat,
                        ++iteration,
                        item.Title,
                        item.Operation == WUApiLib.tagUpdateOperation.uoInstallation ? Strings.UpdateOperationInstalled : Strings.UpdateOperationUninstalled,
                        item.Date).AppendLine();
                }

                return sb.ToString();
            }
            catch (COMException)
            {
                return Strings.ErrorCheckingForWindowsUpdates;
            }
            catch (UnauthorizedAccessException)
            {
                return Strings.ErrorCheckingForWindowsUpdates;
            }
        }

        /// <summary>
        /// Reads DisplayName, DisplayVersion and InstallDate from each subkey and skips subkeys
        /// without a display name. A missing key yields an empty sequence. InstallDate must be
        /// exactly an eight-digit year-month-day value; any other format leaves the date null.
        /// </summary>
        private static IEnumerable<InstalledApplicationInfo> GetApplications(bool perUser, string keyPath)
        {
            var root = perUser ? Registry.CurrentUser : Registry.LocalMachine;
            var infoList = new List<InstalledApplicationInfo>();
            using (RegistryKey key = root.OpenSubKey(keyPath))
            {
                if (key == null)
                {
                    // Assume no installed applications found for the given key/hive.
                    return Enumerable.Empty<InstalledApplicationInfo>();
                }

                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                    {
                        string displayName = subKey.GetValue("DisplayName")?.ToString();
                        if (string.IsNullOrWhiteSpace(displayName))
                        {
                            continue;
                        }

                        var info = new InstalledApplicationInfo { Name = displayName, Version = subKey.GetValue("DisplayVersion")?.ToString() };
                        if (DateTime.TryParseExact(subKey.GetValue("InstallDate")?.ToString(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime tempDate))
                        {
                            info.InstalledDate = tempDate;
                        }

                        infoList.Add(info);
                    }
                }
            }

            return infoList;
        }

        /// <summary>
        /// Private row type used only for sorting and printing within this class.
        /// </summary>
        private class InstalledApplicationInfo
        {
            public string Name { get; set; }

            public string Version { get; set; }

            public DateTime? InstalledDate { get; set; }
        }
    }
}
