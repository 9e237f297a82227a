/*
 * Declares the types and per-object state of the MunObjSync component. This covers enums for
 * entity kinds, move kinds and ushort nearcast keys, a record of default-avatar creation data, and
 * fields for avatar placement, gravity, jumping, navigation, AR pose and camera sending. On
 * destruction the component detaches its billboard callback from the camera pre-cull event and
 * removes its avatar object and distant symbol. The two delegate types describe handlers that
 * receive a sync object or user ID, a ushort offset and a byte payload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Network.RealTime
{
	public partial class MunObjSync : MonoBehaviour
	{
		public enum ENTITY_TYPE
		{
			MyPlayerCharacter = 0,
			OtherPlayerCharacter,
			EmoteObject,
			Unknown,
		};

		public class DefaultAvatarCreateInfo
		{
			public int version;
			public string code;
			public string downloadLicenseID;
			public int personalityName;
			public string faceIconVersion;
		}

		/// <summary>
		/// Falls back to Normal when no name plate is attached, so a mode is returned even before
		/// the name plate exists.
		/// </summary>
		public Avatar.UserInfoManager.VoiceChatMode GetVoiceChatMode()
		{
			if (namePlate != null)
			{
				return namePlate.voiceChatInfo.voiceChatMode;
			}
			return Delta.Avatar.UserInfoManager.VoiceChatMode.Normal;
		}

		IWPriorityFactor priorityFactor = new IWPriorityFactor();

		/// <summary>
		/// Range only limits the inspector slider to 0 to 1; values assigned from code are not
		/// clamped by it.
		/// </summary>
		[SerializeField, Range(0f, 1.0f)] float voice3drange = 0.7f;

		Vector3 avatarObjHeightOffset_ = Vector3.zero;
		float avatarRad = 0.1f;
		float avatarSlopeLimit = 45f;

		List<Vector3> jumpStartPositions_ = new List<Vector3>();
		Vector3 prevPosition_ = Vector3.zero;

		[SerializeField]
		Avatar.AvatarJumpProcess avatarJumpProcess = new Avatar.AvatarJumpProcess();

		float billboardScale = 1.0f;

		Avatar.AvatarNavigator avatarNavigator_ = new Avatar.AvatarNavigator();
		Vector3 recvAvatarLocalPos_ = Vector3.zero;
		Quaternion recvAvatarLocalRot_ = Quaternion.identity;

		Device.KeyStacker disabledOtherPlayerUpdateStacker_ = new Device.KeyStacker();

		float moveSpeedRate = 1.0f;

		Avatar.AvatarGravityProcess avatarGravityProcess = new Avatar.AvatarGravityProcess();
		bool isGracityEnable = true;
		bool isGrounded_ = true;

		Vector3 arRootPos = Vector3.zero;
		Vector4 arHeadRot = Vector4.zero;
		Vector4 arRootRot = Vector4.zero;

		/// <summary>
		/// Declared as ushort to match the ushort offset parameter of both delegate types. Values
		/// are explicit because the gaps between them are uneven; a member without a value takes
		/// the previous value plus one. For example, AR_MODE is 953, so MAX_ is 954, one below
		/// EMOTE_ACTION.
		/// </summary>
		public enum NearcastType : ushort
		{
			AVATAR_BINCODE = 0,
			//アバターシステム ここから
			AVATAR_TRANSFORM = 124,
			AVATAR_HEIGHT = 152,
			MOTION_PARAMS = 156,
			FULL_SYNC_SIZE = 172,
			/// <summary>
			/// Shares the value 172 with FULL_SYNC_SIZE, so a switch cannot have case labels for
			/// both, and turning 172 back into a name may yield either one.
			/// </summary>
			EMOTE_MOTION = 172,
			CAMERA_POS = 181,
			CAMERA_ROT = 193,
			LEFT_HAND_POS = 205,
			LEFT_HAND_ROT = 217,
			RIGHT_HAND_POS = 229,
			RIGHT_HAND_ROT = 241,
			LEFT_FOOT_POS = 253,
			LEFT_FOOT_ROT = 265,
			RIGHT_FOOT_POS = 277,
			RIGHT_FOOT_ROT = 289,
			IK_SYNC = 301,
			MIC = 302,
			CHARACTER_INFO = 303,
			VOICECHATSTATE = 561,
			COMMUNICATION_HEART = 783,
			VELOCITY_INFO = 787,
			PARENT_INFO = 808,
			MOVE_SPEED_RATE = 845,
			MOVE_LR_INPUT = 849,
			FACE_ICON_VERSION = 853,
			CHAIR_SYNC = 869,
			CAM = 870,
			CAM_FLIP = 871,
			CAM_RESOLUTION = 873,
			DEFAULTAVATAR_LASTUPDATETIME = 881,
			AR_MODE = 953,
			MAX_,
			EMOTE_ACTION = 955,
			TIP_EFFECT = 956,
			JUMP_INFO = 957,
			VRM_BLINKER_ENABLE = 958,
			VRM_FACERIG = 959,
			VRM_FACERIG_MOUTH = 960,
			VRM_SYNC = 961,
			VRM_HEAD = 962,
			CHAT_TEXT = 963,
			DEFAULT_AVATAR_CHANGED = 964,
			VIRTUAL_ROOM_PARAMETA = 965,
			CIRCLE_CREATE = 966,
			JOIN_VOICE_CHAT = 967,
			UPDATE_ROOM_PARAM = 968,
			GUEST_CIRCLE_END = 969,
			WAITING_LINE_HOST_SYNC = 970,
			WAITING_LINE_JOIN_GUEST = 971,
			WAITING_LINE_EXIT = 972,
			WAITING_LINE_GUEST_REMOVE = 973,
			PRIVATEVOICECHAT_SYSTEM = 974,
			PRIVATEVOICECHAT_APPLY = 975,
			PRIVATEVOICECHAT_LEAVE = 976,
			PROFILE_TRADE_APP_SEND = 977,
			PROFILE_TRADE_APP_RECV = 978,
			PROFILE_TRADE_APP_SEND_COMP = 979,
			LOUDSPEAKERVOICECHAT_GRANT = 980,
			LOUDSPEAKERVOICECHAT_RELEASE = 981,
			PRIVATE_SPEAK_AREA_STATE = 982,
			SHAREPDFCONTENTS_START = 983,
			SHAREPDFCONTENTS_START_BROADCAST = 984,
			SHAREPDFCONTENTS_STOP = 985,
			SHAREPDFCONTENTS_STOP_BROADCAST = 986,
			PRIVATETEXTCHAT_REQUEST = 987,
			PRIVATETEXTCHAT_ACCEPT = 988,
			PRIVATETEXTCHAT_REJECT = 989,
			LOUDSPEAKERVOICECHAT_CHATMESSAGE = 990,
			LOUDSPEAKERVOICECHAT_CHATCANCELMESSAGE = 991,
			RAISEDHANDTEXT = 992,
			SHARECAMERA_PLAY = 993,
			SHARECAMERA_STOP = 994,
			VOICECHATDEBUG_REQUEST = 995,
			VOICECHATDEBUG_INFO = 996,

			CAPTURE_MOTION_TOP = 1000,
			CAST_LEVEL_UP = 10000,
			CHANGE_AUTHORITY = 10001,
			CHANGE_STAFF = 10002,

		};

		float avatarHeightCustomOffset_;
		Vector3 recvRootPos = new Vector3();
		Vector4 recvRootRot = new Vector4();
		Vector3 arRootScale = new Vector3();
		float arHeadScale = 0.0f;
		public enum MoveType
		{
			Walk = 0,
			Run,
			Teleport
		};

		bool sendCameraPosEnabled_ = true;
		bool sendCameraRotEnabled_ = true;
		string lastShareUuid = "";

		float NamePlatePos = 0.2f;
		float ProfileColliderXsize = 0.1f;
		float ProfileColliderZsize = 0.1f;

		private void SetARFaceRigging()
		{
		}

		Vector3 parentInfoSyncVector_ = Vector3.forward;
		Vector3 transformSyncVector_ = Vector3.forward;
		// ------------------
		// MonoBehaireのMethod
		private void OnDestroy()
		{
			// Camera.onPreCull is a static event, so without this removal it would keep invoking
			// UpdateBillboard on this destroyed component.
			Camera.onPreCull -= UpdateBillboard;
			// Unity's object truth test is false for null and for already destroyed objects, so
			// Destroy runs only on a live avatar object.
			if (avatarObj) Destroy(avatarObj);
			if (otherPlayer) otherPlayer.DestroyDistantSymbol();
		}

		public GameObject getBillboard()
		{
			return this.billboard.gameObject;
		}

		/// <summary>
		/// update_pos and broadcast default to false, so calls through this delegate may omit them.
		/// </summary>
		public delegate void NearcastDelegate(MunObjSync sync, ushort offset, float pf, byte[] data, bool update_pos = false, bool broadcast = false);
		public delegate void UserUnicastDelegate(ulong userID, ushort offset, byte[] data);
	}
}
