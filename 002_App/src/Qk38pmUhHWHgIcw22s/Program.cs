/*
 * Entry point that checks the application's license through the component-model license manager,
 * then runs the shell host until it returns.
 */
using System;
using System.ComponentModel;
using Devart.Shell;
using AppLicenseProvider = App.Licensing.EmbeddedLicenseProvider;

namespace Qk38pmUhHWHgIcw22s
{
    [LicenseProvider(typeof(AppLicenseProvider))]
    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Validate throws when the provider grants no license, so the shell never starts.
            LicenseManager.Validate(typeof (Program));
            InternalMain();
        }

        private static void InternalMain()
        {
            // A cancellation escaping the shell ends the program quietly.
            try
            {
                using (var shell = new ShellHost(new ShellInitParameters(new ProductInfoProvider())))
                {
                    shell.Start();
                }

            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
