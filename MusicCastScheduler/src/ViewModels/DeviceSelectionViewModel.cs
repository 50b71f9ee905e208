/*
 * One checkbox row for choosing a device. From copies a device's ID and Text, and Checked raises
 * change notifications. Rows built without an Item stand for saved device IDs that were not found
 * on the network.
 */
using MusicCastScheduler.Models;

namespace MusicCastScheduler.ViewModels
{
    public class DeviceSelectionViewModel : BaseViewModel
    {
        public MusicCastDevice Item { get; set; }

        bool check = false;
        public bool Checked { get => check; set => SetProperty(ref check, value); }
        public string ID { get; set; }
        public string Text { get; set; }

        public static DeviceSelectionViewModel From(MusicCastDevice item)
        {
            return new DeviceSelectionViewModel()
            {
                Item = item,
                Text = item.Text,
                ID = item.ID,
            };
        }
    }
}
