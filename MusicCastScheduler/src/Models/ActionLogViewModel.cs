using Loft.Tools.General;
using MusicCastScheduler.ViewModels;
using System.Collections.Generic;

namespace MusicCastScheduler.Models
{
	public class ActionLogViewModel : BaseViewModel
	{
		public ActionLogViewModel()
		{
		}

		string selectedResponseText;
		/// <summary>
		/// Response and detail of the entry selected in the log.
		/// </summary>
		public string SelectedResponseText
		{
			get => selectedResponseText;
			set => SetProperty(ref selectedResponseText, value);
		}

		public ThreadSafeListWithLock<MCSendLog> List
		{
			get
			{
				return App.VersionFunctions.PremiumGetActionLog(App.CommunicationStatus);
			}
		}
	}
}
