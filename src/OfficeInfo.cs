/*
 * Builds a plain-text diagnostic report about Office on this machine from the registry, a helper's
 * application detection, the Excel start-up folder and, for Excel, a live automation instance.
 * GetSummaryInfo joins four independent sections. GetAddInInfo separately lists registered COM
 * add-ins per user and per machine for one application, plus VBA add-ins for Excel. The two
 * registry path constants are shared by the version scan and the machine add-in lookup, which
 * picks between them by application and operating-system bitness. The VSTO logging pair only
 * toggles a user environment variable and keeps no state.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace CalvaRo
{
	public static class OfficeInfo
	{
		private const string defaultOfficeKeyPath = @"SOFTWARE\Microsoft\Office";
		private const string wowOfficeKeyPath = @"SOFTWARE\Wow6432Node\Microsoft\Office";

		/// <summary>
		/// Sections always appear in this order: VSTO runtime, registry-listed versions,
		/// helper-detected applications, then personal macro files.
		/// </summary>
		public static string GetSummaryInfo()
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.SectionHeader, Strings.OfficeInfoHeader));
			sb.AppendLine(VSTOVersionInfo);
			sb.AppendLine(LikelyInstalledOfficeVersions);
			sb.AppendLine(OfficeHelperDetectedInfo);
			sb.AppendLine(PersonalMacroFileInfo);
			return sb.ToString();
		}

		public static string LikelyInstalledOfficeVersions
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(Strings.OfficeInfoVersionsLikelyInstalled);
				// On a 64-bit OS the Wow6432Node tree is scanned as well, and its versions are
				// listed after the native ones; each call returns an empty string when its key is
				// absent.
				sb.Append(GetInstalledOfficeInfo(defaultOfficeKeyPath));
				if (Environment.Is64BitOperatingSystem)
				{
					sb.Append(GetInstalledOfficeInfo(wowOfficeKeyPath));
				}
				return sb.ToString();
			}
		}

		private static string GetInstalledOfficeInfo(string keyPath)
		{
			var sb = new StringBuilder();
			// The pattern is anchored only at the start, so names like "16.0" qualify while
			// "Common" is skipped; anything after the leading digits-dot-digits is ignored.
			var versionRegEx = new Regex(@"^\d{1,5}\.\d{1,5}");
			string[] expectedAppKeys = { "Excel", "PowerPoint", "Word", "ClickToRun" };

			using (var officeKey = Registry.LocalMachine.OpenSubKey(keyPath))
			{
				if (officeKey == null)
				{
					return sb.ToString();
				}
				// Version subkeys are visited in the registry's enumeration order, one output line
				// each. For example, "16.0" with Excel\InstallRoot and Word\InstallRoot subkeys
				// yields the prefix followed by " Excel Word".
				foreach (var versionSubkeyName in officeKey.GetSubKeyNames().Where(kn => versionRegEx.IsMatch(kn)))
				{
					using (var versionSubkey = officeKey.OpenSubKey(versionSubkeyName))
					{
						var output = string.Format(CultureInfo.CurrentCulture, Strings.OfficeInfoInstalledVersionDetailPrefix, versionSubkeyName);
						var foundValue = false;
						foreach (var appSubkeyName in versionSubkey.GetSubKeyNames().Where(kn => expectedAppKeys.Contains(kn, StringComparer.OrdinalIgnoreCase)))
						{
							using (var appSubkey = versionSubkey.OpenSubKey(appSubkeyName))
							{
								// An InstallRoot subkey marks the application as installed; a
								// ClickToRun key that has one is listed by its own name rather
								// than as "365".
								if (appSubkey.GetSubKeyNames().Any(kn => string.Compare(kn, "InstallRoot", StringComparison.OrdinalIgnoreCase) == 0))
								{
									foundValue = true;
									output += " " + appSubkeyName;
								}
								else if (string.Compare(appSubkeyName, "ClickToRun", StringComparison.OrdinalIgnoreCase) == 0)
								{
									// Without InstallRoot, a ClickToRun key counts only when it
									// holds an InstallPath value, and then it contributes " 365".
									if (appSubkey.GetValueNames().Any(vn => string.Compare(vn, "InstallPath", StringComparison.OrdinalIgnoreCase) == 0))
									{
										foundValue = true;
										output += " 365";
									}
								}
							}
						}
						// A version with no install marker under any app key produces no line at
						// all.
						if (foundValue)
						{
							sb.AppendLine(output);
						}
					}
				}
			}

			return sb.ToString();
		}

		public static string OfficeHelperDetectedInfo
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(Strings.OfficeInfoHelperDetectedVersions);
				// Each application gets two tab-indented lines in the fixed order Excel, Word,
				// PowerPoint: one with name, "x64" or "x86" and version, and one with its
				// location.
				OfficeAppType[] appTypes = new OfficeAppType[] { OfficeAppType.Excel, OfficeAppType.Word, OfficeAppType.PowerPoint };
				foreach (var appType in appTypes)
				{
					ApplicationInfo appInfo = OfficeHelper.GetApplicationInfo(appType);
					sb.AppendFormat(CultureInfo.CurrentCulture, "\t" + Strings.OfficeInfoApplicationOutputFormat, appInfo.Name, appInfo.Is64Bit ? "x64" : "x86", appInfo.Version).AppendLine();
					sb.AppendFormat(CultureInfo.CurrentCulture, "\t" + Strings.OfficeInfoApplicationLocationOutputFormat, appInfo.Location).AppendLine();
				}
				return sb.ToString();
			}
		}

		public static string VSTOVersionInfo
		{
			get
			{
				string vstoVersion = null;
				// The 32-bit view is opened explicitly, so the same key is read whatever this
				// process's bitness. A missing key and a non-string Version value both end as the
				// not-found text.
				using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				using (var vstoKey = localMachineKey.OpenSubKey(@"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R"))
				{
					if (vstoKey != null)
					{
						vstoVersion = vstoKey.GetValue("Version") as string;
					}
				}
				return string.Format(CultureInfo.CurrentCulture, Strings.OfficeInfoVstoVersionInfo, vstoVersion ?? Strings.NotFound);
			}
		}

		public static string PersonalMacroFileInfo
		{
			get
			{
				// Uses the roaming application-data XLSTART folder; a missing folder returns its
				// own message before any enumeration.
				var personalXLSTARTFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Excel\XLSTART"));
				if (!personalXLSTARTFolder.Exists)
				{
					return Strings.OfficeInfoPersonalMacroFolderDoesntExist;
				}
				try
				{
					// EnumerateFiles is lazy, so Any and the later Select each walk the tree
					// including subfolders. Both run inside the try, so an IOException in either
					// pass becomes the error line. Only file names, not paths, are joined with
					// ";".
					var files = personalXLSTARTFolder.EnumerateFiles("*", SearchOption.AllDirectories);
					return files.Any() ? string.Format(CultureInfo.CurrentCulture, Strings.OfficeInfoPersonalMacroFileList, string.Join(";", files.Select(f => f.Name))) : Strings.OfficeInfoNoPersonalMacroFiles;
				}
				catch (IOException ex)
				{
					return string.Format(CultureInfo.CurrentCulture, Strings.OfficeInfoErrorCheckingForMacroFile, ex.Message);
				}
			}
		}

		public static string GetAddInInfo(OfficeAppType appType)
		{
			var sb = new StringBuilder();
			var appInfo = OfficeHelper.GetApplicationInfo(appType);
			var is64BitApp = appInfo.Is64Bit;

			sb.AppendLine(Strings.SectionSeparator);
			sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.OfficeInfoUserComAddInsHeader, appInfo.Name));
			sb.AppendLine(Strings.SectionSeparator);
			// Per-user registrations are read from HKCU with no bitness switch; a missing key
			// leaves only the section header.
			using (var userOfficeKey = Registry.CurrentUser.OpenSubKey(defaultOfficeKeyPath))
			{
				if (userOfficeKey != null)
				{
					EnumerateAndOutputAddinInfo(sb, appInfo, userOfficeKey);
				}
			}

			sb.AppendLine(Strings.SectionSeparator);
			sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.OfficeInfoMachineComAddInsHeader, appInfo.Name));
			sb.AppendLine(Strings.SectionSeparator);
			// A 64-bit application, or any application on a 32-bit OS, reads the native Office
			// key; a 32-bit application on a 64-bit OS reads the Wow6432Node copy.
			using (var machineOfficeKey = Registry.LocalMachine.OpenSubKey(is64BitApp || !Environment.Is64BitOperatingSystem ? defaultOfficeKeyPath : wowOfficeKeyPath))
			{
				if (machineOfficeKey != null)
				{
					EnumerateAndOutputAddinInfo(sb, appInfo, machineOfficeKey);
				}
			}

			// Only Excel gets the extra VBA section, which launches an Excel instance through COM.
			if (appType == OfficeAppType.Excel)
			{
				GetExcelVBAAddInInfo(sb);
			}

			return sb.ToString();
		}

		public static void StartVstoLogging()
		{
			// The User target writes the user's persistent environment, so it affects processes
			// started afterwards, not this process or an already running Office application.
			// StopVstoLogging removes it by passing null.
			Environment.SetEnvironmentVariable("VSTO_LOGALERTS", "1", EnvironmentVariableTarget.User);
		}

		public static void StopVstoLogging()
		{
			Environment.SetEnvironmentVariable("VSTO_LOGALERTS", null, EnvironmentVariableTarget.User);
		}

		private static void GetExcelVBAAddInInfo(StringBuilder sb)
		{
			sb
				.AppendLine(Strings.SectionSeparator)
				.AppendLine(Strings.OfficeInfoVbaAddInsHeader)
				.AppendLine(Strings.SectionSeparator);

			Microsoft.Office.Interop.Excel.Application excelApplication = null;
			try
			{
				// If they don't have Excel installed, this should throw an exception
				Guid CLSID_EXCEL_APPLICATION = new Guid("00024500-0000-0000-C000-000000000046");
				// Creating the object by class id starts Excel out of process. The finally block
				// quits and releases it after success or a caught failure, so it does not keep
				// running after the report.
				excelApplication = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(CLSID_EXCEL_APPLICATION));
				// Add-ins are numbered from 1 in the order the AddIns collection yields them;
				// Installed selects the enabled or disabled text.
				var i = 0;
				foreach (AddIn addIn in excelApplication.AddIns)
				{
					sb
						.AppendFormat(CultureInfo.CurrentCulture, Strings.OfficeInfoVbaAddInInfoFormat, ++i, addIn.Title, addIn.Installed ? Strings.Enabled : Strings.Disabled)
						.AppendLine();
				}
			}
			catch (COMException ex)
			{
				// COM, cast and platform failures are caught (a runtime without COM throws
				// PlatformNotSupportedException), so a machine without a registered Excel still
				// produces a report with an explanatory line instead of aborting.
				HandleException(ex);
			}
			catch (InvalidCastException ex)
			{
				HandleException(ex);
			}
			catch (PlatformNotSupportedException ex)
			{
				HandleException(ex);
			}
			finally
			{
				// This is null when creation or the cast failed, and then there is nothing to
				// quit.
				if (excelApplication != null)
				{
					excelApplication.Quit();
					Marshal.ReleaseComObject(excelApplication);
					excelApplication = null;
				}
			}

			// Writes a fixed explanation plus the full exception text into the report, so the
			// caller still gets a string instead of an exception.
			void HandleException(Exception ex)
			{
				sb.AppendLine(@"An error occurred trying to create an Excel.Application instance to obtain VBA add-in information. This is likely due to a COM registration problem on the machine.");
				sb.AppendLine(@"Exception details: " + ex?.ToString());
			}
		}

		private static void EnumerateAndOutputAddinInfo(StringBuilder sb, ApplicationInfo appInfo, RegistryKey regKey)
		{
			var addInInfoList = new List<AddinInfo>();
			// Looks under "<application identifier>\Addins" below the root key passed in; each
			// subkey name is treated as the add-in's ProgID.
			using (var addInsRegKey = regKey.OpenSubKey(Path.Combine(appInfo.Identifier, "Addins")))
			{
				if (addInsRegKey != null)
				{
					foreach (var addInProgId in addInsRegKey.GetSubKeyNames())
					{
						using (var addInKey = addInsRegKey.OpenSubKey(addInProgId))
						{
							var description = addInKey.GetValue("Description") as string;
							var friendlyName = addInKey.GetValue("FriendlyName") as string;
							AddInLoadBehavior loadBehavior;
							// A missing LoadBehavior defaults to 0. The value is converted to text
							// and then parsed, so a number with no named member still parses and
							// later prints as digits. Unparsable text leaves the enum's default
							// value.
							Enum.TryParse<AddInLoadBehavior>(addInKey.GetValue("LoadBehavior", 0).ToString(), out loadBehavior);
							// An entry is dropped only when all three conditions hold; a friendly
							// name, a description or any other load behavior keeps it.
							if (string.IsNullOrEmpty(friendlyName) && string.IsNullOrEmpty(description) && loadBehavior == AddInLoadBehavior.Unloaded)
							{
								// Registry keys are present, but they are disabled and have empty properties. These are "ghost" entries
								continue;
							}

							addInInfoList.Add(new AddinInfo(addInProgId, friendlyName, description, loadBehavior));
						}
					}
				}
			}

			var i = 0;
			// Sorting uses the load behavior's name, not its numeric value. Numbering restarts at
			// 1 on each call, so the user and machine lists count separately.
			foreach (AddinInfo addInInfo in addInInfoList.OrderBy(a => a.LoadBehavior.ToString()))
			{
				// The format arguments are index, ProgID, a newline, friendly name, description,
				// load behavior name and a tab; the two AppendLine calls leave a blank line
				// between entries.
				sb
					.AppendFormat(
						CultureInfo.CurrentCulture,
						Strings.OfficeInfoComAddInInfoFormat,
						++i,
						addInInfo.Name,
						Environment.NewLine,
						addInInfo.FriendlyName,
						addInInfo.Description,
						addInInfo.LoadBehavior.ToString(),
						/* separator */ "\t")
					.AppendLine()
					.AppendLine();
			}
		}

		/// <summary>
		/// Holds one add-in row. The constructor substitutes the not-provided text for a null or
		/// empty friendly name or description, so the formatter never prints blanks for them.
		/// </summary>
		private class AddinInfo
		{
			public string Name { get; set; }
			public string FriendlyName { get; set; }
			public string Description { get; set; }
			public AddInLoadBehavior LoadBehavior { get; set; }

			public AddinInfo(string name, string friendlyName, string description, AddInLoadBehavior loadBehavior)
			{
				this.Name = name;
				this.FriendlyName = !string.IsNullOrEmpty(friendlyName) ? friendlyName : Strings.NotProvided;
				this.Description = !string.IsNullOrEmpty(description) ? description : Strings.NotProvided;
				this.LoadBehavior = loadBehavior;
			}
		}
	}
}
