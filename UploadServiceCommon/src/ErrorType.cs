namespace UploadServiceCommon
{
    /// <summary>
    /// Enum used to define all the different types of service errors
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Zero means no error, so a default value reports success.
        /// </summary>
        None = 0,
        Unknown,
        FileInterrupted,
        NoConnection,
        ServerTooBusy,
        ServerError,
        BadCredentials,
        SessionExpired,
        Auto,
        Direct,
        General,
        ServiceUnavailable,
        CommunicationError,
        Timeout,
    }
}
