/*
 * Entry point that registers an assembly resolver and then starts the collector wizard. The
 * resolver serves the wizard framework library from a resource embedded in this executable.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.WizardFramework;
using Microsoft.Win32;
using CalvaRo.Properties;

namespace CalvaRo
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            // Put all logic in a separate method to ensure the Microsoft.WizardFramework dll is loaded AFTER our handler has been registered
            MainCore();
        }

        /// <summary>
        /// NoInlining keeps this a separate method, so its references to wizard types are resolved
        /// only when it is compiled, which happens after Main has attached the handler.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void MainCore()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            CollectorWizardForm form = new CollectorWizardForm();
            form.Start();
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args == null)
                return null;

            AssemblyName askedAssembly = new AssemblyName(args.Name);
            // Matches any requested name containing the text; for example,
            // "Microsoft.WizardFramework" maps to "<namespace of
            // CertificateInfo>.Resources.Microsoft.WizardFramework.dll". Other assemblies get
            // null, which leaves normal loading failure in place.
            if (askedAssembly.Name.Contains("WizardFramework"))
            {
                string resourcePath = typeof(CertificateInfo).Namespace + ".Resources." + askedAssembly.Name + ".dll";

                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                {
                    if (stream == null)
                        return null;

                    using (MemoryStream binaryStream = new MemoryStream())
                    {
                        stream.CopyTo(binaryStream);
                        // The resource stream is copied into memory because Assembly.Load takes a
                        // byte array here; a missing resource has already returned null above.
                        return Assembly.Load(binaryStream.ToArray());
                    }
                }
            }

            return null;
        }
    }
}
