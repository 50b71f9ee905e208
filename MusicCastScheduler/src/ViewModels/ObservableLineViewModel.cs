/*
 * One line of text with a font style inside a parent line list. Setting Text or FontAttributes
 * calls Parent.EntryChanged, which writes the entry back at its own index so the bound view
 * redraws it. Parent must not be null, and a line no longer in the list is ignored.
 */
using Xamarin.Forms;

namespace MusicCastScheduler.ViewModels
{
    public class ObservableLineViewModel
    {
        string _text;
        public ObservableCollectionLineViewModel Parent { get; private set; }
        public string Text { get => _text; set { _text = value; PropertyChanged(); } }
        void PropertyChanged()
        {
            Parent.EntryChanged(this);
        }
        public FontAttributes _fontAttributes { get; set; }
        public FontAttributes FontAttributes { get => _fontAttributes; set { _fontAttributes = value; PropertyChanged(); } }
        public ObservableLineViewModel(ObservableCollectionLineViewModel parent)
        {
            Parent = parent;
        }
    }
}
