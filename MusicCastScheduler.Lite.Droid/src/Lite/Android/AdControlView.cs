using Xamarin.Forms;

namespace MusicCastScheduler.Lite.Android {
    /// <summary>
    /// An empty placeholder element that AdViewRenderer draws as a native banner.
    /// </summary>
    public class AdControlView : View {
        public AdControlView(){ }
    }
}
