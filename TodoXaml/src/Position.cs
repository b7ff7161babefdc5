/*
 * Defines the fix, the event arguments and the exception that carry a fix or a GeolocationError,
 * and CrossGeolocator, which looks up the platform IGeolocator on every access.
 */
using System;

namespace TodoXaml
{
    /// <summary>
    /// A location fix, in degrees.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; private set; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; private set; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error)
            : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; private set; }
    }

    /// <summary>
    /// The platform's geolocator, as registered with the DependencyService.
    /// </summary>
    public static class CrossGeolocator
    {
        public static IGeolocator Current
        {
            // Nothing is cached; with no registered implementation, the DependencyService gives
            // null.
            get { return Xamarin.Forms.DependencyService.Get<IGeolocator>(); }
        }
    }
}
