/*
 * Lists each MenuItemType name made readable by ToPretty, and on a selection passes the row's
 * index to the main page's NavigateFromMenu.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Loft.Tools.General;
using MusicCastScheduler.Models;
using Xamarin.Forms;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();

            // One row per menu entry in declaration order, so a row's index is its MenuItemType.
            ListViewMenu.ItemsSource = Enum.GetNames(typeof(MenuItemType)).Select(n => n.ToPretty()).ToList();
        }

        async void ListViewMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection also raises this event, with a null item, and that must not
            // navigate.
            if (e.SelectedItem == null)
                return;

            await ((MainPage)Application.Current.MainPage).NavigateFromMenu(e.SelectedItemIndex);
        }
    }
}
