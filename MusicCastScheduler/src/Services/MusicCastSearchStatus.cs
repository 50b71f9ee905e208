/*
 * Plain counters for reporting device search progress, carrying no logic of their own.
 */
namespace MusicCastScheduler.Services
{
    public class MusicCastSearchStatus
    {
        public int MusicCastDevicesFound;
        public int MusicCastDevicesTotal;
        public int TotalDevicesFound;
        public int SecondsLeft;
    }
}
