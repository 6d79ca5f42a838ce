using System.Windows;

namespace GarreTor.Interfaces.GarreTor.Explorer
{
    /// <summary>
    /// A window, page or control that tells whether the licence's edition allows one of its
    /// child controls.
    /// </summary>
    public interface ISupportsLicensableControls
    {
        bool IsControlDisabledForLicense(UIElement control);
    }
}
