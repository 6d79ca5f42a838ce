/*
 * Supplies the two section header texts for the coverage view options panel as dependency
 * properties, so XAML can bind to them and callers can override the defaults.
 */
namespace GarreTor.Explorer.Controls
{
    #region Imports

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Explorer;

    #endregion

    /// <summary>
    /// Interaction logic for CoverageViewOptionsControl.xaml
    /// </summary>
    public partial class CoverageViewOptionsControl : NCEUserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Each header falls back to its registered default text until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty CoverageOptionsHeaderProperty = DependencyProperty.Register("CoverageOptionsHeader", typeof(string), typeof(CoverageViewOptionsControl), new UIPropertyMetadata("Satisfactory Coverage Thresholds"));
        public static readonly DependencyProperty DisplayOptionsHeaderProperty = DependencyProperty.Register("DisplayOptionsHeader", typeof(string), typeof(CoverageViewOptionsControl), new UIPropertyMetadata("Display Options"));

        #endregion

        #region Online properties
        /// <summary>
        /// Wrapper over the dependency property; bindings and styles go through GetValue and
        /// SetValue, not through this accessor.
        /// </summary>
        public string CoverageOptionsHeader
        {
            get { return (string)GetValue(CoverageOptionsHeaderProperty); }
            set { SetValue(CoverageOptionsHeaderProperty, value); }
        }

        public string DisplayOptionsHeader
        {
            get { return (string)GetValue(DisplayOptionsHeaderProperty); }
            set { SetValue(DisplayOptionsHeaderProperty, value); }
        }

        #endregion

        public CoverageViewOptionsControl()
        {
            InitializeComponent();
        }
    }
}
