/*
 * Application entry point: it checks the license key, shows a splash screen, then builds the
 * application, loads global resources and settings, and runs the main window. Trial users first
 * see a modal help window before the main window opens. The splash stays up until the first window
 * shown raises Loaded, which closes it. When no debugger is attached, unhandled exceptions go to
 * an error window, or to an installation message for a missing native library, and either may end
 * the process.
 */
using System;


using System.Diagnostics;


using System.IO;


using System.Windows;

using System.Windows.Controls;

using System.Windows.Input;

using System.Windows.Interop;


using System.Net;

using System.Runtime.CompilerServices;

using GarreTor.Utilities;

using GarreTor.Utilities.Exceptions;

using GarreTor.Explorer.Windows;

using GarreTor.Explorer.ViewModels;

using GarreTor.Explorer.Framework.Configuration;



namespace GarreTor.Explorer

{
    public class Loader : Application
    {
        /// <summary>
        /// Set only by _ShowSplashScreen and cleared by _CloseSplashScreen, so the splash is opened
        /// at most once and closed at most once.
        /// </summary>
        static SplashScreen? _splash;

        /// <summary>
        /// WPF requires the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The key check runs before any splash or application object exists. On failure the
            // user has already seen a message or dialog, and the process exits with code 1.
            if (_FailsToHaveValidKey())
            {
                Environment.Exit(1);
            }
            _ShowSplashScreen();
            _StartApplication();
        }

        static void _CloseSplashScreen()
        {
            if (_splash != null)
            {
                _splash.Close();
                _splash = null;
            }
        }

