/*
 * Lists the loudspeaker microphone slots, shows who holds each one, and lets the player claim a
 * free slot. Awake wires the two buttons and caches the player's character id, the area flag and
 * the slot count. It then sets the add button and adds an entry to MoveController's
 * EnableControlStacker, which OnClickClose removes. Start builds one node per slot. Update
 * refreshes the add button and the nodes once a second from MMVVServiceManager and
 * RoomInfoManager. The mic queries pass the negated area flag, as OnClickAdded does when it asks
 * for a mic.
 */
using System;
using System.Collections.Generic;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
	public class PopupLoudspeakerMicrophoneAdded : PopupBase
	{
		// 追加したい。
		[SerializeField]
		private UiColliderCallbacker addedCallbacker;
		/// <summary>
		/// Button on the add collider, used only to switch interactable. If the collider has no
		/// Button, UpdateAddedButton does nothing.
		/// </summary>
		private Button addedButton_;

		// 閉じる
		[SerializeField]
		private UiColliderCallbacker closeCallbacker;

		// マイク情報 プレハブ。
		[SerializeField]
		private GameObject nodePrefab;

		// 子の親
		[SerializeField]
		private GameObject content;

		[SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_LOUDSPEAKERMICROPHONEADDED))]
		private Text[] localizeTexts;

		// マイク状況のアップデート時間間隔
		private const float UpdateTimeSec = 1.0f;
		private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);

		// マイクボタンを押されたタイプ(マイク操作はこれで切り替える)
		private bool isEnabledLoudspeakerArea_ = false;

		private string self_uuid_ = "";

		// ノード一覧
		private List<NodeLoudspeakerMicrophoneAdded> nodes_ = new List<NodeLoudspeakerMicrophoneAdded>();

		// 拡声器エリアのマイクの最大数
		private int loudSpeakMicMax_ = 0;

		private void Awake()
		{
			this.addedCallbacker.Callback = this.OnClickAdded;
			this.closeCallbacker.Callback = this.OnClickClose;

			// Any missing link in this chain yields an empty id.
			self_uuid_ = SingletonMonoBehaviour<UserInfoManager>.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			// The area flag and slot count are read once here and then used from these fields by
			// Start and Update. UpdateAddedButton reads both again from the manager.
			this.isEnabledLoudspeakerArea_ = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
			this.loudSpeakMicMax_ = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.LoudspeakMicMax;

			addedButton_ = addedCallbacker.GetComponent<Button>();
			UpdateAddedButton();

			// OnClickClose removes this same entry before closing.
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("PopupLoudspeakerMicrophoneAdded");
		}

		private void Start()
		{
			Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, this.localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_LOUDSPEAKERMICROPHONEADDED)));

			// ノードを生成してリスト追加から。
			for (int i = 0; i < this.loudSpeakMicMax_; ++i)
			{
				// Nodes are instantiated under content without keeping world position and are
				// collected in nodes_, which Update walks.
				NodeLoudspeakerMicrophoneAdded node = GameObject.Instantiate
					(
						this.nodePrefab,
						this.content.transform,
						false
					).GetComponent<NodeLoudspeakerMicrophoneAdded>();


				// A used slot gets the Self frame when its owner is the player, and otherwise the
				// Other frame with the owner's id and room name. The name stays empty when the id
				// is empty or RoomInfoManager has no entry for it. An unused slot gets the None
				// frame.
				if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.MicIsUsed(i, !this.isEnabledLoudspeakerArea_))
				{
					string user_name = "";
					string charactor_uuid = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicOwnerCharacterUuid(i, !this.isEnabledLoudspeakerArea_);
					if (!string.IsNullOrEmpty(charactor_uuid))
					{
						RoomUserinfo room_user_info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(charactor_uuid);
						if (room_user_info != null)
						{
							user_name = room_user_info.name;
						}
					}

					// マイクが使用されたら。
					if (charactor_uuid == self_uuid_)
					{
						node.SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.Self, i, "", "");
					}
					else
					{
						node.SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.Other, i, charactor_uuid, user_name);
					}
				}
				else
				{
					node.SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.None, i, "", "");
				}

				this.nodes_.Add(node);
			}
		}

		private void Update()
		{
			// HasPassed followed by Reset spaces refreshes UpdateTimeSec, one second, apart
			// instead of running every frame.
			if (this.updateTimeMeasurer_.HasPassed(UpdateTimeSec))
			{
				this.updateTimeMeasurer_.Reset();

				UpdateAddedButton();

				foreach (NodeLoudspeakerMicrophoneAdded node in this.nodes_)
				{
					// This uses the same classification as Start, but SetFrame runs only when a
					// node's frame type changes.
					if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.MicIsUsed(node.micIndex, !this.isEnabledLoudspeakerArea_))
					{
						string user_name = "";

						// ノードをチェック (未使用→使用)
						string charactor_uuid = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicOwnerCharacterUuid(node.micIndex, !this.isEnabledLoudspeakerArea_);
						if (!string.IsNullOrEmpty(charactor_uuid))
						{
							RoomUserinfo room_user_info = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(charactor_uuid);
							if (room_user_info != null)
							{
								user_name = room_user_info.name;
							}
						}

						// マイクが使用されたら。
						if (charactor_uuid == self_uuid_)
						{
							if (node.frameType != NodeLoudspeakerMicrophoneAdded.FrameType.Self)
							{
								node.SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.Self, node.micIndex, "", "");
							}
						}
						else
						{
							if (node.frameType != NodeLoudspeakerMicrophoneAdded.FrameType.Other)
							{
								node.SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.Other, node.micIndex, charactor_uuid, user_name);
							}
						}
					}
					else
					{
						if (node.frameType != NodeLoudspeakerMicrophoneAdded.FrameType.None)
						{
							node.SetFrame(NodeLoudspeakerMicrophoneAdded.FrameType.None, node.micIndex, "", "");
						}
					}
				}
			}
		}

		// 追加ボタンの状態アップデート
		private void UpdateAddedButton()
		{
			if (this.addedButton_ != null)
			{
				// The button is enabled only when some slot is free, the engine for the current
				// connection type exists and the player holds no mic yet. With a maximum of 4 and
				// all 4 slots used, the loop leaves canUse false and the button is disabled
				// straight away.
				bool canUse = false;
				int micMax = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.LoudspeakMicMax;
				bool isEnabledLoudspeakerArea = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
				for (int i = 0; i < micMax; ++i)
				{
					if (!SingletonMonoBehaviour<MMVVServiceManager>.Instance.MicIsUsed(i, !isEnabledLoudspeakerArea))
					{
						canUse = true;
						break;
					}
				}

				if (!canUse)
				{
					this.addedButton_.interactable = false;
					return;
				}

				// The cached area flag picks LoudspeakerArea when true and LoudspeakerWorld when
				// false.
				var connection_type = this.isEnabledLoudspeakerArea_ ?
					MMVVServiceManager.ConnectionType.LoudspeakerArea :
					MMVVServiceManager.ConnectionType.LoudspeakerWorld;

				if
				(
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(connection_type) != null
				)
				{
					// マイクボタンを押したかどうか。
					bool hasMic = SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(self_uuid_, !this.isEnabledLoudspeakerArea_);

					this.addedButton_.interactable = !hasMic;
				}
				else
				{
					this.addedButton_.interactable = false;
				}
			}
		}

		// ポップアップ起動時の初期化を行うときに呼ぶ
		public void Initialize()
		{

		}

		// 追加ボタンを押された
		public void OnClickAdded()
		{
			// 未使用なインデックス取得 
			int free_index = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.FindAvailableMicIndex();

			// 使えるマイクを取得させる。
			SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.GetMic(free_index, !this.isEnabledLoudspeakerArea_);
		}

		// 閉じるボタンを押された
		public void OnClickClose()
		{
			// Drops the entry Awake added, then closes through PopupBase with no extra callback.
			SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("PopupLoudspeakerMicrophoneAdded");

			Close(null);
		}
	}
}
