/*
 * Binds the page to a device view model, starts its diagnosis each time the page appears, and lets
 * the Done button close the page only after the diagnosis reports completion through its callback.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MusicCastScheduler.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagnosePage : ContentPage
    {
        private Models.DeviceViewModel _viewModel = null;
        /// <summary>
        /// Set only by the diagnosis callback; it gates Done.
        /// </summary>
        private bool ended = false;


        public DiagnosePage()
        {
            InitializeComponent();
        }


        public DiagnosePage(Models.DeviceViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            BindingContext = _viewModel;
            ended = false;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.StartDiagnosis(() => ended = true);
        }


        async void Done_Clicked(object sender, EventArgs e)
        {
            // Taps before the callback fires are ignored.
            if ( ended )
                await Navigation.PopAsync();
            return;
        }
    }
}
