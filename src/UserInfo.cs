/*
 * Builds the plain-text user section of a report: whether the current Windows identity carries the
 * built-in Administrators SID, the UI language, and how the current culture writes dates, numbers
 * and currency. GetSummaryInfo puts a header line first, then reads the three properties in turn.
 * Each property is recomputed on every read, and they share no state.
 */
using System.Globalization;
using System.Security.Principal;
using System.Text;

namespace CalvaRo
{
    /// <summary>
    /// Provides methods to collect user information.
    /// </summary>
    public static class UserInfo
    {
        /// <summary>
        /// Gets the user information.
        /// </summary>
        /// <value>
        /// The user information.
        /// </value>
        public static string UserAdminInfo
        {
            get
            {
                var user = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // A claim of any type counts if its value equals the string form of the
                // Administrators SID, and that SID object is built anew for each claim tested.
                return user.HasClaim(
                       c => c.Value == new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).ToString())
                           ? Strings.UserInfoUserIsAdmin
                           : Strings.UserInfoUserIsNotAdmin;
            }
        }

        /// <summary>
        /// Gets the format information.
        /// </summary>
        /// <value>
        /// The format information.
        /// </value>
        public static string FormatInfo
        {
            get
            {
                // This is the formatting culture, which can differ from the UI culture that
                // LanguageInfo reports.
                CultureInfo currentRegion = CultureInfo.CurrentCulture;
                var formatInfo = new StringBuilder();

                formatInfo
                    .AppendFormat(
                        CultureInfo.CurrentCulture, Strings.UserInfoFormatCultureInfo, currentRegion.DisplayName,
                        currentRegion.Name).AppendLine();

                formatInfo
                    .AppendFormat(
                        CultureInfo.CurrentCulture, Strings.UserInfoDateFormatInfo,
                        currentRegion.DateTimeFormat.LongDatePattern, currentRegion.DateTimeFormat.ShortDatePattern)
                    .AppendLine();

                // Fixed sample values show grouping, the decimal separator and the negative sign;
                // under en-US the first renders as 123,456,789.12, because N uses the culture's
                // default of two decimals.
                formatInfo
                    .AppendFormat(
                        CultureInfo.CurrentCulture, Strings.UserInfoNumberFormatInfo,
                        (123456789.12345).ToString("N", currentRegion),
                        (-123456789.12345).ToString("N", currentRegion)).AppendLine();

                // There is no AppendLine here, so the text ends without a newline, and
                // GetSummaryInfo's AppendLine supplies it.
                formatInfo
                    .AppendFormat(
                        CultureInfo.CurrentCulture, Strings.UserInfoCurrencyFormatInfo,
                        (123456789.12345).ToString("C", currentRegion),
                        (-123456789.12345).ToString("C", currentRegion));

                return formatInfo.ToString();
            }
        }

        /// <summary>
        /// Gets the language information.
        /// </summary>
        /// <value>
        /// The language information.
        /// </value>
        public static string LanguageInfo
        {
            get
            {
                // The UI language's display name and its culture name, for example "English (United
                // States)" and "en-US".
                return string.Format(CultureInfo.CurrentCulture, Strings.UserInfoLanguageInfo,
                    CultureInfo.CurrentUICulture.DisplayName, CultureInfo.CurrentUICulture.Name);
            }
        }

        /// <summary>
        /// Gets the summary information.
        /// </summary>
        public static string GetSummaryInfo()
        {
            var userInfo = new StringBuilder();

            // The header text is passed as the single argument of the SectionHeader format.
            userInfo.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.SectionHeader, Strings.UserInfoHeader));
            userInfo.AppendLine(UserAdminInfo);
            userInfo.AppendLine(LanguageInfo);
            userInfo.AppendLine(FormatInfo);

            return userInfo.ToString();
        }
    }
}
