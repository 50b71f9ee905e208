namespace MusicCastScheduler.Services
{
    /// <summary>
    /// FromScratch drops known devices that do not answer the search, while Accummulative keeps
    /// them.
    /// </summary>
    public enum StorePopulationMethod
    {
        Accummulative, // this uses AddOrReplace(item) which will discover new devices from SSDP if not already known and
                       //   add them to our list and will update any devices we already know about with current host/port
                       //   this is the normal way we do things 
        FromScratch    // this also uses AddOrReplace(item) but it clears the list first so it is 
                       //   re-populated only with known devices that respond to http search
    }
}
