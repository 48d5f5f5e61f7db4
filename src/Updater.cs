using System.Net.Http;

namespace MotorTuning
{
    /// <summary>
    /// Asks the update service for the latest release. The service's address is a setting, the
    /// environment variable MOTORTUNING_UPDATE_URL; with none set there is nothing to ask.
    /// </summary>
    internal class Updater
    {
        /// <summary>
        /// Returns the service's JSON (version_num, version_string, release_time, release_note,
        /// zip_url, zip_sha256), or null when no service is set.
        /// </summary>
        public async Task<string?> CheckUpdateAsync()
        {
            string? url = Environment.GetEnvironmentVariable("MOTORTUNING_UPDATE_URL");
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            using (var client = new HttpClient())
            {
                return await client.GetStringAsync(url);
            }
        }
    }
}
