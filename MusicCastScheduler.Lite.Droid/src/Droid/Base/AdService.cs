using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using MusicCastScheduler.Lite;

namespace MusicCastScheduler.Droid.Base
{
    internal class AdService : IAdService
    {
        const string adAppID = "ca-app-pub-0000000000000000~0000000000";
        const string interstitialAdID = "ca-app-pub-0000000000000000/0000000000";
        const string interstitialAdID_Test = "ca-app-pub-3940256099942544/1033173712";
        const string interstitialTestAdVideoID = "ca-app-pub-3940256099942544/8691691433";
        const string bannerAdID = "ca-app-pub-0000000000000000/0000000001";
        const string bannerAdID_Test = "ca-app-pub-3940256099942544/6300978111";

        /// <summary>
        /// Two interstitials are kept so one can load in the background while the other is shown.
        /// </summary>
        InterstitialAd ad0, ad1;

        Context _applicationContext;
        List<InterstitialAd> interstitialAds = new List<InterstitialAd>();

        internal AdService(Context context)
        {
            _applicationContext = context;

            MobileAds.Initialize(_applicationContext, adAppID);

            ad0 = CreateInterstitialAd(context);
            ad1 = CreateInterstitialAd(context);

            interstitialAds.Add(ad0);
            interstitialAds.Add(ad1);
        }

        InterstitialAd CreateInterstitialAd(Context context)
        {
            var ad = new InterstitialAd(context);

            // With a debugger attached the test video unit is requested instead of the live unit.
            ad.AdUnitId = System.Diagnostics.Debugger.IsAttached ? interstitialTestAdVideoID : interstitialAdID;
            ad.RewardedVideoAdFailedToLoad += InterstitialAd_RewardedVideoAdFailedToLoad;
            ad.RewardedVideoAdLoaded += InterstitialAd_RewardedVideoAdLoaded;
            ad.RewardedVideoCompleted += InterstitialAd_RewardedVideoCompleted;

            LoadInterstitialAd(ad);

            return ad;
        }

        void LoadInterstitialAd(InterstitialAd ad)
        {
            AdRequest.Builder newRequest = new AdRequest.Builder();

            ad.LoadAd(newRequest.Build());
        }

        private void InterstitialAd_RewardedVideoCompleted(object sender, EventArgs e)
        {
        }

        private void InterstitialAd_RewardedVideoAdLoaded(object sender, EventArgs e)
        {
        }

        private void InterstitialAd_RewardedVideoAdFailedToLoad(object sender, RewardedVideoAdFailedToLoadEventArgs e)
        {
        }

        public void Intermission()
        {
            // The first list entry is always the one to show next; if it isn't ready, nothing is
            // shown.
            if (interstitialAds.First().IsLoaded)
            {
                interstitialAds.First().Show();

                // Preloads the other ad while this one is on screen, so the next call has one
                // ready.
                LoadInterstitialAd(interstitialAds.Last());

                // List<T>.Reverse swaps the two in place, making the preloaded ad the next one
                // shown.
                interstitialAds.Reverse();
            }
            else
            {
                // When nothing is ready, both ads are requested again.
                LoadInterstitialAd(interstitialAds.First());
                LoadInterstitialAd(interstitialAds.Last());
            }
            
        }

        public void EmbedBanner(ContentPage page)
        {
            // The static unit id doubles as a done flag, so only the first call sets up the
            // banner; later calls change nothing.
            if (string.IsNullOrWhiteSpace(MusicCastScheduler.Lite.Android.Droid.PlatformSpecific.AdViewRenderer.AdUnitId))
            {
                MusicCastScheduler.Lite.Android.Droid.PlatformSpecific.AdViewRenderer.AdUnitId =
                    System.Diagnostics.Debugger.IsAttached ? bannerAdID_Test : bannerAdID;
                MusicCastScheduler.Lite.Android.Droid.PlatformSpecific.AdViewRenderer.AdListener = new BannerAdListener();

                // The page content must be a Layout<View>, or this cast throws
                // InvalidCastException.
                var contentLayout = (Xamarin.Forms.Layout<Xamarin.Forms.View>)page.Content;
                // All existing children are removed, leaving the banner as the layout's only
                // child.
                contentLayout.Children.Clear();
                contentLayout.Children.Add(new Lite.Android.AdControlView());
            }
        }

        public class BannerAdListener : AdListener
        {
            

            public BannerAdListener()
            {

            }

            public override void OnAdOpened()
            {
                base.OnAdOpened();
            }

            public override void OnAdFailedToLoad(int p0)
            {
                base.OnAdFailedToLoad(p0);
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();
            }

            
        }

    }
}
