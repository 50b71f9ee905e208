using Android.Content;
using Android.Widget;
using MusicCastScheduler.Lite.Android;
using MusicCastScheduler.Lite.Android.Droid.PlatformSpecific;
using Xamarin.Forms.Platform.Android;
using ElementChangedEventArgs = Xamarin.Forms.Platform.Android.ElementChangedEventArgs<MusicCastScheduler.Lite.Android.AdControlView>;

using Android.OS;
using Android.Gms.Ads;

namespace MusicCastScheduler.Lite.Android.Droid.PlatformSpecific
{
    /// <summary>
    /// Android Implementation of IAdView.
    /// It renders the cross platform Xamarin AdView element and creates a Native Android AdView element.
    /// </summary>
    public class AdViewRenderer : ViewRenderer<AdControlView, AdView> {

        /// <summary>
        /// AdView unit Id provided by Admob
        /// </summary>
        public static string AdUnitId;

        /// <summary>
        /// Like AdUnitId, this must be set before the element is rendered; it is read only when the
        /// native banner is created.
        /// </summary>
        public static AdListener AdListener;

        #region Fields

        /// <summary>
        /// Banner Ad
        /// </summary>
        private AdView adView;

        /// <summary>
        /// Google Ads smart banner size
        /// </summary>
        private AdSize adSize = AdSize.SmartBanner;

        #endregion

        #region Constructors

        public AdViewRenderer(Context context)
          : base(context)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates and sets up the AdView Control
        /// </summary>
        private AdView CreateNativeAdControl()
        {
            // Returns the existing banner, so one renderer never creates a second AdView.
            if (adView != null)
                return adView;

            // Create new Ad banner        
            adView = new AdView(Context);
            adView.AdSize = this.adSize;
            // The static values are copied at creation; changing them later does not affect a
            // banner that already exists.
            adView.AdUnitId = AdViewRenderer.AdUnitId;
            adView.AdListener = AdViewRenderer.AdListener;

            // Add width and height layout params
            // Required for Native Android MobBanner
            var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            adView.LayoutParameters = layoutParams;

            adView.LoadAd(new AdRequest.Builder().Build());

            return adView;
        }

        /// <summary>
        /// Detect when the AdView has changed
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // The native banner is created only once; later element changes keep the same control.
            if (Control == null)
            {
                CreateNativeAdControl();

                SetNativeControl(adView);
            }
        }

        #endregion
    }
}
