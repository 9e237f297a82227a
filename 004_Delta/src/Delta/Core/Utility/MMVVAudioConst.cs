/*
 * Holds shared audio defaults: a default volume, a volume range of -50 to 50, and default audible
 * and conversational distances.
 */
namespace Delta.Core.Utility
{
    /// デフォルトの設定値
    public class MMVVAudioConst
    {
        public const float VOLUME_DEFAULT = 80.0f;

        public const float VOLUME_MIN = -50;
        public const float VOLUME_MAX = 50;

        public const int Default_AudibleDistance = 6;
        public const int Default_ConversationalDistance = 4;
    }
}
