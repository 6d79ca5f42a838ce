/*
 * Shows a preview of a run script or settings file built from the coverage run settings passed in.
 * Choosing an entry in lstScripts parses its Tag into a ScriptOutputType, and CreateScriptContent
 * hands that type to GarreTorScriptWriter. The result replaces the text box contents. The Loaded
 * handler runs the same path once, so the initially selected entry is shown when the window opens.
 */
using System.Windows.Controls;
using GarreTor.Explorer.Framework.Scripting;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.Model;
using System.Windows;
using System;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// Interaction logic for GenerateWindow.xaml
    /// </summary>
    public partial class GenerateWindow : NCEWindow
    {
        #region Properties

        ICoverageModelRunSettings ModelSettings
        {
            get;
            set;
        }

        #endregion

        #region Implementation (General)

        string CreateScriptContent(ScriptOutputType type, ICoverageModelRunSettings settings)
        {
            switch (type)
            {
                case ScriptOutputType.NCCommandLine:
                    // The executable path is wrapped in double quotes so a path containing spaces
                    // stays one token; the writer's format token and the argument list follow it.
                    return 
                        "\"" + 
                        settings.GarreTorExe + 
                        "\"" + 
                        GarreTorScriptWriter.CommandLineFormatToken + 
                        GarreTorScriptWriter.CreateCommandLineArguments(settings, true);

                case ScriptOutputType.NCExplorerSettingsFile:
                    return GarreTorScriptWriter.GetSettingsFileContent(settings);

                case ScriptOutputType.TestDriven:
                case ScriptOutputType.TestDrivenBatchFile:
                case ScriptOutputType.Version2ConsoleBatchFile:
                case ScriptOutputType.Version3ConsoleBatchFile:
                   return GarreTorScriptWriter.CreateScriptContent(settings, type);

                // Any other output type gives an empty preview rather than an error.
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Implementation (Event Handlers)

        void lstScripts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events raised while InitializeComponent is still loading the XAML arrive
            // before the controls are ready, so they are ignored.
            if (!IsInitialized)
            {
                return;
            }
            if (!(sender is ListView))
            {
                return;
            }
            if (this.generatedText == null)
            {
                return;
            }

            var lst = sender as ListView;
            var item = lst.SelectedItem as ListViewItem;

            if (item == null)
            {
                return;
            }

            // The item's Tag must be the exact name of a ScriptOutputType member, otherwise
            // Enum.Parse throws.
            var scriptType = (ScriptOutputType)Enum.Parse(typeof(ScriptOutputType), item.Tag as string);
            string generated = string.Empty;

            // Without run settings, an explanatory message is shown in place of a script.
            if (ModelSettings == null)
            {
                generated = "\r\nThere was an error generating the script because GarreTor's" +
                            "\r\ncurrent run settings could not be retrieved. Create an GarreTor project," +
                            "\r\nset the GarreTor run settings through the Project Options window," +
                            "\r\nand try again.";
            }
            else
            {
                generated = this.CreateScriptContent(scriptType, ModelSettings);
            }
            generatedText.Clear();
            generatedText.Text = generated;
        }

        #endregion

        #region Methods (Constructor and other similar methods)

        private GenerateWindow()
        {
            this.InitializeComponent();
        }

        public GenerateWindow(ICoverageModelRunSettings settings, Window owner)
        {
            this.Owner = owner;
            ModelSettings = settings;
            Loaded+= GenerateWindow_Loaded;
            this.InitializeComponent();
        }

        void GenerateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Passes null event args, which the handler never reads, to render the already
            // selected entry once the controls exist.
            lstScripts_SelectionChanged(lstScripts, null);
        }
        #endregion
    }
}
