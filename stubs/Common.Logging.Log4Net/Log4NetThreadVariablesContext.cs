/*
 * Maps each variables-context call onto log4net's per-thread ThreadContext properties; Contains
 * reports false for a key stored with a null value.
 */
using log4net;

namespace Common.Logging.Log4Net
{
    public class Log4NetThreadVariablesContext : IVariablesContext
    {
        public void Set(string key, object value) => ThreadContext.Properties[key] = value;
        public object Get(string key) => ThreadContext.Properties[key];
        public bool Contains(string key) => ThreadContext.Properties[key] != null;
        public void Remove(string key) => ThreadContext.Properties.Remove(key);
        public void Clear() => ThreadContext.Properties.Clear();
    }
}
