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

		public ThreadSafeListWithLock<MCSendLog> List
		{
			get
			{
				return App.VersionFunctions.PremiumGetActionLog(App.CommunicationStatus);
			}
		}
	}
}
