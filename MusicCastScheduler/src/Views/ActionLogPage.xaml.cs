/*
 * Lists send-log entries from the view model, scrolls to the newest (last) entry each time the
 * page appears, and lets the user jump to either end. Picking an entry copies its response and
 * detail text, joined by CRLF, into the view model's SelectedResponseText.
 */
using MusicCastScheduler.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class ActionLogPage : ContentPage
    {
        ActionLogViewModel viewModel;

        public ActionLogPage(ActionLogViewModel viewModel)
        {
            InitializeComponent();
            // One view model instance is both the binding source and what the handlers read.
            BindingContext = this.viewModel = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Nulls are passed because the handler ignores sender and e.
            ScrollToBottom_Clicked(null, null);
        }

        void ScrollToTop_Clicked(object sender, EventArgs e)
        {
            // First and Last throw on an empty list, so nothing scrolls then.
            if (viewModel.List.Count > 0)
            {
                ItemListView.ScrollTo(viewModel.List.First(), ScrollToPosition.Start, false);
            }
        }

        void ScrollToBottom_Clicked(object sender, EventArgs e)
        {
            if (viewModel.List.Count > 0)
            {
                ItemListView.ScrollTo(viewModel.List.Last(), ScrollToPosition.MakeVisible, false);
            }
        }

        void OnCollectionViewScrolled(object sender, ScrolledEventArgs e)
        {
        }

        void OnItemSelected(object sender, EventArgs e)
        {
            // The sender's binding context must be an MCSendLog, or the cast throws.
            MCSendLog item = (MCSendLog)((BindableObject)sender).BindingContext;
            viewModel.SelectedResponseText = item.ResponseText + "\r\n" + item.DetailText;
        }

        void ItemListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (MCSendLog)e.SelectedItem;
            // A cleared selection arrives as null and keeps the previous text.
            if (item == null)
                return;
            viewModel.SelectedResponseText = item.ResponseText + "\r\n" + item.DetailText;
        }
    }
}
