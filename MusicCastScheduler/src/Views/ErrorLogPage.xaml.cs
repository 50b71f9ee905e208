/*
 * Shows a Xamarin.Forms list of error log entries from a view model and scrolls to the last entry
 * each time the page appears. The scroll buttons jump to the first or last entry, and both
 * selection handlers write the chosen entry to the view model's Selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;

using MusicCastScheduler.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class ErrorLogPage : ContentPage
    {
        ErrorLogViewModel viewModel;

        public ErrorLogPage(ErrorLogViewModel viewModel)
        {
            InitializeComponent();

            // The same view model serves as binding source and as the field the handlers read List
            // from and write Selection to.
            BindingContext = this.viewModel = viewModel;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reuses the button handler; it ignores both arguments, so passing null is harmless.
            ScrollToBottom_Clicked(null, null);
        }
        void ScrollToTop_Clicked(object sender, EventArgs e)
        {
            // Guards First, which throws on an empty sequence.
            if (viewModel.List.Count > 0 )
            {
                ErrorLog item = viewModel.List.First();

                ItemListView.ScrollTo(item, position: ScrollToPosition.Start, animated: false);
            }
        }
        void ScrollToBottom_Clicked(object sender, EventArgs e)
        {
            if (viewModel.List.Count > 0)
            {
                ErrorLog item = viewModel.List.Last();

                // MakeVisible brings the last entry into view.
                ItemListView.ScrollTo(item, position: ScrollToPosition.MakeVisible, animated: false);
            }
        }
        void OnCollectionViewScrolled(object sender, ScrolledEventArgs e)
        {
        }

        /// <summary>
        /// Select an error log item in the list
        /// </summary>
        void OnItemSelected(object sender, EventArgs e)
        {
            // The sender must be a BindableObject whose BindingContext is an ErrorLog, or the
            // casts throw.
            var layout = (BindableObject)sender;
            var item = (ErrorLog)layout.BindingContext;

            viewModel.Selection = item;
        }

        /// <summary>
        /// Select an error log item in the list
        /// </summary>
        void ItemListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = (ErrorLog)e.SelectedItem;

            viewModel.Selection = item;
        }
    }
}
