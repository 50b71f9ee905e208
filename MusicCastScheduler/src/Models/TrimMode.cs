/*
 * Choices for shortening or omitting source paths when trimming.
 */
namespace MusicCastScheduler.Models
{
    public enum TrimMode
    {
        ShortenSourcePaths,
        OmitSourcePaths
    }
}
