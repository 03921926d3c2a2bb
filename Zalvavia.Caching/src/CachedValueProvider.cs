using System;
using System.Collections.Concurrent;

namespace Zalvavia.Caching
{
    /// <summary>
    /// Hands out cached values and creates a missing or lapsed one with a factory. Creation is serialized
    /// per key, so concurrent callers for one key share one created value while other keys are not held up.
    /// </summary>
    public class CachedValueProvider<TKey, TValue>
    {
        private readonly ExpirationCache<TKey, TValue> _cache;
        private readonly Func<TKey, TValue> _factory;
        private readonly ConcurrentDictionary<TKey, object> _locks = new ConcurrentDictionary<TKey, object>();

        public CachedValueProvider(ExpirationCache<TKey, TValue> cache, Func<TKey, TValue> factory = null)
        {
            _cache = cache;
            _factory = factory;
        }

        /// <summary>
        /// Uses the factory given to the constructor.
        /// </summary>
        public TValue Get(TKey key) => Get(key, _factory);

        public TValue Get(TKey key, Func<TKey, TValue> factory)
        {
            if (_cache.TryGet(key, out var value))
            {
                return value;
            }

            lock (_locks.GetOrAdd(key, k => new object()))
            {
                if (_cache.TryGet(key, out value))
                {
                    return value;
                }

                value = factory(key);
                _cache.Put(key, value);
                return value;
            }
        }
    }
}
