/*
 * Edits either the include lists or the exclude lists of a project's run settings, depending on
 * IsExcludeTab. The first data context change binds each text box to the matching
 * GarreTorRunSettings property. Loaded sets the header and the methods row visibility, and ties
 * each row to its license feature. The add-assemblies button opens a file dialog whose directory
 * and filter index are persisted under a key that differs per tab. Because that key and the
 * bindings read IsExcludeTab once, it has to be set before the control is bound or used.
 */
using System.IO;
using System.Windows;
using System.Windows.Shapes;
using GarreTor.Explorer.Converters;
using GarreTor.Explorer.Framework.Utilities;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using GarreTor.Utilities;
using GarreTor.Explorer.Utilities;
using GarreTor.Explorer.Framework.Configuration;
using GarreTor.Explorer.ValidationRules;
using GarreTor.Interfaces.Enumerations;
using Binding = System.Windows.Data.Binding;

namespace GarreTor.Explorer.Controls
{
    /// <summary>
    /// Interaction logic for ProjectOptionsIncludeExcludeControl.xaml
    /// </summary>
    public partial class ProjectOptionsIncludeExcludeControl
    {
        public bool IsExcludeTab { get; set; }

        /// <summary>
        /// Set on the first data context change. Later data context changes do not rebind the text
        /// boxes.
        /// </summary>
        bool bound = false;
        private string _cachedName;

        /// <summary>
        /// Key for persisted dialog state, the type name plus ".ExcludeTab" or ".IncludeTab". It is
        /// cached on first read, so a later change to IsExcludeTab does not change it.
        /// </summary>
        string PersistableName
        {
            get
            {
                if (_cachedName == null)
                {
                    _cachedName = GetType().ToString() + (IsExcludeTab ? ".ExcludeTab" : ".IncludeTab");
                }
                return _cachedName;
            }
        }

