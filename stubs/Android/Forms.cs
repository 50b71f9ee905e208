// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init gives Xamarin.Forms the platform services it
// needs to run pages without drawing them (main-thread queue, timers, alerts printed and answered with
// their accept button), and FormsAppCompatActivity shows the app's MainPage, sending the Appearing and
// Disappearing that the Android renderers send on a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object alertSubscriber = new object();
        private static bool initialized;

        public static void Init(Context activity, Bundle bundle)
        {
            if (initialized)
                return;
            initialized = true;
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, Platform.Android.PlatformServices.Alert);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;
        private bool started;
        private bool shown;

        protected void LoadApplication(Application application)
        {
            Application.Current = this.application = application;
            Console.WriteLine($"Forms: MainPage is {application.MainPage?.GetType().FullName}");
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
                application?.SendStart();
            else
                application?.SendResume();
            started = true;
        }

        /// <summary>The MainPage is on the screen once the activity is first resumed.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (!shown && application?.MainPage != null)
                Pages.Appear(application.MainPage);
            shown = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }
    }

    /// <summary>
    /// Xamarin.Forms itself sends Appearing only from a NavigationPage to its current page; the
    /// renderers send the rest. A page shown gets IsPlatformEnabled, as a renderer sets it, which
    /// also releases its queued alerts.
    /// </summary>
    internal static class Pages
    {
        private static readonly HashSet<Page> watched = new HashSet<Page>();

        internal static void Appear(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (page is IPageContainer<Page> container && container.CurrentPage != null)
                container.CurrentPage.IsPlatformEnabled = true;
            if (watched.Add(page))
            {
                if (page is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) => Pushed(navigation, e.Page);
                    navigation.Popped += (s, e) => Popped(navigation, e.Page);
                }
                if (page is FlyoutPage flyout)
                {
                    flyout.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.Detail)) Disappear(flyout.Detail); };
                    flyout.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.Detail)) Appear(flyout.Detail); };
                }
            }
            Console.WriteLine($"Forms: {Name(page)} appears");
            page.SendAppearing();
            if (page is FlyoutPage shown)
            {
                Appear(shown.Flyout);
                Appear(shown.Detail);
            }
        }

        private static void Disappear(Page page)
        {
            if (page == null)
                return;
            Console.WriteLine($"Forms: {Name(page)} disappears");
            page.SendDisappearing();
            if (page is FlyoutPage shown)
            {
                Disappear(shown.Flyout);
                Disappear(shown.Detail);
            }
        }

        private static void Pushed(NavigationPage navigation, Page page)
        {
            var stack = navigation.Navigation.NavigationStack;
            if (stack.Count > 1)
                Disappear(stack[stack.Count - 2]);
            Appear(page);
        }

        private static void Popped(NavigationPage navigation, Page page)
        {
            Disappear(page);
            Appear(navigation.CurrentPage);
        }

        private static string Name(Page page)
        {
            var inner = (page as IPageContainer<Page>)?.CurrentPage;
            return page.GetType().Name + (inner != null ? "(" + inner.GetType().Name + ")" : "");
        }
    }

    public abstract class ViewRenderer<TElement, TNative> : global::Android.Views.View
        where TElement : View
        where TNative : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNative Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected void SetNativeControl(TNative control)
        {
            // This only stores the control, whereas Xamarin.Forms also adds it to the renderer as
            // a child view to be laid out and drawn.
            Control = control;
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    internal class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !AndroidSystem.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// This is fixed to light here, whereas on Android it follows the device's dark theme
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            AndroidSystem.Post(action);
        }

        /// <summary>The callback runs on the main thread after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    AndroidSystem.PostDelayed(interval, Tick);
            }
            AndroidSystem.PostDelayed(interval, Tick);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>Nothing is drawn, so views have no native size of their own.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>
        /// Xamarin.Forms on Android returns a ticker driven by the display here; the ticker drives
        /// Xamarin.Forms animations, so starting one throws in this stub.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("No animations run without a screen.");
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("Not used by the app.");
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Not used by the app.");
        public void OpenUriAction(Uri uri) => throw new NotSupportedException("Not used by the app.");
        public void QuitApplication() => throw new NotSupportedException("Not used by the app.");

        /// <summary>
        /// Prints the alert and its buttons, then answers with the accept button (or, when it has
        /// only one button, with that one) on the main thread, as a user's tap would come.
        /// </summary>
        internal static void Alert(Page page, AlertArguments alert)
        {
            var buttons = string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "]"));
            var answer = alert.Accept ?? alert.Cancel;
            Console.WriteLine($"Alert: {alert.Title} | {alert.Message} | {buttons} -> [{answer}]");
            AndroidSystem.Post(() => alert.SetResult(alert.Accept != null));
        }
    }

    internal class ScreenInfo : DeviceInfo
    {
        /// <summary>
        /// The screen is fixed at 1080 by 1920 pixels with a scaling factor of 3, whereas Android
        /// reads these values from the device's display and they change on rotation.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    internal class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
