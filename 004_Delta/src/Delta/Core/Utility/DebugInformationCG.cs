/*
 * Shows a per-frame log overlay: the static Log appends to the instance's buffer when an instance
 * exists, and LateUpdate copies the buffer into the Text and empties it, so only text logged
 * during the current frame is shown. Update shows the frame only while a room is entered and the
 * chat box is hidden.
 */
using Delta.Ui.Common;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Delta.Core.Utility
{
	public class DebugInformationCG : SingletonMonoBehaviour<DebugInformationCG>
	{
		[SerializeField] public GameObject frame;
		[SerializeField] public Text text;

		public string logs = "";

		public static void Log(string log)
		{
            if(HasInstance)
                Instance.logs += log;
        }

		void Start()
		{
		}

		void Update()
		{
			bool enabled = false;
			if (RoomInfoManager.HasInstance && RoomInfoManager.Instance.IsEnteredRoom && !AppConfig.Instance.visibleChatBox)
            { 
				enabled = true;
			}

			// SetActive is called only on a change, not every frame.
			if (frame != null && frame.activeSelf != enabled)
			{
				frame.SetActive(enabled);
			}
		}
		void LateUpdate()
		{
			if (text != null) 
			{
				text.text = logs;
			}
			logs = "";
		}

		public void OnClickButton01()
		{
			// Flips navigation events on the current EventSystem and reports the new value in a
			// toast.
			bool b = !EventSystem.current.sendNavigationEvents;
			EventSystem.current.sendNavigationEvents = b;
			ToastMessageManager.Instance.Show(string.Format("sendNavigationEvents={0}", b), 10);
		}

		public void OnClickButton02()
		{
		}

		public void OnClickButton03()
		{
		}

		public void OnClickButton04()
		{
		}

		public void OnClickButton05()
		{
		}
    }
}