        public ProjectOptionsIncludeExcludeControl()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(ProjectOptionsIncludeExcludeControl_Loaded);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ProjectOptionsIncludeExcludeControl_DataContextChanged);
        }

        private void addAssemblyButton_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to the project's working directory when no directory has been saved. That
            // fallback assumes the DataContext is a GarreTor3Project.
            string initialDir = PersistenceHelper.GetPropertyValue(PersistableName, "directory");
            if (Dialogs.IsEmpty(initialDir))
            {
                initialDir = (DataContext as GarreTor3Project).GarreTorRunSettings.WorkingDirectory;
            }

            // Multi-select is on, and the title wording depends on the tab.
            var ofDialog = Dialogs.CreateOpenFileDialog(initialDir,
                                                        "Select assemblies to " + (IsExcludeTab ? "exclude from" : "include into") + " coverage",
                                                        Dialogs.FileFilter.Assembly, true);

            // restore prior state.
            if (PersistenceHelper.IsPropertySet(PersistableName, "addAssemblyFilterIndex"))
            {
                // The saved filter index is reapplied only if it was stored before.
                ofDialog.FilterIndex = PersistenceHelper.GetPropertyAsInt(PersistableName, "addAssemblyFilterIndex");
            }

            if (Dialogs.WasOkClicked(ofDialog.ShowDialog()))
            {
                // save state
                PersistenceHelper.SetPropertyValue(PersistableName, "addAssemblyFilterIndex", ofDialog.FilterIndex.ToString());
                // The saved path is the selected file's full path, not a directory.
                PersistenceHelper.SetPropertyValue(PersistableName, "directory", ofDialog.FileName); // FileName gets better behaviour than FileNames
                // update ui
                string processedString = String.Join(";", FileUtilities.ConvertStringPathToAssemblyList(ofDialog.FileNames.ToList()).ToArray());
                if (!String.IsNullOrEmpty(assembliesTextBox.Text))
                {
                    assembliesTextBox.Text = assembliesTextBox.Text + ";" + processedString;
                }
                else
                {
                    assembliesTextBox.Text = processedString;
                }
            }
        }

        /// <summary>
        /// Pairs each row's label and text box with the Include feature or the Exclude feature for
        /// that row. It then passes the whole logical tree to LicenseEnforcerForControls, with
        /// OnChildControl_IsEnabledChanged as the callback.
        /// </summary>
        private void BindItemsToLicense()
	    {
	        if (IsExcludeTab)
	        {
	            SetForFeature(assembliesGrid, GarreTorFeature.ExcludeAssemblies);
	            SetForFeature(assembliesTextBox, GarreTorFeature.ExcludeAssemblies);

                SetForFeature(attributesLabel, GarreTorFeature.ExcludeAttributes);
                SetForFeature(attributesTextBox, GarreTorFeature.ExcludeAttributes);

                SetForFeature(typeLabel, GarreTorFeature.ExcludeTypes);
                SetForFeature(typesTextBox, GarreTorFeature.ExcludeTypes);

                SetForFeature(methodLabel, GarreTorFeature.ExcludeMethod);
                SetForFeature(methodsTextBox, GarreTorFeature.ExcludeMethod);

                SetForFeature(filesLabel, GarreTorFeature.ExcludeFilePath);
                SetForFeature(filesTextBox, GarreTorFeature.ExcludeFilePath);
	        }
            else
            {
                SetForFeature(assembliesGrid, GarreTorFeature.IncludeAssemblies);
                SetForFeature(assembliesTextBox, GarreTorFeature.IncludeAssemblies);

                SetForFeature(attributesLabel, GarreTorFeature.IncludeAttributes);
                SetForFeature(attributesTextBox, GarreTorFeature.IncludeAttributes);

                SetForFeature(typeLabel, GarreTorFeature.IncludeTypes);
                SetForFeature(typesTextBox, GarreTorFeature.IncludeTypes);

                SetForFeature(methodLabel, GarreTorFeature.IncludeMethod);
                SetForFeature(methodsTextBox, GarreTorFeature.IncludeMethod);

                SetForFeature(filesLabel, GarreTorFeature.IncludeFilePath);
                SetForFeature(filesTextBox, GarreTorFeature.IncludeFilePath);
            }

            LicenseEnforcerForControls.EnableLogicalTreeForLicense(this, this, OnChildControl_IsEnabledChanged);
        }

        /// <summary>
        /// Builds a binding on the data context object whose path depends on the tab. TextBox.Text
        /// binds two-way by default, and PropertyChanged pushes each keystroke through
        /// StringArrayConverter and PreCoverageFilterValidator into the run settings.
        /// </summary>
        private Binding NewBinding(object value, string include, string exclude)
        {
            var result = new Binding();
	        result.Source = value;
	        result.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            result.ValidationRules.Add(new PreCoverageFilterValidator());
            result.Converter = new StringArrayConverter();
            if (IsExcludeTab)
                result.Path = new PropertyPath(exclude);
            else
                result.Path = new PropertyPath(include);

            return result;
        }

        void ProjectOptionsIncludeExcludeControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!bound)
            {
                bound = true;
                Binding binding = NewBinding(e.NewValue, "GarreTorRunSettings.IncludedAssemblies", "GarreTorRunSettings.ExcludedAssemblies");
                assembliesTextBox.SetBinding(TextBox.TextProperty, binding);

                binding = NewBinding(e.NewValue, "GarreTorRunSettings.IncludedAttributes", "GarreTorRunSettings.ExcludedAttributes");
                attributesTextBox.SetBinding(TextBox.TextProperty, binding);

                binding = NewBinding(e.NewValue, "GarreTorRunSettings.IncludedClassNames", "GarreTorRunSettings.ExcludedClassNames");
                typesTextBox.SetBinding(TextBox.TextProperty, binding);

                // Method names are bound only on the exclude tab, matching Loaded, which collapses
                // the methods row on the include tab.
                if (IsExcludeTab)
                {
                    binding = NewBinding(e.NewValue, "GarreTorRunSettings.IncludedMethodNames", "GarreTorRunSettings.ExcludedMethodNames");
                    methodsTextBox.SetBinding(TextBox.TextProperty, binding);
                }

                binding = NewBinding(e.NewValue, "GarreTorRunSettings.IncludedFilePaths", "GarreTorRunSettings.ExcludedFilePaths");  
                filesTextBox.SetBinding(TextBox.TextProperty, binding);

            }
        }

        /// <summary>
        /// Runs after the bindings are set up. It sets the header text and methods row visibility
        /// for the tab, then applies license gating.
        /// </summary>
        private void ProjectOptionsIncludeExcludeControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsExcludeTab)
            {
                this.headerGroupBox.Header =
                    "Assemblies to Exclude from Coverage (If these items are loaded at runtime they will be excluded)";
                methodLabel.Visibility = Visibility.Visible;
                methodsTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                this.headerGroupBox.Header =
                    "Assemblies to Include in Coverage (All other assemblies loaded at runtime will be excluded)";
                methodLabel.Visibility = Visibility.Collapsed;
                methodsTextBox.Visibility = Visibility.Collapsed;
            }

            BindItemsToLicense();

        }
    }
}
