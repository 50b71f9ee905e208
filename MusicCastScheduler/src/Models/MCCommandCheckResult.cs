/*
 * Carries the retry and polling limits for sending a command, plus one check's attempt number and
 * success flag.
 */
namespace MusicCastScheduler.Models
{
    public class MCCommandCheckResult
    {
        public const int SecWaitBetweenRetries = 2;
        public const int MaxSendTries = 5;

        public const int SecWaitBetweenResultPolls = 1;
        public const int MaxResultPollTriesForEachSend = 4;

        public int TryNo;
        public bool Succeeded;
    }
}
