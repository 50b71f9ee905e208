/*
 * Contract for interstitial ads and embedding a banner into a page.
 */
using Xamarin.Forms;

namespace MusicCastScheduler.Droid.Base
{
    public interface IAdService
    {
        void Intermission();
        void EmbedBanner(ContentPage page);
    }
}
