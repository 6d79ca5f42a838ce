/*
 * Serves as the base for the explorer's dialogs: it sets a shared look, restores each window's
 * position, size and state from stored application settings keyed by PersistableName, and gates
 * child controls by license edition. Controls are tagged with the attached ForFeature property,
 * and the license checks test that feature against the current key edition. The constructor
 * applies defaults, chooses the startup location and binds the geometry to the store, then waits
 * for Initialized to run the license pass over the built tree, running it again whenever a child
 * becomes enabled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GarreTor.Explorer.Controllers;
using GarreTor.Explorer.Converters;
using GarreTor.Explorer.Framework;
using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Explorer.Utilities;
using GarreTor.Interfaces;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.GarreTor.Explorer;
using GarreTor.Utilities;
using GarreTor.Utilities.Exceptions;

namespace GarreTor.Explorer.Windows
{
    /// <summary>
    /// A custom base class for all GarreTorExplorer-specific dialogs. Should not be used outside the GarreTor
    /// assembly.
    /// </summary>
    public class NCEWindow : Window, ISupportsLicensableControls, INotifyPropertyChanged
    {
        #region dependency properties and associated methods
        /// <summary>
        /// Attached property naming the feature a control needs; it is registered without metadata,
        /// so an untagged control reads the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty ForFeatureProperty
            = DependencyProperty.RegisterAttached("ForFeature", typeof(GarreTorFeature), typeof(NCEWindow));


        /// <summary>
        /// Gets the <see cref="GarreTorFeature"/> value for the specified dependency object.
        /// </summary>
        [TypeConverter(typeof(GarreTorFeatureConverter))]
        [AttachedPropertyBrowsableForChildren]
        public static GarreTorFeature GetForFeature(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (GarreTorFeature)element.GetValue(ForFeatureProperty);
        }


        /// <summary>
        /// Sets the <see cref="GarreTorFeature"/> value for the specified dependency object.
        /// </summary>
        public static void SetForFeature(UIElement element, GarreTorFeature value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(ForFeatureProperty, value);
        }
        #endregion

        #region fields
        private string _persistableName;
        #endregion

        #region properties
        /// <summary>
        /// This is the value that was used to register the window or control's properties in the list of
        /// persistable classes. When we want to persist this class we ask the application settings
        /// for values associated with it. The decision wasn't made to use the type for this because,
        /// normally, we are supporting multiple dialogs of the same type and this would make it impossible
        /// to differentiate between them. If this name is not overwritten by another class, a default 
        /// value is assigned that corresponds with the type of the window.
        /// </summary>  
        public virtual string PersistableName
        {
            get
            {
                // Computed lazily and cached; the default is the full type name, such as
                // GarreTor.Explorer.Windows.DragDropQuestion, so two windows of one type share
                // stored settings unless a derived class sets its own name. Setting null or empty
                // brings the default back on the next read.
                if (string.IsNullOrEmpty(_persistableName))
                {
                    _persistableName = GetType().ToString();
                }

                return _persistableName;
            }
            protected set
            {
                _persistableName = value;
            }
        }
        #endregion

        #region methods
        public bool IsControlEnabledForLicense(UIElement control)
        {
            // A null control counts as not licensed here and in IsControlDisabledForLicense, which
            // keeps the two methods exact opposites.
            if (control == null)
                return false;

            return UtilityFunctions.KeyEditionSupportsFeature(GetForFeature(control));
        }


        public bool IsControlDisabledForLicense(UIElement control)
        {
            if (control == null)
                return true;

            return !UtilityFunctions.KeyEditionSupportsFeature(GetForFeature(control));
        }
        #endregion

        #region event handlers
        private void OnChildControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to enabled triggers the pass; it is called without a handler, unlike
            // the call from NCEWindow_Initialized, which passes this method.
            if ((bool)e.NewValue)
            {
                LicenseEnforcerForControls.EnableLogicalTreeForLicense(this, this, null);
            }
        }
        #endregion

        #region constructors
        public NCEWindow()
            : base()
        {
            // These run in the base constructor, so overrides of the virtual methods and of
            // PersistableName execute before a derived class's constructor body; a name assigned
            // there is not seen by these bindings or by the location check.
            SetupDefaultPropertyValues();
            CalculateWindowLocation();
            SetupDefaultBindings();

            // Deferred to Initialized so the license pass sees the child controls that a derived
            // window builds in InitializeComponent.
            Initialized += NCEWindow_Initialized;
        }
        #endregion

        #region event
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region methods
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region virtual methods

        protected virtual void SetupDefaultBindings()
        {
            Trace.WriteLine("NCEWindow.SetupDefaultBindings");

            // Without loaded settings the window keeps its content-sized dimensions and the
            // CenterScreen placement.
            if (MainWindowController.ApplicationSettings != null)
            {
                SetBinding(Window.TopProperty, PersistenceHelper.CreateBindingToStoredApplicationProperty(PersistableName, "top"));
                SetBinding(Window.LeftProperty, PersistenceHelper.CreateBindingToStoredApplicationProperty(PersistableName, "left"));
                SetBinding(Window.WidthProperty, PersistenceHelper.CreateBindingToStoredApplicationProperty(PersistableName, "width"));
                SetBinding(Window.HeightProperty, PersistenceHelper.CreateBindingToStoredApplicationProperty(PersistableName, "height"));
                SetBinding(Window.WindowStateProperty, PersistenceHelper.CreateBindingToStoredApplicationProperty(PersistableName, "windowstate"));
            }
        }

        protected virtual void CalculateWindowLocation()
        {
            Trace.WriteLine("NCEWindow.CalculateWindowLocation");

            if (MainWindowController.ApplicationSettings != null)
            {
                // Example: with a virtual screen from left -1920 to right 1920 and top 0 to bottom
                // 1080, a stored left of 2500 is outside, so the window is centred; stored top 500
                // and left 100 give Manual, letting the bound Top and Left place it. Only the
                // stored top-left point is tested, and a value equal to Bottom or Right still
                // counts as inside.
                int virtualScreenTop = SystemInformation.VirtualScreen.Top;
                int virtualScreenLeft = SystemInformation.VirtualScreen.Left;
                int virtualScreenBottom = SystemInformation.VirtualScreen.Bottom;
                int virtualScreenRight = SystemInformation.VirtualScreen.Right;
                // Casting to int truncates toward zero, so a stored 100.7 is compared as 100.
                int persistedTop = (int)PersistenceHelper.GetPropertyAsDouble(PersistableName, "top");
                int persistedLeft = (int)PersistenceHelper.GetPropertyAsDouble(PersistableName, "left");
                bool topOutsideScreen = persistedTop < virtualScreenTop || persistedTop > virtualScreenBottom;
                bool leftOutsideScreen = persistedLeft < virtualScreenLeft || persistedLeft > virtualScreenRight;

                if (topOutsideScreen || leftOutsideScreen)
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                else
                    WindowStartupLocation = WindowStartupLocation.Manual;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }
        #endregion

        #region private methods
        private void SetupDefaultPropertyValues()
        {
            // Defaults a derived window can overwrite in its XAML: a fixed size that follows
            // content, and no taskbar button.
            Background = new SolidColorBrush(Color.FromRgb(243, 246, 251));
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;

            // A failure to load the icon is only traced, so the window still opens without it.
            try
            {
                Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/App.ico", UriKind.RelativeOrAbsolute));
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ExceptionWriter.GetCompleteInnerStackTrace(ex));
            }
        }

        private void NCEWindow_Initialized(object sender, EventArgs e)
        {
            LicenseEnforcerForControls.EnableLogicalTreeForLicense(this, this, OnChildControl_IsEnabledChanged);
        }
        
        #endregion
    }
}
