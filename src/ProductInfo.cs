/*
 * Detects two products from their registry keys and formats each one's version, install scope and
 * path for the report. Lookups are lazy and cached in static fields: the nullable flags record
 * whether a lookup has run, and the detail fields hold its result. So the registry is read at most
 * once per product for the life of the process. The tracing methods set or remove a value under
 * the chosen product's per-user key.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Text;

namespace CalvaRo
{
	public static class ProductInfo
	{
		private const string reportingKey = @"SOFTWARE\ElvaVio\OfficeConnect";
		private const string planningKey = @"SOFTWARE\ElvaVio\Planning for Excel";
		private const string installRootEntry = "InstallRoot";
		private const string installedVersionEntry = "InstalledVersion";

		/// <summary>
		/// Null means "not looked up yet". After the first lookup the flag holds true or false and
		/// is never reset, so a later install or removal in the same run is not noticed.
		/// </summary>
		private static bool? isReportingInstalled = null;
		private static bool? isPlanningInstalled = null;
		private static ProductDetail reportingInfo = null;
		private static ProductDetail planningInfo = null;

		public static string GetSummaryInfo()
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.SectionHeader, Strings.ProductInfoHeader));
			sb.AppendLine(ReportingInfo);
			sb.AppendLine(PlanningInfo);
			return sb.ToString();
		}

		public static bool IsReportingInstalled
		{
			get
			{
				EnsureReportingInfoIsSet();
				return isReportingInstalled.Value;
			}
		}

		public static bool IsPlanningInstalled
		{
			get
			{
				EnsurePlanningInfoIsSet();
				return isPlanningInstalled.Value;
			}
		}

		public static ProductDetail GetReportingDetail()
		{
			EnsureReportingInfoIsSet();
			return reportingInfo;
		}

		public static ProductDetail GetPlanningDetail()
		{
			EnsurePlanningInfoIsSet();
			return planningInfo;
		}

		public static string ReportingInfo
		{
			get
			{
				var info = GetReportingDetail();
				if (info == null)
				{
					return Strings.ProductInfoReportingProductNotInstalled;
				}

				// The whole line uses InvariantCulture; string.Format renders a null
				// InstalledVersion as empty text.
				return string.Format(
					CultureInfo.InvariantCulture,
					Strings.ProductInfoFormat,
					Strings.ReportingProductNameGeneral,
					info.InstalledVersion,
					info.IsMachineInstallation ? Strings.PerMachine : Strings.PerUser,
					info.InstallationPath);
			}
		}

		public static string PlanningInfo
		{
			get
			{
				var info = GetPlanningDetail();
				if (info == null)
				{
					return Strings.ProductInfoPlanningProductNotInstalled;
				}

				return string.Format(
					CultureInfo.InvariantCulture,
					Strings.ProductInfoFormat,
					Strings.PlanningProductName,
					info.InstalledVersion,
					info.IsMachineInstallation ? Strings.PerMachine : Strings.PerUser,
					info.InstallationPath);
			}
		}

		public static void StartVerboseTracing(ProductComponent component)
		{
			// Any component other than PlanningExcel, including the Word and PowerPoint choices,
			// maps to the reporting key.
			EnableVerboseTracing(component == ProductComponent.PlanningExcel ? planningKey : reportingKey, true);
		}

		public static void StopVerboseTracing(ProductComponent component)
		{
			EnableVerboseTracing(component == ProductComponent.PlanningExcel ? planningKey : reportingKey, false);
		}

		private static void EnableVerboseTracing(string keyPath, bool enable)
		{
			// CreateSubKey opens or creates the per-user key, so enabling works even when the key
			// is missing; disabling passes false so an absent value does not throw.
			using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
			{
				if (enable)
				{
					// Stores the enum member's name, "Verbose", as a string value.
					key.SetValue("TraceLevel", System.Diagnostics.SourceLevels.Verbose.ToString());
				}
				else
				{
					key.DeleteValue("TraceLevel", false);
				}
			}
		}

		private static void EnsureReportingInfoIsSet()
		{
			if (!isReportingInstalled.HasValue)
			{
				reportingInfo = GetProductInfo(reportingKey);
				isReportingInstalled = (reportingInfo != null);
			}
		}

		private static void EnsurePlanningInfoIsSet()
		{
			if (!isPlanningInstalled.HasValue)
			{
				planningInfo = GetProductInfo(planningKey);
				isPlanningInstalled = (planningInfo != null);
			}
		}

		/// <summary>
		/// Searches the 32-bit machine view, then the 64-bit machine view, then the current user.
		/// The first key found wins, so a machine key lacking InstallRoot returns null without the
		/// per-user key being tried.
		/// </summary>
		private static ProductDetail GetProductInfo(string keyPath)
		{
			RegistryKey regKey = null;
			try
			{
				var detail = new ProductDetail();

				// Prefer 32-bit per-machine
				var isMachineInstall = true;
				using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
				{
					// Only the subkey outlives the using block. The base key is disposed at once,
					// and the subkey is disposed in finally, including on the early null returns.
					regKey = localMachineKey?.OpenSubKey(keyPath);
				}

				// If 32-bit per-machine failed, try 64-bit per-machine
				if (regKey == null)
				{
					using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
					{
						regKey = localMachineKey?.OpenSubKey(keyPath);
					}
				}

				// If 32 and 64-bit per-machine failed, try default user
				if (regKey == null)
				{
					// Set before the per-user attempt, so a detail built from that key reports a
					// per-user install.
					isMachineInstall = false;
					using (var currentUserKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
					{
						regKey = currentUserKey?.OpenSubKey(keyPath);
					}
				}

				if (regKey == null)
				{
					return null;
				}

				var installPath = regKey.GetValue(installRootEntry) as string;
				if (installPath == null)
				{
					return null;
				}
				detail.InstallationPath = installPath;
				detail.IsMachineInstallation = isMachineInstall;
				// A missing or empty version leaves InstalledVersion null, and so does text that
				// Version.TryParse rejects; "1.2.3" becomes version 1.2.3.
				var version = regKey.GetValue(installedVersionEntry) as string;
				if (!string.IsNullOrEmpty(version))
				{
					System.Version.TryParse(version, out var installedVersion);
					detail.InstalledVersion = installedVersion;
				}
				return detail;
			}
			finally
			{
				regKey?.Dispose();
			}
		}
	}

	/// <summary>
	/// A plain result holder; InstalledVersion can be null even when the other two properties are
	/// set.
	/// </summary>
	public class ProductDetail
	{
		public System.Version InstalledVersion { get; set; }
		public string InstallationPath { get; set; }
		public bool IsMachineInstallation { get; set; }
	}
}
