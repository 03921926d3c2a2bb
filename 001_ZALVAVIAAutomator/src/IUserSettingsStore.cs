/*
 * Key-value settings store scoped by application name and an optional user id; each operation
 * works either on an application's whole dictionary or on a single key.
 */
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    public interface IUserSettingsStore
    {
        void Set(string application, Dictionary<string, string> settings, int? userId = null);
        void Set(string application, string key, string value, int? userId = null);
        Dictionary<string, string> Get(string application, int? userId = null);
        string Get(string application, string key, int? userId = null);
        void Delete(string application, int? userId = null);
        void Delete(string application, string key, int? userId = null);
    }
}
