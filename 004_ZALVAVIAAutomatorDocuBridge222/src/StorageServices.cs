/*
 * Turns a local file path into a storage location id plus a relative path, using a cached set of
 * storage locations. GetStorageLocationPathAsync takes the semaphore and refreshes the cache
 * through UpdateIfNecessary when it is a minute or more old. It then tries each location's path as
 * a case-insensitive prefix of the local path.
 */
using Zalvavia.StorageServices.API.v2;
using Path = System.IO.Path;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public class StorageServices : IStorageServices
    {
        private readonly IStorageServicesClient _systemClient;
        private readonly TimeSpan _updateInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Serialises refresh and lookup, so two callers never rebuild _locations at the same time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _lock = new System.Threading.SemaphoreSlim(1);
        private readonly Dictionary<string, LocationDto> _locations = new Dictionary<string, LocationDto>();
        private DateTimeOffset _lastUpdate = DateTimeOffset.MinValue;

        public StorageServices(IStorageServicesClient systemClient)
        {
            _systemClient = systemClient;
        }

        /// <summary>
        /// The first call always refreshes because _lastUpdate starts at MinValue. The cache is
        /// cleared before fetching, so if a fetch throws it stays empty or partial, _lastUpdate is
        /// not advanced, and the next call tries again.
        /// </summary>
        private async Task UpdateIfNecessary()
        {
            if (DateTimeOffset.Now - _lastUpdate < _updateInterval)
                return;

            _locations.Clear();

            var locations = await _systemClient.Locations_GetAllAsync(true, true);
            foreach (var location in locations)
                _locations[location.Id] = await _systemClient.Locations_GetAsync(location.Id);

            _lastUpdate = DateTimeOffset.Now;
        }
        public async Task<(bool ConversionSuccessful, string Path)> GetStorageLocationPathAsync(string localPath)
        {
            await _lock.WaitAsync();
            try
            {
                await UpdateIfNecessary();

                foreach (var location in _locations.Values)
                {
                    var matchPath = location.Path;

                    // The trailing separator stops a sibling directory from matching: on Windows,
                    // location D:\Data then does not match D:\Database\x.
                    if (!matchPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        matchPath = matchPath + Path.DirectorySeparatorChar;

                    if (localPath.StartsWith(matchPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // For example, location L1 at D:\Data and local path d:\data\a\b.txt give
                        // L1/a/b.txt. The first location in enumeration order that matches wins.
                        var adjustedPath = location.Id + "/" + localPath.Substring(matchPath.Length).Replace('\\', '/');

                        return (true, adjustedPath);
                    }
                }
            }
            finally
            {
                _lock.Release();
            }

            // With no match, the input comes back unchanged with false.
            return (false, localPath);
        }

    }
}
