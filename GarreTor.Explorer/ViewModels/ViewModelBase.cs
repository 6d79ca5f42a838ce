using System.ComponentModel;
using GarreTor.Explorer.Controllers;

namespace GarreTor.Explorer.ViewModels
{
    /// <summary>
    /// Base of the Explorer's view models: change notification and opening web pages.
    /// </summary>
    abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Opens the page the way the main window's help menu does.
        /// </summary>
        protected void NavigateToWebPage(string url)
        {
            MainWindowController.ShowHttpPage(url);
        }
    }
}
