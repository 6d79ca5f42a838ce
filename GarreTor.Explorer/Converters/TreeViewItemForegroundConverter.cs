/*
 * Counterpart of the background converter: it reads the coverage state at index 0 and the Theme at
 * index 1 and returns the matching Theme text colour. A row's foreground and background therefore
 * follow the same state.
 */
using System;


using System.Globalization;



using System.Windows;

using System.Windows.Media;

using System.Windows.Data;

using GarreTor.Interfaces.Enumerations;

using GarreTor.Interfaces.Common;

using GarreTor.Explorer.Framework.Configuration;



namespace GarreTor.Explorer.Converters

{
    /// <summary>
    /// Converter used to determine the colour used in the foreground of a coverage tree view item, based on its node coverage state,
    /// and the active theme.
    /// </summary>
    public class TreeViewItemForegroundConverter : IMultiValueConverter
    {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(Brush))
            {
                throw new Exception("must convert to brush");
            }

            // If either input is still unresolved or null, the result is UnsetValue, letting the
            // binding fall back instead of reading a missing Theme.
            if ((value[0] == DependencyProperty.UnsetValue)
                || (value[1] == DependencyProperty.UnsetValue)
                || (value[0] == null)
                || (value[1] == null))
            { return DependencyProperty.UnsetValue; }

            var nodeCoverageState = (NodeCoverageState)value[0];
            var theme = value[1] as Theme;

            // States map one to one onto Theme properties. For example, Unacceptable uses
            // TreeNodePartiallyVisitedColor and NotApplicable uses TreeNodeUnvisitedColor, the
            // same pairing as the background converter.
            switch (nodeCoverageState)
            {
                case NodeCoverageState.Excluded:
                    return theme!.TreeNodeExcludedCoverageColor;

                case NodeCoverageState.Unacceptable:
                    return theme!.TreeNodePartiallyVisitedColor;

                case NodeCoverageState.Partial:
                    return theme!.TreeNodeSatisfactoryCoverageColor;

                case NodeCoverageState.Complete:
                    return theme!.TreeNodeFullCoverageColor;

                case NodeCoverageState.NotApplicable:
                    return theme!.TreeNodeUnvisitedColor;

                default:
                    // A state not listed here returns UnsetValue rather than a guessed colour.
                    return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value,
                                    Type[] targetType,
                                    object parameter,
                                    CultureInfo culture)
        {
            // Converting back is not supported and returns null.
            return null;
        }
    }
}
