/*
 * Lists error-log entries newest first and holds the entry and text the user has selected.
 */
using MusicCastScheduler.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicCastScheduler.Models
{
    public class ErrorLogViewModel : BaseViewModel
    {
        List<ErrorLog> list;
        public List<ErrorLog> List
        {
            get
            {
                // Fetched and sorted on first access only. Later reads return the same cached
                // list, so entries logged after that are not shown.
                if (list == null)
                    list = App.VersionFunctions
                        .PremiumGetErrorLog()
                        .OrderByDescending(l => l.DateTime)
                        .ToList();
                return list;
            }
        }

        string selectedText;
        public string SelectedText
        {
            get => selectedText;
            // Raises change notification on every assignment, even when the value is unchanged.
            set
            {
                selectedText = value;
                OnPropertyChanged(nameof(SelectedText));
            }
        }

        private ErrorLog selection { get; set; }
        public ErrorLog Selection
        {
            get => selection;
            set
            {
                selection = value;
                OnPropertyChanged(nameof(Selection));
            }
        }
    }
}
