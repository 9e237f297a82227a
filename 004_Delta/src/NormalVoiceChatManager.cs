/*
 * Persistent singleton that, when voice chat is enabled in the app config, joins the normal voice
 * channel and the matching image-distribution chat channel for a world.
 */
using Delta.Core.Utility;
using ImageDistribution;
using UnityEngine;

public class NormalVoiceChatManager : SingletonMonoBehaviour<NormalVoiceChatManager>
{
	// Start is called before the first frame update
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	public void WorldJoinSetUp()
	{
        if (!AppConfig.VoiceChatEnabled) return;

		// The same channel name goes to both services, so voice and image chat share one channel.
		string myName = MMVVServiceManager.Instance.MakeChannelName(MMVVServiceManager.ConnectionType.Normal.ToString());

		MMVVServiceManager.Instance.Connect(MMVVServiceManager.ConnectionType.Normal, myName);

		ImageDistributionServiceManager.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.Normal, myName);
    }

	public static bool Setup()
	{

		GameObject managerObj;
		managerObj = new GameObject("NormalVoiceChatManager");
		if (managerObj != null)
		{
			//シーン遷移時にオブジェクトを破棄しない
			GameObject.DontDestroyOnLoad(managerObj);

			managerObj.AddComponent<NormalVoiceChatManager>();
			return true;
		}
		return false;
	}

}
