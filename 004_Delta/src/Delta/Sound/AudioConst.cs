/*
 * Shared audio limits and paths: mixer pitch and volume ranges, parameter names, resource folders
 * and a pool size cap.
 */
namespace Delta.Sound
{
	public class AudioConst
	{
		public const float MIXER_PITCH_DEFAULT = 1.0f;
		public const float MIXER_PITCH_MIN = 0.01f;
		public const float MIXER_PITCH_MAX = 10f;

		public const float MIXER_VOLUME_DEFAULT = 0f;
		/// <summary>
		/// Volume bounds follow the Unity audio mixer decibel range, where 0 leaves the level
		/// unchanged.
		/// </summary>
		public const float MIXER_VOLUME_MIN = -80f;
		public const float MIXER_VOLUME_MAX = 20f;

		public const string PITCH_STR = "Pitch";
		public const string VOLUME_STR = "Volume";

		public const string LOCAL_RESOURCE_AMIXER_PATH = "Sound/";
		public const string LOCAL_RESOURCE_ACLIP_PATH = "Sound/Clips";
		public const string LOCAL_RESOURCE_ASOURCE_PATH = "Sound/Prefab";

		public const int AUDIO_SOURCE_POOL_LIMIT = 10;
	}
}
