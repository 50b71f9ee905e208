/*
 * Builds and posts notifications on one channel, which is registered when an instance is
 * constructed. GetNotification builds a notification, with the app icon only if asked, and
 * ShowNotification posts one with the icon under a new id.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;

namespace MusicCastScheduler.Droid.Base.Services
{
    public class UserNotifications : IUserNotifications
    {
        private const string CHANNEL_ID = "my_channel_01";
        /// <summary>
        /// Starts at 0 and goes up with each shown notification, so a later one never replaces an
        /// earlier one from the same instance.
        /// </summary>
        int messageID = 0;
        public Notification InitialNotification;
        NotificationChannel channel = new NotificationChannel(CHANNEL_ID, "MCScheduler", NotificationImportance.Default);
        NotificationManager manager;
        private Context _context;

        public UserNotifications(Context context)
        {
            _context = context;
            manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            manager.CreateNotificationChannel(channel);
        }

        public Notification GetNotification(string title, string message, bool setIcon)
        {
            var builder = new NotificationCompat.Builder(_context, CHANNEL_ID)
                .SetContentTitle(title)
                .SetContentText(message);

            // MCJobService passes false here for its foreground placeholder, so that notification
            // has no small icon.
            if (setIcon)
            {
                builder.SetSmallIcon(Resource.Mipmap.icon);
            }
            return builder.Build();
        }

        public void ShowNotification(string title, string message)
        {
            var notification = GetNotification(title, message, true);
            manager.Notify(messageID++, notification);
        }

    }
}
