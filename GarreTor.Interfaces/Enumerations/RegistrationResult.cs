/*
 * Numbers each registration outcome from zero in the order declared, with no shared values, so
 * every name maps to its own integer.
 */
namespace GarreTor.Interfaces.Enumerations
{
    /// <summary>
    /// The outcome of one step of registering or unregistering a licence.
    /// </summary>
    public enum RegistrationResult
    {
        /// <summary>
        /// Success is 0 and so the enum's default value, which means an unassigned result reads as
        /// Success.
        /// </summary>
        Success,
        DataParsedSuccess,
        UnknownError,
        GeneralFailure,
        InvalidURI,
        NoInternetAccess,
        UnexpectedStatusCode,
        NoLicenseKeyProvided,
        LicenseKeyMissing,
        LicenseKeyUnauthorized,
        LicenseKeyNotActive,
        TrialExpired,
        InvalidKey,
        CannotDetermineEdition,
        CannotDetermineConfirmationCode,
        RegistrationKeyDoesNotMatchCode,
        LicenseFileMissing,
        LicenseFileUnreadable,
        LicenseFileInvalidData,
        UnavailableLicenseFileFormat,
        DataPacketTooShort,
        DataPacketTooLong,
        KeyIsSample,
        KeyExpired,
        KeyChecksumFail,
        /// <summary>
        /// The ServerError names form one run from here, ahead of RegistrationError and
        /// CouldNotFindBootstrapper.
        /// </summary>
        ServerErrorLicenseNotFound,
        ServerErrorGivenLicenseInvalid,
        ServerErrorLicenseExpired,
        ServerErrorReplacementCodeMissing,
        ServerErrorReplacementLicenseInvalid,
        ServerErrorMaximumReplacementsUsed,
        ServerErrorLicenseNotEligible,
        RegistrationError,
        CouldNotFindBootstrapper
    }
}
