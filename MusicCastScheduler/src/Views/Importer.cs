/*
 * Merges imported schedules into the settings, renaming a schedule in place when its name is
 * already taken and then adding it.
 */
using System.Collections.Generic;
using System.Linq;

using MusicCastScheduler.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MusicCastScheduler.Views
{
    public class Importer
    {
        public void ImportAppend(List<Schedule> schedules, Settings settings)
        {
            foreach (var s in schedules)
            {
                bool uniqueNameFound = false;
                int count = 0;
                // Each added schedule joins settings.Schedules, so later ones in the same import
                // also avoid its name: with 'Morning' and 'Morning 1' present, another 'Morning'
                // tries both names and becomes 'Morning 2'.
                do
                {
                    string sName = s.Name;

                    if (count > 0)
                    {
                        sName = s.Name + $" {count}";
                    }

                    var existing = settings.Schedules.FirstOrDefault(x => x.Name == sName);

                    if (existing == null)
                    {
                        s.Name = sName;
                        settings.Schedules.Add(s);
                        uniqueNameFound = true;
                    }

                    count++;
                } while (!uniqueNameFound);
            }

        }
    }
}
