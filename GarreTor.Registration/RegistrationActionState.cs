/*
 * Registration actions to choose from; NoneSelected fails the State validation.
 */
namespace GarreTor.Registration
{
    internal enum RegistrationActionState
    {
        NoneSelected,
        UseExisting,
        UseLicenseKey,
        UseLicenseFile,
        Unregister
    }
}
