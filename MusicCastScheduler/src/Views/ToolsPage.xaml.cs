/*
 * Tools screen that exports the saved schedules to a timestamped JSON file in app data. It imports
 * a picked JSON file either by replacing the schedule list or by appending to it through Importer,
 * which renames clashing names. Each action adds a message to lblInfo and raises the LblInfo
 * change so the bound label shows the whole log.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace MusicCastScheduler.Views
{
    [DesignTimeVisible(false)]
    public partial class ToolsPage : ContentPage
    {
        /// <summary>
        /// Joins the collected messages into one line each; its change is raised after each message
        /// is added to lblInfo.
        /// </summary>
        public string LblInfo
        {
            get
            {
                return string.Join("\r\n", lblInfo);
            }
        }

        /// <summary>
        /// Grows for the page's lifetime; it is never cleared here.
        /// </summary>
        List<string> lblInfo = new List<string>();

        public ToolsPage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        async void ExportButton_Clicked(object sender, System.EventArgs e)
        {
            string json = JsonConvert.SerializeObject(App.Settings.Schedules);

            // Local time down to the second, in year-month-day_hour-minute-second order, so export
            // files sort by name in time order; File.WriteAllText replaces a file that already has
            // that name.
            string dt = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");

            string saveFileName = $"MusicCastScheduler_Schedules_{dt}.json";

            string path = System.IO.Path.Combine(FileSystem.AppDataDirectory, saveFileName);
            System.IO.File.WriteAllText(path, json);

            lblInfo.Add($"Exported {path}");
            OnPropertyChanged(nameof(LblInfo));
        }

        async void ImportReplaceButton_Clicked(object sender, System.EventArgs e)
        {
            FileResult result = await FilePicker.PickAsync();

            // PickAsync returns null when the user cancels, which leaves the schedules untouched.
            if (result != null)
            {
                var schedules = JsonConvert.DeserializeObject<List<Models.Schedule>>(System.IO.File.ReadAllText(result.FullPath));

                // Replaces the whole list, dropping every current schedule, with no check for
                // duplicate names.
                App.Settings.Schedules = schedules;

                lblInfo.Add($"Imported/Replaced {result.FileName}");
                OnPropertyChanged(nameof(LblInfo));
            }
        }

        async void ImportAppendButton_Clicked(object sender, System.EventArgs e)
        {
            FileResult result = await FilePicker.PickAsync();

            if (result != null)
            {
                var schedules = JsonConvert.DeserializeObject<List<Models.Schedule>>(System.IO.File.ReadAllText(result.FullPath));

                new Importer().ImportAppend(schedules, App.Settings);

                lblInfo.Add($"Imported/Appended {result.FileName}");
                OnPropertyChanged(nameof(LblInfo));

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
    }
}
