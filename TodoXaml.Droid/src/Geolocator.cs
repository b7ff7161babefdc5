/*
 * Implements IGeolocator for the DependencyService from the GPS provider's last known location,
 * without requesting live updates. Every GetPositionAsync overload funnels into the three-argument
 * one, which answers at once with an already completed task: cancelled, faulted with
 * PositionUnavailable, or holding the fix. StartListening likewise reports a single time,
 * synchronously, through PositionChanged or PositionError. IsListening only records whether
 * StartListening or StopListening ran last.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Xamarin.Forms;

[assembly: Dependency(typeof(TodoXaml.Geolocator))]
namespace TodoXaml
{
    /// <summary>
    /// The device's position from its location service; with no fix the position is unavailable.
    /// </summary>
    public class Geolocator : IGeolocator
    {
        public event EventHandler<PositionErrorEventArgs> PositionError;

        public event EventHandler<PositionEventArgs> PositionChanged;

        public double DesiredAccuracy { get; set; }

        public bool IsListening { get; private set; }

        public bool SupportsHeading { get { return false; } }

        public bool IsGeolocationAvailable { get { return true; } }

        /// <summary>
        /// True only while the GPS provider holds a last known location, so it can change from one
        /// call to the next.
        /// </summary>
        public bool IsGeolocationEnabled { get { return LastKnown() != null; } }

        /// <summary>
        /// Fetches the location service on each call; the result is null when the GPS provider has
        /// no fix.
        /// </summary>
        Location LastKnown()
        {
            var manager = (LocationManager)Forms.Context.GetSystemService(Context.LocationService);
            return manager.GetLastKnownLocation(LocationManager.GpsProvider);
        }

        public Task<Position> GetPositionAsync(int timeout)
        {
            return GetPositionAsync(timeout, CancellationToken.None, false);
        }

        public Task<Position> GetPositionAsync(int timeout, bool includeHeading)
        {
            return GetPositionAsync(timeout, CancellationToken.None, includeHeading);
        }

        public Task<Position> GetPositionAsync(CancellationToken cancelToken)
        {
            return GetPositionAsync(Timeout.Infinite, cancelToken, false);
        }

        public Task<Position> GetPositionAsync(CancellationToken cancelToken, bool includeHeading)
        {
            return GetPositionAsync(Timeout.Infinite, cancelToken, includeHeading);
        }

        public Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken)
        {
            return GetPositionAsync(timeout, cancelToken, false);
        }

        public Task<Position> GetPositionAsync(int timeout, CancellationToken cancelToken, bool includeHeading)
        {
            // A token cancelled before the call wins over any fix; cancelling later has no effect
            // because the returned task is already complete.
            if (cancelToken.IsCancellationRequested)
                return Task.FromCanceled<Position>(cancelToken);

            var location = LastKnown();
            // No fix becomes a faulted task, so an awaiting caller gets a GeolocationException
            // rather than null.
            if (location == null)
                return Task.FromException<Position>(new GeolocationException(GeolocationError.PositionUnavailable));

            return Task.FromResult(new Position { Latitude = location.Latitude, Longitude = location.Longitude });
        }

        public void StartListening(uint minTime, double minDistance)
        {
            StartListening(minTime, minDistance, false);
        }

        /// <summary>
        /// Reports the current fix to PositionChanged, or PositionError when there is none.
        /// </summary>
        public void StartListening(uint minTime, double minDistance, bool includeHeading)
        {
            // Set before the lookup, so it stays true even when only the error event fires.
            IsListening = true;
            var location = LastKnown();
            if (location == null)
            {
                // With no handler attached, the report is dropped.
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                return;
            }
            PositionChanged?.Invoke(this, new PositionEventArgs(new Position { Latitude = location.Latitude, Longitude = location.Longitude }));
        }

        public void StopListening()
        {
            IsListening = false;
        }
    }
}
