/*
 * Holds two line lists, Diagnosis and Progress, for a diagnostics view, plus a ProblemCount this
 * class never changes. The constructor registers both lists for collection synchronization with a
 * callback that locks the list object itself. ObservableCollectionLineViewModel takes that same
 * lock when lines are added, edited or cleared, so lines can be written from other threads while
 * the view reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;

namespace MusicCastScheduler.ViewModels
{
    public class DiagnosticsViewModel
    {
        public ObservableCollectionLineViewModel Diagnosis { get; set; } = new ObservableCollectionLineViewModel();
        public ObservableCollectionLineViewModel Progress { get; set; } = new ObservableCollectionLineViewModel();
        public int ProblemCount { get; set; }

        /// <summary>
        /// Each list is cleared under its own lock, one after the other, so a reader can see
        /// Diagnosis empty while Progress still holds lines.
        /// </summary>
        public void Clear()
        {
            Diagnosis.LockedClear();
            Progress.LockedClear();
        }

        public DiagnosticsViewModel()
        {
            BindingBase.EnableCollectionSynchronization(Diagnosis, null, ObservableCollectionCallback);
            BindingBase.EnableCollectionSynchronization(Progress, null, ObservableCollectionCallback);
        }

        private void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            // `lock` ensures that only one thread access the collection at a time
            lock (collection)
            {
                if (accessMethod == null)
                    return;

                // Immediately invokes the Action to access the collection
                accessMethod();
            }
        }
    }
}
