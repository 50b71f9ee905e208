/*
 * Sets up the Xamarin.Forms application. It shows the main page and keeps settings, communication
 * status and known devices in static fields that other code reads. PersistenceService loads or
 * saves these on app lifecycle events: all three are loaded on start, only settings are saved on
 * sleep, and settings and communication status are reloaded on resume. Device discovery waits for
 * the device list view model's ready message, and the resulting list is broadcast under
 * MsgDevicesFoundFirstTime.
 */
using MusicCastScheduler.Models;
using MusicCastScheduler.Services;
using MusicCastScheduler.ViewModels;
using MusicCastScheduler.Views;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MusicCastScheduler
{
    public partial class App : Application
    {
        /// <summary>
        /// These starting instances are replaced wholesale by LoadAllSettings and OnResume, so a
        /// reference kept from before a load will not see the loaded values.
        /// </summary>
        public static Settings Settings = new Settings();
        public static CommunicationStatus CommunicationStatus = new CommunicationStatus();
        public static KnownDevices KnownDevices = new KnownDevices();
        public static bool JobServiceEnabled = true;
        public const string Version = "1.58";
        public const string BuildStamp = "";

        public static System.Action<System.Exception> LogException { get; set; }

        public const string MsgDevicesFoundFirstTime = "MsgDevicesFoundFirstTime";
        public static IVersionFunctions VersionFunctions;
        public static bool DevicesEverLoaded = false;
        public static bool JobServiceEverStarted = false;
        public static bool SettingsEverOpened = false;

        public event System.Action OnResumeFormsInit;

        public App()
        {
            this.InitializeComponent();

            MainPage = new MainPage();

            // Discovery is tied to this message rather than to startup, so GetDevicesFirstTime
            // runs every time the view model sends it.
            Xamarin.Forms.MessagingCenter.Subscribe<DeviceListViewModel>(this, DeviceListViewModel.MsgDisplayReadyToShowDevices, GetDevicesFirstTime);
        }

        protected override void OnStart()
        {
            LoadAllSettings();
        }

        public static void LoadAllSettings()
        {
            PersistenceService persistence = new PersistenceService();
            Settings = persistence.LoadSettings();
            CommunicationStatus = persistence.LoadCommunicationStatus();
            KnownDevices = persistence.LoadKnownDevices();
        }

        protected override void OnSleep()
        {
            PersistenceService persistence = new PersistenceService();
            persistence.SaveSettings(Settings);
        }

        protected override void OnResume()
        {
            // Handlers run before the reload below, so they still see the previous static values.
            if (OnResumeFormsInit != null)
                OnResumeFormsInit();
            PersistenceService persistence = new PersistenceService();
            Settings = persistence.LoadSettings();
            CommunicationStatus = persistence.LoadCommunicationStatus();
        }

        public async void GetDevicesFirstTime(DeviceListViewModel page)
        {
            // The flag is set before the store is created, since the store is first used only
            // after the Forms display is ready.
            MusicCastDeviceStore.XamarinFormsIsInitialized = true;
            var musicCastDeviceStore = new MusicCastDeviceStore();
            List<MusicCastDevice> items = (await musicCastDeviceStore.GetItemsAsync(forceRefresh: true, includeOffline: true)).ToList();
            // Subscribers get the full list, offline devices included.
            MessagingCenter.Send<App, List<MusicCastDevice>>(this, MsgDevicesFoundFirstTime, items);
        }
    }
}
