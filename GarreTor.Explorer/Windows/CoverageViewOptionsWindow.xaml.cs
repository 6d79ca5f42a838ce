/*
 * Options window bound to application settings, whose content-frame pages bind to a coverage view
 * instead: after each frame navigation, the loaded page's data context is replaced with that view.
 */
using GarreTor.Interfaces.View;
using System.Windows.Controls;
using GarreTor.Explorer.Framework.Configuration;
using System.Windows.Navigation;
using System.Windows;

namespace GarreTor.Explorer.Windows
{
    public partial class CoverageViewOptionsWindow : NCEWindow
    {
        private ICoverageView _view;

        private ICoverageView CoverageData
        {
            get { return _view; }
        }

        public CoverageViewOptionsWindow()
        {
            InitializeComponent();
        }

        public CoverageViewOptionsWindow(ApplicationSettings sett, ICoverageView view, Window owner)
        {
            DataContext = sett;
            Owner = owner;
            _view = view;
            InitializeComponent();
        }

        private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            var fe = e.Content as FrameworkElement;
            // Content that isn't a FrameworkElement has no DataContext to set; after the
            // parameterless constructor, the view assigned is null.
            if (fe != null) 
                fe.DataContext = CoverageData;
            
        }
    }
}
