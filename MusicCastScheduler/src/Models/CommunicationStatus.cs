/*
 * Keeps one last-contact time per device ID. Reads and writes both lock the list itself.
 * SetLastDate raises Changed, and PersistChanges checks that flag before handing the whole object
 * to PersistenceService.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicCastScheduler.Models
{
	/// <summary>
	/// The last time each device was contacted. Changed marks dates not yet saved; PersistChanges
	/// saves them once.
	/// </summary>
	public class CommunicationStatus
	{
		public List<DeviceContact> LastContacts { get; set; } = new List<DeviceContact>();

		public bool Changed { get; set; }

		public DateTime GetLastDate(string deviceID)
		{
			return GetLastDate(deviceID, DateTime.MinValue);
		}

		public DateTime GetLastDate(string deviceID, DateTime defaultDate)
		{
			lock (LastContacts)
			{
				// A device with no entry gives defaultDate, which is DateTime.MinValue through the
				// one-argument overload.
				return LastContacts.FirstOrDefault(c => c.DeviceID == deviceID)?.LastDate ?? defaultDate;
			}
		}

		public void SetLastDate(string deviceID, DateTime date)
		{
			lock (LastContacts)
			{
				var contact = LastContacts.FirstOrDefault(c => c.DeviceID == deviceID);
				// The first contact with a device adds an entry and later ones overwrite its date,
				// so an ID added only through here appears once.
				if (contact == null)
				{
					LastContacts.Add(new DeviceContact { DeviceID = deviceID, LastDate = date });
				}
				else
				{
					contact.LastDate = date;
				}
				Changed = true;
			}
		}

		public void PersistChanges()
		{
			if (Changed)
			{
				// Nothing is written while Changed is false.
				new PersistenceService().SaveCommunicationStatus(this);
			}
		}
	}

	public class DeviceContact
	{
		public string DeviceID { get; set; }

		public DateTime LastDate { get; set; }
	}
}
