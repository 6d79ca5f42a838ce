/*
 * Base page whose child controls are gated by license. The attached ForFeature property tags
 * elements with a GarreTorFeature, and two query methods report whether the current key edition
 * supports that feature. Once the page is initialized, LicenseEnforcerForControls walks its
 * logical tree, and the walk repeats whenever a child becomes enabled.
 */
namespace GarreTor.Explorer.Pages
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using GarreTor.Explorer.Framework.Utilities;
    using GarreTor.Interfaces;
    using GarreTor.Interfaces.Enumerations;
    using GarreTor.Interfaces.GarreTor.Explorer;
    using GarreTor.Utilities;
    using System.Diagnostics.CodeAnalysis;
    
    public class NCEPage : Page, ISupportsLicensableControls
    {
        public static readonly DependencyProperty ForFeatureProperty =
            DependencyProperty.RegisterAttached("ForFeature", typeof(GarreTorFeature), typeof(NCEPage));
        private string _persistableName;

        /// <summary>
        /// The type converter lets XAML give the feature as text, and the browsable attribute
        /// offers the property on descendant elements in the designer.
        /// </summary>
        [TypeConverterAttribute(typeof(Converters.GarreTorFeatureConverter))]
        [AttachedPropertyBrowsableForChildrenAttribute]
        public static GarreTorFeature GetForFeature(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (GarreTorFeature)element.GetValue(ForFeatureProperty);
        }

        public static void SetForFeature(UIElement element, GarreTorFeature value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(ForFeatureProperty, value);
        }

        /// <summary>
        /// Defaults lazily to the runtime type's namespace-qualified name, so each subclass gets
        /// its own name unless it sets another through the protected setter.
        /// </summary>
        public virtual string PersistableName
        {
            get
            {
                if (_persistableName == null)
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

        /// <summary>
        /// A null control counts as not licensed, and the disabled check below is the exact
        /// negation, so it returns true for null.
        /// </summary>
        public bool IsControlEnabledForLicense(UIElement control)
        {
            if (control == null)
            {
                return false;
            }
            return UtilityFunctions.KeyEditionSupportsFeature(NCEPage.GetForFeature(control));
        }

        public bool IsControlDisabledForLicense(UIElement control)
        {
            if (control == null)
            {
                return true;
            }
            return !UtilityFunctions.KeyEditionSupportsFeature(NCEPage.GetForFeature(control));
        }

        /// <summary>
        /// Only a change to enabled triggers another pass over the whole page, and this pass gives
        /// null instead of a handler.
        /// </summary>
        private void OnChildControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                LicenseEnforcerForControls.EnableLogicalTreeForLicense(this, this, null);
            }
        }

        public Window Owner { get; set; }

        public NCEPage() : base()
        {
            this.Initialized += new EventHandler(NCEPage_Initialized);
        }

        void NCEPage_Initialized(object sender, EventArgs e)
        {
            LicenseEnforcerForControls.EnableLogicalTreeForLicense(this, this, this.OnChildControl_IsEnabledChanged);
        }
    }
}
