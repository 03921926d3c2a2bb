// Stand-in for the remote storage services (the shared storage locations).
using System.Collections.Generic;
using System.Linq;
using Zalvavia.StorageServices.API.v2;

namespace ZalvaviaServices
{
    /// <summary>
    /// The storage locations, seeded from StorageServices.json in the data folder ({"locations": [{"id",
    /// "name", "path"}]}); every location counts as enabled and external.
    /// </summary>
    public class StorageService : ServiceModule
    {
        public class Data
        {
            public List<LocationDto> Locations { get; set; } = new List<LocationDto>();
        }

        public StorageService(string dataFolder = null) : base("StorageServices", StorageServicesClient.JsonSettings)
        {
            Store = LoadData<Data>(dataFolder);
            Route("GET", "api/v2/locations", r => Store.Locations.Select(l => new LocationDto { Id = l.Id, Name = l.Name }).ToList());
            Route("GET", "api/v2/locations/{id}", r => Store.Locations.FirstOrDefault(l => l.Id == r["id"]) ?? throw ServiceException.NotFound("Location " + r["id"]));
        }

        public Data Store { get; }
    }
}
