/*
 * Stores settings, communication status, known devices and an error log as serialized strings in
 * the platform key-value preferences, under one key each. Each save serializes the whole object
 * and overwrites its key. Each load reads the key and returns a default or new instance when
 * nothing is stored yet. Only settings loading also falls back to defaults when deserialization
 * throws; the other loads let that exception reach the caller.
 */
using System;
using Xamarin.Essentials;
using MusicCastScheduler.Models;
using Loft.Tools.General;

namespace MusicCastScheduler
{
    public class PersistenceService
    {
        private const string PreferenceKeySettings = "PreferenceKeySettings";
        private const string PreferenceKeyCommunicationStatus = "PreferenceKeyCommunicationStatus";
        private const string PreferenceKeyKnownDevices = "PreferenceKeyKnownDevices";
        private const string PreferenceKeyLogErrors = "PreferenceKeyLogErrors";

        public void SaveSettings(Settings settings)
        {
            string state = Serializer.Serialize(settings);

            Preferences.Set(PreferenceKeySettings, state);
        }

        public Settings LoadSettings()
        {
            string state = Preferences.Get(PreferenceKeySettings, null);

            // Null here means the key has never been written, since null is the default passed to
            // Get.
            if (state == null)
            {
                return SettingsFactory.GetDefault();
            }

            try
            {
                return Serializer.Deserialize<Settings>(state);
            }
            catch (Exception)
            {
                // Unreadable stored settings give way to defaults, but the bad string stays stored
                // until the next SaveSettings overwrites it.
                return SettingsFactory.GetDefault();
            }
        }

        internal Settings Clone(Settings settings)
        {
            // A serialize and deserialize round trip builds a new object graph, so changing the
            // copy leaves the caller's settings alone.
            return Serializer.Deserialize<Settings>(Serializer.Serialize(settings));
        }

        public void SaveCommunicationStatus(CommunicationStatus status)
        {
            string state = Serializer.Serialize(status);

            Preferences.Set(PreferenceKeyCommunicationStatus, state);

            // The flag is cleared only after the value is stored, marking the in-memory status as
            // matching what is saved.
            status.Changed = false;
        }

        public CommunicationStatus LoadCommunicationStatus()
        {
            string state = Preferences.Get(PreferenceKeyCommunicationStatus, null);

            if (state == null)
            {
                return new CommunicationStatus();
            }

            CommunicationStatus result = Serializer.Deserialize<CommunicationStatus>(state);

            // A freshly loaded status matches storage, so it starts unchanged whatever flag value
            // was serialized.
            result.Changed = false;

            return result;
        }

        internal void SaveKnownDevices(KnownDevices devices)
        {
            string state = Serializer.Serialize(devices);
            Preferences.Set(PreferenceKeyKnownDevices, state);
        }

        internal KnownDevices LoadKnownDevices()
        {
            string state = Preferences.Get(PreferenceKeyKnownDevices, null);

            if (state == null)
            {
                return new KnownDevices();
            }

            return Serializer.Deserialize<KnownDevices>(state);
        }

        public void SaveErrors(ErrorLogHolder errors)
        {
            string state = Serializer.Serialize(errors);
            Preferences.Set(PreferenceKeyLogErrors, state);
        }

        public ErrorLogHolder LoadErrors()
        {
            string state = Preferences.Get(PreferenceKeyLogErrors, null);

            if (state == null)
            {
                return new ErrorLogHolder();
            }

            return Serializer.Deserialize<ErrorLogHolder>(state);
        }
    }
}
