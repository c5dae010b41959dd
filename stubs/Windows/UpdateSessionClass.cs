// Stand-in for the Windows Update Agent's UpdateSession (WUApiLib) for builds off Windows:
// the update history is this host's package history from /var/log/dpkg.log, newest first.
namespace WUApiLib {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public class UpdateSessionClass : UpdateSession {
        public IUpdateSearcher CreateUpdateSearcher() {
            return new PackageHistorySearcher();
        }

        private class PackageHistorySearcher : IUpdateSearcher {
            private const string LogPath = "/var/log/dpkg.log";

            public bool Online { get; set; }

            public IUpdateHistoryEntryCollection QueryHistory(int startIndex, int Count) {
                var entries = new List<IUpdateHistoryEntry2>();
                if (File.Exists(LogPath)) {
                    // A line reads "<date> <time> <action> <package> <old version> <new version>".
                    foreach (string line in File.ReadLines(LogPath)) {
                        string[] fields = line.Split(' ');
                        if (fields.Length < 6) {
                            continue;
                        }

                        bool installed = fields[2] == "install" || fields[2] == "upgrade";
                        if (!installed && fields[2] != "remove" && fields[2] != "purge") {
                            continue;
                        }

                        entries.Add(new PackageHistoryEntry {
                            Operation = installed ? tagUpdateOperation.uoInstallation : tagUpdateOperation.uoUninstallation,
                            Date = DateTime.ParseExact(fields[0] + " " + fields[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                            Title = fields[3] + " " + (installed ? fields[5] : fields[4])
                        });
                    }
                }

                entries.Reverse();
                return new PackageHistory(entries.Skip(startIndex).Take(Count));
            }
        }

        private class PackageHistory : IUpdateHistoryEntryCollection {
            private readonly List<IUpdateHistoryEntry2> entries;

            public PackageHistory(IEnumerable<IUpdateHistoryEntry2> entries) {
                this.entries = entries.ToList();
            }

            public IEnumerator GetEnumerator() {
                return this.entries.GetEnumerator();
            }
        }

        /// <summary>
        /// An entry here carries only Operation, Date and Title. A Windows Update history entry
        /// also has a result code, a description and an update identity, which this stub does not
        /// give.
        /// </summary>
        private class PackageHistoryEntry : IUpdateHistoryEntry2 {
            public tagUpdateOperation Operation { get; set; }

            public DateTime Date { get; set; }

            public string Title { get; set; }
        }
    }
}
