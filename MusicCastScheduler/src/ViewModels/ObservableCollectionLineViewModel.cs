using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace MusicCastScheduler.ViewModels
{
    /// <summary>
    /// Line list whose entries report their own edits back, so that changing a line's text or font
    /// refreshes the bound view. Changes lock the list itself, as the bound view's reads do.
    /// </summary>
    public class ObservableCollectionLineViewModel : ObservableCollection<ObservableLineViewModel>
    {
        public ObservableLineViewModel Add(string text = "", FontAttributes fontAttributes = FontAttributes.None)
        {
            lock (this)
            {
                var ret = new ObservableLineViewModel(this) { Text = text, FontAttributes = fontAttributes };
                Add(ret);
                return ret;
            }
        }

        internal void EntryChanged(ObservableLineViewModel entry)
        {
            lock (this)
            {
                // Assigning the same entry to its own index raises a Replace notification, which
                // makes the view redraw that row. Entries no longer in the list are ignored.
                int index = IndexOf(entry);
                if (index > -1)
                    this[index] = entry;
            }
        }

        public void LockedClear()
        {
            lock (this)
            {
                Clear();
            }
        }
    }
}
