/*
 * Static speaker hooks whose methods do nothing here; IsSupportedDevice reports true on every
 * device.
 */
using UnityEngine;

public class iPhoneSpeaker : MonoBehaviour
{

	public static bool IsSupportedDevice
	{
		get { return true; }
	}

	public static void InitAudioSetting_() { }

	public static void ObserveOutputVolumeChanges_(bool addObserver) { }

	public static void ForceToSpeaker() { }

	public static void AddSpeakerNotification() { }
}
