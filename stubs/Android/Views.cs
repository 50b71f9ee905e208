// Stand-in for Android.Views and Android.Widget (views and their layout parameters), AndroidX's
// NotificationCompat.Builder, and Google Mobile Ads: ads are "loaded" and "shown" only by printing,
// and nothing is ever contacted.
using System;
using Android.App;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }
}

namespace Android.Widget
{
    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Notification Build() => notification;
        }
    }
}

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context, string applicationCode)
        {
            Console.WriteLine($"Ads: initialised for {applicationCode} (nothing is contacted)");
        }
    }

    public sealed class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }

        // A placeholder never fails to load and plays no video, so these two are never raised.
#pragma warning disable CS0067
        public event EventHandler<Reward.RewardedVideoAdFailedToLoadEventArgs> RewardedVideoAdFailedToLoad;
        public event EventHandler RewardedVideoCompleted;
#pragma warning restore CS0067
        public event EventHandler RewardedVideoAdLoaded;

        public string AdUnitId { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            Console.WriteLine($"Ads: interstitial {AdUnitId} loaded (a placeholder)");
            IsLoaded = true;
            // The loaded event is raised at once, inside LoadAd, whereas the Mobile Ads SDK loads
            // over the network and reports the result later.
            RewardedVideoAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            Console.WriteLine($"Ads: interstitial {AdUnitId} shown (a placeholder)");
            IsLoaded = false;
        }
    }

    public sealed class AdSize : Java.Lang.Object
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdOpened() { }
        public virtual void OnAdFailedToLoad(int p0) { }
        public virtual void OnAdLoaded() { }
    }

    public class AdView : Android.Views.ViewGroup
    {
        public AdView(Context context) : base(context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request)
        {
            Console.WriteLine($"Ads: banner {AdUnitId} loaded (a placeholder)");
            // OnAdLoaded is called at once, inside LoadAd, whereas the Mobile Ads SDK loads the
            // banner over the network and later calls OnAdLoaded or OnAdFailedToLoad on the main
            // thread.
            AdListener?.OnAdLoaded();
        }
    }
}

namespace Android.Gms.Ads.Reward
{
    public class RewardedVideoAdFailedToLoadEventArgs : EventArgs
    {
        public int ErrorCode { get; set; }
    }
}
