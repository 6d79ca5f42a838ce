/*
 * View model carrying a failure message, set at construction and read-only outside.
 */
namespace GarreTor.Registration.ViewModels
{
    class FailedToRegisterViewModel : ViewModelBase
    {
        public string Message { get; private set; }

         public FailedToRegisterViewModel(string message)
         {
             Message = message;
    }
}
}
