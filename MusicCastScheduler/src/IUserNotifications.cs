/*
 * Contract for showing a user notification with a title and message.
 */
namespace MusicCastScheduler
{
    public interface IUserNotifications
    {
        void ShowNotification(string title, string message);
    }


}
