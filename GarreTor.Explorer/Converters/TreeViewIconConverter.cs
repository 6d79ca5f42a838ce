/*
 * Chooses the tree icon for a coverage node or element from its element type and from whether it
 * is excluded from coverage. The static constructor loads eleven icons once from application pack
 * resources and freezes them, so every converter instance and every tree row shares the same
 * bitmaps. Convert reads the coverage state and element type, taking them from a view node through
 * its wrapped Item or directly from an element. It then maps module, namespace, class, method and
 * property to a with-data or no-data icon, with a default icon for any other type. Only one-way
 * binding is supported.
 */
using System;


using System.Globalization;

using System.Linq;

using System.Windows.Data;

using System.Windows;

using GarreTor.Interfaces.Enumerations;

using System.Windows.Media;

using System.Windows.Media.Imaging;

using GarreTor.Interfaces.Common;

using GarreTor.Interfaces.View;



namespace GarreTor.Explorer.Converters

{
    public class TreeViewIconConverter : IValueConverter
    {
        /// <summary>
        /// These fields are assigned only by the static constructor. Each pair holds the icon for
        /// included items and the icon for excluded items of one element type.
        /// </summary>
        static BitmapImage _moduleWithData;
        static BitmapImage _moduleWithNoData;
        static BitmapImage _namespaceWithData;
        static BitmapImage _namespaceWithNoData;
        static BitmapImage _classWithData;
        static BitmapImage _classWithNoData;
        static BitmapImage _methodWithData;
        static BitmapImage _methodWithNoData;
        static BitmapImage _propertyWithData;
        static BitmapImage _propertyWithNoData;
        static BitmapImage _defaultImage;

        static TreeViewIconConverter()
        {
            _moduleWithData = new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/Module.ico",
                                                      UriKind.Absolute));
            _moduleWithNoData = new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/ModuleNoVisits.ico",
                                                        UriKind.Absolute));
            _namespaceWithData = new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/Namespace.ico",
                                                         UriKind.Absolute));
            _namespaceWithNoData =
                new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/NamespaceNoVisits.ico",
                                        UriKind.Absolute));

            _classWithData = new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/PublicClass.ico",
                                                     UriKind.Absolute));
            _classWithNoData =
                new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/PublicClassNoVisits.ico",
                                        UriKind.Absolute));

            _methodWithData = new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/PublicMethod.ico",
                                                      UriKind.Absolute));
            _methodWithNoData =
                new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/PublicMethodNoVisits.ico",
                                        UriKind.Absolute));

            _propertyWithData = new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/PublicProperty.ico",
                                                        UriKind.Absolute));
            _propertyWithNoData =
                new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/PublicPropertyNoVisits.ico",
                                        UriKind.Absolute));

            _defaultImage =
                new BitmapImage(new Uri(@"pack://application:,,,/Windows/Graphics/CoverageFile16.ico",
                                        UriKind.Absolute));

            // Freezing makes each bitmap read-only, which lets WPF share it across elements and
            // use it from any thread.
            _moduleWithData.Freeze();
            _moduleWithNoData.Freeze();
            _namespaceWithData.Freeze();
            _namespaceWithNoData.Freeze();
            _classWithData.Freeze();
            _classWithNoData.Freeze();
            _methodWithData.Freeze();
            _methodWithNoData.Freeze();
            _propertyWithData.Freeze();
            _propertyWithNoData.Freeze();
            _defaultImage.Freeze();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must target an ImageSource property such as Image.Source; any other
            // target throws rather than falling back.
            if (targetType != typeof(ImageSource))
            {
                throw new Exception("must convert from object to ImageSource");
            }

            if (value == DependencyProperty.UnsetValue || value == null)
                return DependencyProperty.UnsetValue;

            // hasData is true for every coverage state except Excluded, so unvisited or partly
            // covered items still get the with-data icon.
            var hasData = false;
            CoverageViewElementType elementType = default(CoverageViewElementType);
            if (value is ICoverageViewNode)
            {
                hasData = (value as ICoverageViewNode)!.NodeCoverageState != NodeCoverageState.Excluded;
                // A node carries its element type on its Item, which this cast requires to
                // implement ICoverageSupportFilter; an element is cast itself.
                elementType = ((ICoverageSupportFilter)(value as ICoverageViewNode)!.Item).ElementType;
            }
            else if (value is ICoverageViewElement)
            {
                hasData = (value as ICoverageViewElement)!.NodeCoverageState != NodeCoverageState.Excluded;
                elementType = ((ICoverageSupportFilter)(value as ICoverageViewElement)!).ElementType;
            }
            else
            {
                // Any other bound object type throws instead of returning UnsetValue.
                throw new ArgumentOutOfRangeException("value", "Expected either an ICoverageViewNode or an ICoverageViewElement");
            }

            // For example, an excluded Class element returns _classWithNoData and an included
            // Method returns _methodWithData.
            switch (elementType)
            {
                case CoverageViewElementType.Module:
                    return hasData ? _moduleWithData : _moduleWithNoData;

                case CoverageViewElementType.Namespace:
                    return hasData ? _namespaceWithData : _namespaceWithNoData;

                case CoverageViewElementType.Class:
                    return hasData ? _classWithData : _classWithNoData;

                case CoverageViewElementType.Method:
                    return hasData ? _methodWithData : _methodWithNoData;

                case CoverageViewElementType.Property:
                    return hasData ? _propertyWithData : _propertyWithNoData;

                default:
                    // Any other element type gets the generic icon, whatever hasData is.
                    return _defaultImage;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The icon is for display only, so converting back throws.
            throw new NotSupportedException();
        }
    }
}
