/*
 * Builds the profile bottom tab group by instantiating page prefabs from Resources under this
 * object. Each page is registered under its PageType name, and only Profile, Friend and PartyLog
 * get pages here.
 */
using UnityEngine;

namespace Delta.Ui.GameMenu
{
	public class ProfileBottomGroup : PageGroup
	{
		public enum PageType
		{
			Profile,
			Friend,
			Circle,
			PartyLog
		}

		public void Initialize()
		{
			GameObject obj;
			PageBase page;

			obj = Instantiate(Resources.Load("Prefab/Menu/_Main/ProfileContentPage") as GameObject, transform);
			page = obj.GetComponent<ProfileContentPage>();
			AddPage(PageType.Profile.ToString(), page);

			obj = Instantiate(Resources.Load("Prefab/Menu/_Main/RequestContentPage") as GameObject, transform);
			// The request prefab has its FriendRequestPage added here rather than fetched, unlike
			// the other two pages.
			page = obj.AddComponent<FriendRequestPage>();
			AddPage(PageType.Friend.ToString(), page);

			obj = Instantiate(Resources.Load("Prefab/Menu/_Main/DummyPage") as GameObject, transform);
			page = obj.GetComponent<PageBase>();
			AddPage(PageType.PartyLog.ToString(), page);
		}
	}
}
