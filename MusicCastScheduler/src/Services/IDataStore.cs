/*
 * Asynchronous store fetching one item by ID with a lookup method, or all items, optionally
 * refreshed or with offline ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MusicCastScheduler.Services
{
    public interface IDataStore<T>
    {
        Task<T> GetItemAsync(string id, LookUpDeviceMethod method);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false, bool includeOffline = false);
    }
}
