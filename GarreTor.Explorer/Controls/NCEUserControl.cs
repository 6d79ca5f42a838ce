/*
 * A WPF base control that, once initialized, passes itself to
 * LicenseEnforcerForControls.EnableLogicalTreeForLicense and defines an attached ForFeature
 * property naming the GarreTorFeature a child element belongs to. The two license checks read that
 * property and ask UtilityFunctions.KeyEditionSupportsFeature about it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Interfaces.GarreTor.Explorer;
using GarreTor.Explorer.Converters;

using GarreTor.Explorer.Framework.Utilities;
using GarreTor.Utilities;
namespace GarreTor.Explorer.Controls
{
    public class NCEUserControl : UserControl, ISupportsLicensableControls
    {
        public NCEUserControl()
        {
            // Waiting for Initialized means child content declared in XAML has been set before the
            // tree is walked.
            Initialized += NCEUserControl_Initialized;
        }

        void NCEUserControl_Initialized(object sender, EventArgs e)
        {
            LicenseEnforcerForControls.EnableLogicalTreeForLicense(this, this, OnChildControl_IsEnabledChanged);
        }
        /// <summary>
        /// Only a change to enabled starts another pass, and that pass gets a null handler instead
        /// of this method.
        /// </summary>
        protected void OnChildControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                LicenseEnforcerForControls.EnableLogicalTreeForLicense(this, this, null);
        }

        static public readonly DependencyProperty ForFeatureProperty = 
            DependencyProperty.RegisterAttached("ForFeature", typeof(GarreTorFeature), typeof(NCEUserControl));

		[TypeConverter(typeof(GarreTorFeatureConverter))]
        [AttachedPropertyBrowsableForChildren]
        static public GarreTorFeature GetForFeature(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (GarreTorFeature)element.GetValue(NCEUserControl.ForFeatureProperty);
        }

        static public void SetForFeature(UIElement element, GarreTorFeature value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(NCEUserControl.ForFeatureProperty, value);
        }

        /// <summary>
        /// A null control counts as not enabled here.
        /// </summary>
        public bool IsControlEnabledForLicense(UIElement control)
        {
            if(control == null)
                return false;

            return UtilityFunctions.KeyEditionSupportsFeature(GetForFeature(control));
        }

        /// <summary>
        /// This is the negation of IsControlEnabledForLicense, so a null control counts as disabled
        /// here too.
        /// </summary>
        public bool IsControlDisabledForLicense(UIElement control)
        {
            if (control == null)
                return true;

            return ! UtilityFunctions.KeyEditionSupportsFeature(GetForFeature(control));
        }
	}
}
