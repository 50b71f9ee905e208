/*
 * Contract for sending an email with a subject and body.
 */
namespace MusicCastScheduler
{
    public interface IAppEmailer
    {
        void SendEmail(string emailSubject, string emailBody);
    }


}
