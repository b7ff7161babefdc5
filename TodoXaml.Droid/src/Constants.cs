using System;
using System.IO;

namespace TodoXaml
{
    /// <summary>
    /// Where the app finds its mobile service: settings, read from the environment.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// TODOXAML_SERVICE; by default ~/.todoxaml/service.
        /// </summary>
        public static string Url
        {
            get
            {
                return Environment.GetEnvironmentVariable("TODOXAML_SERVICE")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".todoxaml", "service");
            }
        }

        public static string Key
        {
            get { return Environment.GetEnvironmentVariable("TODOXAML_SERVICE_KEY") ?? string.Empty; }
        }
    }
}
