using System.Collections.Generic;
using UnityEngine;
using IwSdk.Component.Gimmick.Gadget;
using Delta.Core.Utility;
using Delta.Device;

namespace Delta.VtClient.Gimmick.Thumbnail
{
	/// <summary>
	/// Shows each world thumbnail while the avatar is within its operating distance and hides it
	/// beyond; thumbnails taken out of management (a shared camera or video shows there) are left alone. Its first pass
	/// over a world's thumbnails marks the bridge's first on/off check done.
	/// </summary>
	public class ThumbnailOnOffManager : MonoBehaviour
	{
		private void LateUpdate()
		{
			IW_BridgeGimmick bridge = IW_BridgeGimmick.instance;
			if( bridge == null || IWClient.Instance.inRoom == false || MoveManager.HasInstance == false || MoveManager.Instance.AvatarPosTransform == null )
			{
				return;
			}

			Vector3 avatarPos = MoveManager.Instance.AvatarPosTransform.position;
			float distance = bridge.GetDefaultOperatingDistance;
			foreach( IW_Thumbnail thumbnail in thumbnails_ )
			{
				if( thumbnail == null || unmanaged_.Contains( thumbnail.gameObject ) || string.IsNullOrEmpty( thumbnail.ThumbnailFileName ) )
				{
					continue;
				}
				Vector3 dir = thumbnail.transform.position - avatarPos;
				dir.y = 0;
				bool inRange = dir.sqrMagnitude <= distance * distance;
				bool shown;
				if( displayed_.TryGetValue( thumbnail, out shown ) == false || shown != inRange )
				{
					displayed_[thumbnail] = inRange;
					bridge.DisplayThumbnail( thumbnail, inRange );
				}
			}
			// The world's first pass done: the share camera and web video play areas may start their checks.
			if( initialized_ && IW_Bridge.Instance.isEndFirstTimeThumbnailOnOffCheck == false )
			{
				IW_Bridge.Instance.isEndFirstTimeThumbnailOnOffCheck = true;
			}
		}

		public void Initialize( List<IW_Thumbnail> thumbnails )
		{
			Clear();
			thumbnails_.AddRange( thumbnails );
			initialized_ = true;
		}

		public void Clear()
		{
			thumbnails_.Clear();
			displayed_.Clear();
			unmanaged_.Clear();
			initialized_ = false;
		}

		/// <summary>true takes the object out of the distance control, false hands it back.</summary>
		public void ThumbnailUnManageOnOff( GameObject obj, bool unmanage )
		{
			if( obj == null )
			{
				return;
			}
			if( unmanage )
			{
				unmanaged_.Add( obj );
			}
			else
			{
				unmanaged_.Remove( obj );
				IW_Thumbnail thumbnail = obj.GetComponent<IW_Thumbnail>();
				if( thumbnail != null ) { displayed_.Remove( thumbnail ); }
			}
		}

		private List<IW_Thumbnail> thumbnails_ = new List<IW_Thumbnail>();
		private Dictionary<IW_Thumbnail, bool> displayed_ = new Dictionary<IW_Thumbnail, bool>();
		private HashSet<GameObject> unmanaged_ = new HashSet<GameObject>();
		private bool initialized_;
	}
}
