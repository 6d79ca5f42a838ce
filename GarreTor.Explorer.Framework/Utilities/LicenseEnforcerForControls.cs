using System.Collections;
using System.Windows;
using GarreTor.Interfaces.GarreTor.Explorer;

namespace GarreTor.Explorer.Framework.Utilities
{
    /// <summary>
    /// Switches off the controls of a window, page or control whose ForFeature the licence's
    /// edition does not include.
    /// </summary>
    public static class LicenseEnforcerForControls
    {
        /// <summary>
        /// Walks the logical tree under <paramref name="root"/>. Each element with a ForFeature
        /// value of its own that <paramref name="owner"/> refuses is disabled. With a handler, each
        /// such element calls it when its IsEnabled changes, so one that is enabled again is
        /// checked again.
        /// </summary>
        public static void EnableLogicalTreeForLicense(DependencyObject root, ISupportsLicensableControls owner,
            DependencyPropertyChangedEventHandler onIsEnabledChanged)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                var element = child as UIElement;
                if (element != null && HasForFeature(element))
                {
                    if (owner.IsControlDisabledForLicense(element))
                    {
                        element.IsEnabled = false;
                    }
                    if (onIsEnabledChanged != null)
                    {
                        element.IsEnabledChanged -= onIsEnabledChanged;
                        element.IsEnabledChanged += onIsEnabledChanged;
                    }
                }
                var dependencyObject = child as DependencyObject;
                if (dependencyObject != null)
                {
                    EnableLogicalTreeForLicense(dependencyObject, owner, onIsEnabledChanged);
                }
            }
        }

        /// <summary>
        /// The windows, pages and controls each register their own ForFeature property; a control
        /// is gated when one of them is set on it.
        /// </summary>
        private static bool HasForFeature(DependencyObject element)
        {
            LocalValueEnumerator values = element.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                if (values.Current.Property.Name == "ForFeature")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
