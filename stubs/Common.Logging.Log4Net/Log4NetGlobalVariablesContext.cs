/*
 * Maps each variables-context call onto log4net's process-wide GlobalContext properties; Contains
 * reports false for a key stored with a null value.
 */
using log4net;

namespace Common.Logging.Log4Net
{
    public class Log4NetGlobalVariablesContext : IVariablesContext
    {
        public void Set(string key, object value) => GlobalContext.Properties[key] = value;
        public object Get(string key) => GlobalContext.Properties[key];
        public bool Contains(string key) => GlobalContext.Properties[key] != null;
        public void Remove(string key) => GlobalContext.Properties.Remove(key);
        public void Clear() => GlobalContext.Properties.Clear();
    }
}
