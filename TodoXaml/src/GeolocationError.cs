namespace TodoXaml
{
    /// <summary>
    /// Geolocation error codes.
    /// </summary>
    public enum GeolocationError
    {
        /// <summary>
        /// The location was not available.
        /// </summary>
        PositionUnavailable,

        /// <summary>
        /// The user does not allow Geolocation for them.
        /// </summary>
        Unauthorized,
    }
}
