using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Zalvavia.Caching
{
    /// <summary>
    /// Key/value cache whose entries lapse at an expiration time (UTC). Lapsed entries are never handed out
    /// and are swept from memory at most once per cleanup interval.
    /// </summary>
    public class ExpirationCache<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, Entry> _entries = new ConcurrentDictionary<TKey, Entry>();
        private readonly Func<TValue, DateTime> _expirationSelector;
        private readonly TimeSpan _cleanupInterval;
        private DateTime _nextCleanup;

        /// <summary>
        /// Entries put without an expiration time live for one cleanup interval.
        /// </summary>
        public ExpirationCache(TimeSpan cleanupInterval) : this(null, cleanupInterval)
        {
        }

        /// <summary>
        /// Entries put without an expiration time lapse at the time the selector reads from the value.
        /// </summary>
        public ExpirationCache(Func<TValue, DateTime> expirationSelector, TimeSpan cleanupInterval)
        {
            _expirationSelector = expirationSelector;
            _cleanupInterval = cleanupInterval;
            _nextCleanup = DateTime.UtcNow + cleanupInterval;
        }

        public bool TryGet(TKey key, out TValue value)
        {
            if (_entries.TryGetValue(key, out var entry) && entry.Expiration > DateTime.UtcNow)
            {
                value = entry.Value;
                return true;
            }

            value = default;
            return false;
        }

        public void Put(TKey key, TValue value)
        {
            Put(key, value, _expirationSelector?.Invoke(value) ?? DateTime.UtcNow + _cleanupInterval);
        }

        public void Put(TKey key, TValue value, DateTime expiration)
        {
            _entries[key] = new Entry(value, expiration);
            Cleanup();
        }

        public void Remove(TKey key)
        {
            _entries.TryRemove(key, out _);
        }

        private void Cleanup()
        {
            DateTime now = DateTime.UtcNow;
            if (now < _nextCleanup)
            {
                return;
            }

            _nextCleanup = now + _cleanupInterval;
            foreach (var key in _entries.Where(e => e.Value.Expiration <= now).Select(e => e.Key).ToArray())
            {
                _entries.TryRemove(key, out _);
            }
        }

        private class Entry
        {
            public Entry(TValue value, DateTime expiration)
            {
                Value = value;
                Expiration = expiration;
            }

            public TValue Value { get; }

            public DateTime Expiration { get; }
        }
    }
}
