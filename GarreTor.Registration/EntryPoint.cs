/*
 * Starts the registration program. With "/noshow" as the first argument and a valid, non-trial key
 * for the current version, it exits without showing anything. Otherwise it loads proxy settings
 * and picks whether the form starts on the existing licence or on key entry. It then builds the
 * models, view models, form and controller, and runs the controller's form.
 */
using System;
using System.Windows.Forms;
using GarreTor.Utilities;

namespace GarreTor.Registration
{
    static class EntryPoint
    {
        [STAThread]
        static void Main(string[] args)
        {
            // ToLower makes the switch case-insensitive, and any trial key always shows the form
            // here, even an unexpired one.
            if ((args.Length > 0) && (args[0].ToLower().Equals("/noshow"))
                && (GarreTorKey.ForCurrentGarreTorVersion)
                && (GarreTorKey.IsValid)
                && !GarreTorKey.IsTrial)
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ProxyInfo proxyInfo = ProxyInfo.LoadFrom(ProxyInfo.ProxyPath);
            // A null result falls back to default settings, so the proxy view model always gets an
            // instance.
            if (proxyInfo == null)
            {
                proxyInfo = new ProxyInfo();
            }

            RegistrationActionState formActionState;
            // Unlike the silent check, a trial key preselects the existing licence until it expires.
            if (GarreTorKey.IsValid && GarreTorKey.ForCurrentGarreTorVersion && !GarreTorKey.HasTrialExpired())
            {
                formActionState = RegistrationActionState.UseExisting;
            }
            else
            {
                formActionState = RegistrationActionState.UseLicenseKey;
            }

            var proxyViewModel = new ProxyInfoViewModel(proxyInfo);
            var registrationDataViewModel = new RegistrationDataViewModel(new RegistrationDataModel(formActionState));
            var mainWindowViewModel = new MainWindowViewModel(registrationDataViewModel, proxyViewModel);
            var mainForm = new frmMain(mainWindowViewModel);
            var controller = new RegistrationController(mainWindowViewModel, mainForm);
            
            Application.Run(controller.MainForm);
        }
    }
}
