using System;
using System.Threading;
using System.Threading.Tasks;

namespace TodoXaml
{
    /// <summary>
    /// Cross platform Geolocator interface
    /// </summary>
    public interface IGeolocator
    {
        /// <summary>
        /// Event handler when the position has had an error
        /// </summary>
        event EventHandler<PositionErrorEventArgs> PositionError;

        /// <summary>
        /// Event handler when the position status changes
        /// </summary>
        event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// Gets or sets the desired accuracy in meters for the android implementation
        /// If mulitple request are attempted from different parts of the app, the most accurate request will take priority until it's listener is detached.
        /// </summary>
        double DesiredAccuracy { get; set; }

        /// <summary>
        /// Gets if you are listening for updates
        /// </summary>
        bool IsListening { get; }

        /// <summary>
        /// Gets if device supports heading
        /// </summary>
        bool SupportsHeading { get; }

        /// <summary>
        /// Gets if geolocation is available
        /// </summary>
        bool IsGeolocationAvailable { get; }

        /// <summary>
        /// Gets if geolocation is enabled
        /// </summary>
        bool IsGeolocationEnabled { get; }

        /// <summary>
        /// Gets position async with specified timeouts
        /// </summary>
        /// <param name="timeout">Timeout to wait</param>
        /// <returns></returns>
		Task<Position> GetPositionAsync (int timeout);

        /// <summary>
        /// Gets position async with specified parameters
        /// </summary>
        /// <param name="timeout">Timeout to wait</param>
        /// <param name="includeHeading">True to include heading, false otherwise</param>
        /// <returns></returns>
		Task<Position> GetPositionAsync (int timeout, bool includeHeading);

        /// <summary>
        /// Gets position async with specified cancellation token
        /// </summary>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns></returns>
		Task<Position> GetPositionAsync (CancellationToken cancelToken);

        /// <summary>
        /// Gets position async with specified cancellation token and option
        /// </summary>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="includeHeading">True to include heading, false otherwise</param>
        /// <returns></returns>
		Task<Position> GetPositionAsync (CancellationToken cancelToken, bool includeHeading);

        /// <summary>
        /// Gets position async with specified timeout and cancellation token
        /// </summary>
        /// <param name="timeout">Timeout to wait</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <returns></returns>
		Task<Position> GetPositionAsync (int timeout, CancellationToken cancelToken);

        /// <summary>
        /// Gets position async with specified timeout, cancellation token and option
        /// </summary>
        /// <param name="timeout">Timeout to wait</param>
        /// <param name="cancelToken">Cancellation token</param>
        /// <param name="includeHeading">True to include heading, false otherwise</param>
        /// <returns></returns>
		Task<Position> GetPositionAsync (int timeout, CancellationToken cancelToken, bool includeHeading);

        /// <summary>
        /// Start listening for changes
        /// </summary>
        /// <param name="minTime">Min time in ms</param>
        /// <param name="minDistance">Min distance in meters</param>
        void StartListening (uint minTime, double minDistance);

        /// <summary>
        /// Start listening for changes
        /// </summary>
        /// <param name="minTime">Min time in ms</param>
        /// <param name="minDistance">Min distance in meters</param>
        /// <param name="includeHeading">Include heading</param>
        void StartListening (uint minTime, double minDistance, bool includeHeading);

        /// <summary>
        /// Stop listening for changes
        /// </summary>
        void StopListening();
    }
}
