namespace GarreTor.Explorer.Pages.ProjectOptions
{
	using System.Windows;
	using System.Windows.Controls;

	using GarreTor.Explorer.Framework.Configuration;
	using GarreTor.Explorer.Utilities;
	using GarreTor.Interfaces.Enumerations;

	/// <summary>
    /// Advanced options
    /// </summary>
	public partial class AdvancedOptionsPage : global::GarreTor.Explorer.Pages.NCEPage
	{
		/// <summary>Ctor</summary>
		public AdvancedOptionsPage()
		{
			InitializeComponent();
		}

		private void CoverageTypeCheckBox_Click(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			// The checkbox Tag must hold a boxed CoverageType and its DataContext a
			// GarreTor3Project; any other value throws here or on the next use.
			CoverageType flag = (CoverageType)checkBox.Tag;
			GarreTor3Project project = checkBox.DataContext as GarreTor3Project;
			project.GarreTorRunSettings.CoverageType = ChangeFlag(project.GarreTorRunSettings.CoverageType, flag);
		}

		private void SymbolSearchCheckBox_Click(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			SymbolSearchPolicy flag = (SymbolSearchPolicy)checkBox.Tag;
			GarreTor3Project project = checkBox.DataContext as GarreTor3Project;
			project.GarreTorRunSettings.SymbolSearchPolicy = ChangeFlag(project.GarreTorRunSettings.SymbolSearchPolicy, flag);
		}

		/// <summary>
		/// Changes the flag.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public CoverageType ChangeFlag(CoverageType source, CoverageType value)
		{
			// A flag counts as set only when every bit of value is present in source; then all
			// those bits are cleared, otherwise all are added. Example: source 0b101, value 0b011
			// gives 0b111.
			return (source & value) == value
			       	? source & ~value
			       	: source | value;
		}

		/// <summary>
		/// Changes the flag.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public SymbolSearchPolicy ChangeFlag(SymbolSearchPolicy source, SymbolSearchPolicy value)
		{
			return (source & value) == value
			       	? source & ~value
			       	: source | value;
		}

		private void cbIISTimeout_Checked(object sender, RoutedEventArgs e)
		{
			if (cbIISTimeout.IsChecked.HasValue)
			{
				if (cbIISTimeout.IsChecked.Value)
				{
					// When checked, a saved timeout is restored if one exists, else the default of
					// 600 is used; unchecking writes 0.
					if (PersistenceHelper.IsPropertySet(PersistableName,"serviceTimeout"))
					{
						textBox1.Text = PersistenceHelper.GetPropertyValue(PersistableName, "serviceTimeout");
					}
					else
					{
						textBox1.Text = "600";
					}
				}
				else
				{
					textBox1.Text = "0";
				}
			}
		}

		private void txtServiceTimeout_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			// Every edit is saved at once while the timeout is on, including the 600 written by the
			// checkbox handler; the 0 written on unchecking is not saved.
			if (cbIISTimeout.IsChecked == true)
				PersistenceHelper.SetPropertyValue(PersistableName, "serviceTimeout",textBox.Text);
		}
	}
}
