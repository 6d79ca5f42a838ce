/*
 * Chooses the filter row template from the key edition, not from the item. If AdvancedFilters is
 * supported it returns CompleteTemplate, otherwise ClassicTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using GarreTor.Utilities;
using GarreTor.Interfaces.Enumerations;

namespace GarreTor.Explorer.Controls
{
    public class GarreTorEditionFiltersTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ClassicTemplate { get; set; }

        public DataTemplate CompleteTemplate { get; set; }

        /// <summary>
        /// Returns null if the chosen template property was never set.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (UtilityFunctions.KeyEditionSupportsFeature(GarreTorFeature.AdvancedFilters))
            {
                return this.CompleteTemplate;
            }
            else
            {
                return this.ClassicTemplate;
            }
        }
    }
}
