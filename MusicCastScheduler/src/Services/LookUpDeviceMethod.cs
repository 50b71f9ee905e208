namespace MusicCastScheduler.Services
{
    // used to allow an SSDP "refresh" to be included in a communication operation
    // e.g. if at start-up the app needs the device object to check the the device is reachable but does not
    //      need a refresh, it can ask for "DiscoverIfNotAlreadyFound" so an SSDP operation won't be
    //      done unless the device is not already discovered.
    public enum LookUpDeviceMethod
    {
        /// <summary>
        /// device record not found will return null
        /// </summary>
        NeverDiscover,
        /// <summary>
        /// try SSDP discover if we don't already have it in our observable collection
        /// </summary>
        DiscoverIfNotAlreadyFound,
        /// <summary>
        /// rediscover it if we already have it in our observable collection
        /// </summary>
        RefreshIfAlreadyFound,
        /// <summary>
        /// always rediscover via SSDP whether we already have it in our observable collection or not
        /// </summary>
        AlwaysRediscover
    }

}
