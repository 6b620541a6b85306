// Stands in for the host's own cache: the host is not on this machine. MemoryCache does the work.
using System;
using Microsoft.Extensions.Caching.Memory;

namespace Finkit.ManicTime.Shared;

public class LruCache<TKey, TValue>
{
    private readonly MemoryCache _cache;
    private readonly MemoryCacheEntryOptions _entryOptions;

    // The plug-in passes null for onRemoved, comparer and clock; this stand-in does not use them.
    public LruCache(int? maxCount, TimeSpan? maxAge, object onRemoved, object comparer, object clock, bool slidingExpiration)
    {
        _cache = new MemoryCache(new MemoryCacheOptions { SizeLimit = maxCount });
        _entryOptions = new MemoryCacheEntryOptions { Size = 1 };
        if (slidingExpiration)
        {
            _entryOptions.SlidingExpiration = maxAge;
        }
        else
        {
            _entryOptions.AbsoluteExpirationRelativeToNow = maxAge;
        }
    }

    public TValue this[TKey key]
    {
        set { _cache.Set(key, value, _entryOptions); }
    }

    public TValue GetValueOrDefault(TKey key)
    {
        return _cache.TryGetValue(key, out TValue value) ? value : default;
    }
}
