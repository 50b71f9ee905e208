/*
 * Tracks discovered devices, matching each sighting by IP and by name so that one record follows a
 * device when its IP or name changes, and refreshing its last-seen time. Every sighting saves the
 * whole list. OptRemove drops a device that no schedule references and that has gone unseen for
 * over 31 days.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Essentials;

namespace MusicCastScheduler.Models
{
    public class KnownDevices
    {
         public List<KnownDevice> Items { get; set; } = new List<KnownDevice>();

        private const int daysOfflineBeforeRemoval = 31;

        public void EnsureAddOnce(string name, string ip, string modelName)
        {
            var byIP = Items.FirstOrDefault(d => d.IP == ip);
            var byName = Items.FirstOrDefault(d => d.Name == name);

            // Equal only when both lookups are null or hit the same record.
            if (byIP == byName)
            {
                // Unseen device
                if (byIP == null)
                {
                    Items.Add(new KnownDevice { IP = ip, Name = name, ModelName = modelName, Seen = DateTime.Now });
                }
                // Known as the same name and same IP
                else
                {
                    byIP.Seen = DateTime.Now;
                }
            }
            // Known name, different IP
            else if (byIP == null)
            {
                byName.IP = ip;
                byName.Seen = DateTime.Now;
            }
            // Known IP, different name
            else
            {
                // The IP record keeps its identity and takes the name, so the clashing name record
                // is dropped to keep names unique.
                if (byName != null) Items.Remove(byName);
                byIP.Name = name;
                byIP.Seen = DateTime.Now;
            }

            new PersistenceService().SaveKnownDevices(this);
        }

        public bool OptRemove(string ip)
        {
            var byIP = Items.FirstOrDefault(d => d.IP == ip);
            if (byIP != null)
            {
                // Schedules reference devices by name, so any scheduled device is kept regardless
                // of age.
                var isScheduled = App.Settings.Schedules.SelectMany(s => s.DeviceIDs).Contains(byIP.Name);
                if (!isScheduled)
                {
                    var daysOffline = DateTime.Now.Subtract(byIP.Seen).TotalDays;
                    // Seen 32 days ago gives 32 > 31 and the device is removed; exactly 31 days is
                    // kept.
                    if (daysOffline > daysOfflineBeforeRemoval)
                    {
                        Items.Remove(byIP);
                        new PersistenceService().SaveKnownDevices(this);
                        return false;
                    }
                }
                return true;
            }
            // False means the IP is not known, the same as a removal.
            return false;
        }
    }
}
