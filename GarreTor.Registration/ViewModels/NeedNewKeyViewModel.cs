/*
 * Declares a view model that adds nothing to what ViewModelBase provides.
 */
namespace GarreTor.Registration.ViewModels
{
    internal class NeedNewKeyViewModel : ViewModelBase
    {
    }
}