        /// <summary>
        /// Returns true when startup must stop. That happens with no valid key, with an expired
        /// trial key (after the trial-over dialog), or with a key that does not cover this version.
        /// A valid, unexpired key for this version returns false.
        /// </summary>
        static bool _FailsToHaveValidKey()
        {
            if (GarreTorKey.IsValid)
            {
                if (GarreTorKey.IsTrial && GarreTorKey.HasTrialExpired())
                {
                    var tovm = new TrialOverWindowViewModel();
                    var tow = new TrialOverWindow(tovm);
                    tow.ShowDialog();
                    return true;
                }
                else if (!GarreTorKey.ForCurrentGarreTorVersion)
                {
                    _ShowPurchaseMessage("Your GarreTor license does not support this version of GarreTor. Purchase a new license or a support subscription at http://www.garretor.example");
                    return true;
                }
            }
            else
            {
                _ShowPurchaseMessage("Your copy of GarreTor has not been registered. Please purchase a license key for GarreTor at http://www.garretor.example.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports connectivity by fetching a well-known public web page with a one-second timeout;
        /// any exception, including a timeout, yields false.
        /// </summary>
        static bool _HasInternet()
        {
            var hasContact = false;
            try
            {
                var hw = (HttpWebRequest)WebRequest.Create("http://www.google.com");
                hw.Method = "GET";
                hw.Timeout = 1000;
                using (var reader = new StreamReader(hw.GetResponse().GetResponseStream()))
                {
                    reader.ReadToEnd();
                    reader.Close();
                }
                hasContact = true;
            }
            catch
            {
                ;
            }
            return hasContact;
        }

        /// <summary>
        /// Falls back to default settings when loading throws or returns null. The finally block
        /// guarantees a non-null result, and internet access is probed in either case.
        /// </summary>
        static ApplicationSettings _LoadApplicationSettings()
        {
            ApplicationSettings? ret = null;
            try
            {
                ret = ApplicationSettings.Load();
                ret.ProbablyHasInternetAccess = _HasInternet();
            }
            catch
            {
                ;
            }
            finally
            {
                if (ret == null)
                {
                    ret = new ApplicationSettings();
                    ret.ProbablyHasInternetAccess = _HasInternet();
                }
            }
            return ret;
        }

        static void _PopulateResourceDictionary(Loader app)
        {
            var uri = new Uri("/GarreTor.Explorer;component/Resources/GlobalResources.xaml", UriKind.Relative);
            // The loaded dictionary replaces the application's resources outright, and this
            // happens before the main window is created.
            var resourceDictionary = (ResourceDictionary)LoadComponent(uri);
            app.Resources = resourceDictionary;

            // Only a TextBox style already stored under this key (the type, as an implicit style
            // is keyed) gets the select-all-on-focus handler. No style is added otherwise.
            var textBoxKey = typeof(TextBox);
            if (app.Resources.Contains(textBoxKey))
            {
                if (app.Resources[textBoxKey] is Style s)
                {
                    s.Setters.Add(new EventSetter(UIElement.GotKeyboardFocusEvent,
                                                  new KeyboardFocusChangedEventHandler(app.OnTextBox_UniversalOnKeyboardFocus)));
                }
            }

            // The system shield icon is converted to a WPF bitmap under the key UACShieldBitmap. A
            // failure here is only traced, so startup continues without the bitmap.
            try
            {
                var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Shield.Handle,
                                                                       Int32Rect.Empty,
                                                                       null);
                app.Resources["UACShieldBitmap"] = bitmapSource;
            }
            catch (Exception wtf)
            {
                var msg = ExceptionWriter.GetCompleteInnerStackTrace(wtf);
                Trace.WriteLine(msg);
            }
        }

        static void _ShowAssemblyMissingDialogAndExit(string messageReason)
        {
            MessageBox.Show(
                "Your GarreTor Explorer installation is not complete. " + messageReason + Environment.NewLine +
                "Please ensure all the necessary GarreTor and GarreTor Explorer assemblies are located in this folder." + Environment.NewLine + Environment.NewLine +
                "GarreTorExplorer will now exit.",
                "GarreTorExplorer Installation Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            Environment.Exit(1);
        }

        static void _ShowExceptionWindow(Window owner, Exception ex, bool forceTerminate)
        {
            // The dialog result decides whether the process exits. A terminating exception always
            // exits; otherwise the process exits only when the dialog returns true.
            var result = new ErrorWindow(ex, forceTerminate) { Owner = owner }.ShowDialog();
            if (forceTerminate || (result.HasValue && result.Value == true))
            { Environment.Exit(1); }
        }

        static void _ShowPurchaseMessage(string message)
        {
            MessageBox.Show(message, "Purchase GarreTor", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        static void _ShowSplashScreen()
        {
            if (_splash == null)
            {
                _splash = new SplashScreen();
                _splash.Open();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void _StartApplication()
        {
            Trace.WriteLine("_StartApplication");
            // With a debugger attached the handler is skipped, leaving unhandled exceptions to the
            // debugger.
            if (!Debugger.IsAttached)
            {
                AppDomain.CurrentDomain.UnhandledException += OnApplicationDomain_UnhandledException;
            }

            var loaderApplication = new Loader();
            _PopulateResourceDictionary(loaderApplication);
            var appSettings = _LoadApplicationSettings();
            var mainWindow = new MainWindow(appSettings);

            // Starts true, so if reading the key throws, the help window is still shown first.
            var hasValidTrialKey = true;
            try
            {
                hasValidTrialKey = GarreTorKey.IsValid && GarreTorKey.IsTrial;
            }
            catch
            {
                ;
            }

            // The help window is modal, so Run below starts only after it closes. Its Loaded event
            // closes the splash; on the other path, the main window's Loaded event does.
            if (hasValidTrialKey)
            {
                var helpViewModel = new HelpWindowViewModel(appSettings.ProbablyHasInternetAccess, true);
                var helpWindow = new HelpWindow(helpViewModel, null);
                helpWindow.Loaded += OnFirstApplicationWin_Loaded;
                helpWindow.ShowDialog();

            }
            else
            {
                mainWindow.Loaded += OnFirstApplicationWin_Loaded;
            }

            loaderApplication.Run(mainWindow);
        }

        /// <summary>
        /// Attached through the global TextBox style, so focusing any styled text box selects all
        /// of its text.
        /// </summary>
        void OnTextBox_UniversalOnKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is TextBox t)
            {
                t.SelectAll();
            }
        }

        static void OnApplicationDomain_UnhandledException(object sender,
                                                           UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;

            // A missing native library is reported as an incomplete installation, and the process
            // ends without showing the error window.
            if (ex is DllNotFoundException)
            {
                var messageReason = "Received this error: " + Environment.NewLine + "  " + ex!.Message + Environment.NewLine + Environment.NewLine +
                    "This message is often due to these dlls not being present in this folder or your path:" + Environment.NewLine +
                    "  msvcm80.dll; msvcp80.dll; msvcr80.dll; Microsoft.VC80.CRT.manifest" + Environment.NewLine;
                _ShowAssemblyMissingDialogAndExit(messageReason);
                return;
            }

            var owner = sender as Window;

            // e.IsTerminating forces an exit after the error window when the runtime is already
            // ending the process.
            _ShowExceptionWindow(owner!, ex!, e.IsTerminating);
        }

        /// <summary>
        /// Shared by the help and main windows. Repeated calls do nothing, because
        /// _CloseSplashScreen clears the field.
        /// </summary>
        static void OnFirstApplicationWin_Loaded(object sender, RoutedEventArgs e)
        {
            _CloseSplashScreen();
        }


    }
}
