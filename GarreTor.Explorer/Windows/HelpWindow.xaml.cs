/*
 * Help window whose content binds to a HelpWindowViewModel; the model also hooks into the window's
 * closing events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarreTor.Explorer.ViewModels;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        #region Methods (Constructor and other similar methods)

        public HelpWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Owner and DataContext are set before InitializeComponent, so the XAML loads with the
        /// model already in place.
        /// </summary>
        internal HelpWindow(HelpWindowViewModel model, Window owner)
        {
            if (model == null) throw new ArgumentNullException("model");

            model.WireupWindowClosingEvents(this);
            this.Owner = owner;
            this.DataContext = model;
            InitializeComponent();
            // With no owner to center on, the window opens in the middle of the screen.
            if (Owner == null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        #endregion
    }
}
