/*
 * Seven audio categories numbered 0 to 6, Master first and Unknown last.
 */
namespace Delta.Sound
{
    public enum AudioType
    {
        Master = 0,
        APP = 1,
        WORLD = 2,
        SE = 3,
        VOICE = 4,
        MOVIE = 5,
        Unknown = 6,
    }
}
