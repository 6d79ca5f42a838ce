/*
 * Multi-binding converter that picks a tree row's background brush from two bound values: the
 * node's coverage state at index 0 and the active Theme at index 1. Each state maps to one Theme
 * property. Unknown states or a missing input give UnsetValue, so the binding falls back.
 */
using System;


using System.Globalization;



using System.Windows.Data;

using System.Windows;

using GarreTor.Interfaces.Enumerations;

using System.Windows.Media;

using GarreTor.Interfaces.Common;

using GarreTor.Explorer.Framework.Configuration;



namespace GarreTor.Explorer.Converters

{
    public class TreeViewItemBackgroundConverter : IMultiValueConverter
    {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Brush))
            {
                throw new Exception("must convert to brush");
            }

            // The multi-binding can run before both sources resolve, passing UnsetValue or null.
            // Returning UnsetValue then leaves the property at its fallback.
            if ((value[0] == DependencyProperty.UnsetValue)
                || (value[1] == DependencyProperty.UnsetValue)
                || (value[0] == null)
                || (value[1] == null))
            { return DependencyProperty.UnsetValue; }

            // value[0] is unboxed directly, so it must be a NodeCoverageState. value[1] must be a
            // Theme for the property lookups below.
            var nodeCoverageState = (NodeCoverageState)value[0];
            var theme = value[1] as Theme;

            switch (nodeCoverageState)
            {
                case NodeCoverageState.Excluded:
                    return theme!.TreeNodeExcludedCoverageBackColor;

                case NodeCoverageState.Unacceptable:
                    return theme!.TreeNodePartiallyVisitedBackColor;

                case NodeCoverageState.Partial:
                    return theme!.TreeNodeSatisfactoryCoverageBackColor;

                case NodeCoverageState.Complete:
                    return theme!.TreeNodeFullCoverageBackColor;

                case NodeCoverageState.NotApplicable:
                    return theme!.TreeNodeUnvisitedBackColor;

                default:
                    return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value,
                                    Type[] targetType,
                                    object parameter,
                                    CultureInfo culture)
        {
            return null;
        }
    }
}
