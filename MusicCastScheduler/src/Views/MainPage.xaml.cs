/*
 * Swaps the detail pane of a master-detail shell according to menu ids. Each page is built on its
 * first request, wrapped in a NavigationPage and cached by id, so later visits reuse that
 * instance. The constructor seeds the Devices entry with the Detail page defined in XAML. After a
 * switch, the master menu is hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using MusicCastScheduler.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Holds one NavigationPage per menu id; the shown code only adds entries and never removes
        /// them.
        /// </summary>
        private Dictionary<int, NavigationPage> MenuPages = new Dictionary<int, NavigationPage>();

        public MainPage()
        {
            InitializeComponent();

            MasterBehavior = MasterBehavior.SplitOnPortrait;
            MenuPages.Add((int)MenuItemType.Devices, (NavigationPage)Detail);  // Add "Devices" page (default "Detail" page)
        }

        // --- OnAppearing
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        // --- NavigateFromMenu
        public async System.Threading.Tasks.Task NavigateFromMenu(int id)
        {
            if (!MenuPages.ContainsKey(id))
            {
                switch (id)
                {
                    case (int)MenuItemType.Devices:
                        MenuPages.Add(id, new NavigationPage(new DeviceListPage()));
                        break;
                    case (int)MenuItemType.Settings:
                        MenuPages.Add(id, new NavigationPage(new SettingsPage()));
                        break;
                    case (int)MenuItemType.ActionLog:
                        // Loads the stored communication status into App only when the action log
                        // page is first built; later visits reuse the cached page and skip this
                        // load.
                        App.CommunicationStatus = new PersistenceService().LoadCommunicationStatus();
                        MenuPages.Add(id, new NavigationPage(new ActionLogPage(new ActionLogViewModel())));
                        break;
                    case (int)MenuItemType.ErrorLog:
                        MenuPages.Add(id, new NavigationPage(new ErrorLogPage(new ErrorLogViewModel())));
                        break;
                    case (int)MenuItemType.Tools:
                        MenuPages.Add(id, new NavigationPage(new ToolsPage()));
                        break;
                    case (int)MenuItemType.Tests:
                        MenuPages.Add(id, new NavigationPage(new TestPage()));
                        break;
                    case (int)MenuItemType.About:
                        MenuPages.Add(id, new NavigationPage(new AboutPage()));
                        break;
                }
            }

            // An id that matches no case above is never added, so this lookup throws
            // KeyNotFoundException.
            var newPage = MenuPages[id];

            // Choosing the page already shown changes nothing and leaves the menu open.
            if (newPage != null && Detail != newPage)
            {
                Detail = newPage;

                // Android waits 100 ms before the menu is closed; other platforms close it at
                // once.
                if (Device.RuntimePlatform == Device.Android)
                    await System.Threading.Tasks.Task.Delay(100);

                IsPresented = false;
            }
        }
    }
}
