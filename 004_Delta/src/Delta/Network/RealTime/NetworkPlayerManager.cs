/*
 * Mirrors the realtime server's entities on the client and drives the local player's own
 * synchronized avatar. Start subscribes to static IWClient and MunObjSync events, and OnDestroy
 * removes the same handlers. Incoming messages are routed by the type number recorded per server
 * entity ID: 1 means a player avatar held as a MunObjSync in syncObjects, and 2 means a gimmick
 * handled through IW_Bridge. An unknown ID triggers IWEntityQuery; EntityQuery's reply records the
 * type and creates the avatar object, so updates reach an object only after its query has
 * completed. The own avatar (netObj) is made by CreateVcObj and moved each frame in Update, and
 * the public RpcSend wrappers do nothing while it is absent.
 */
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Avatar.Default;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Ui.World;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using ImageDistribution;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Delta.Network.RealTime
{
	/// <summary>
	/// プレイヤーのアバターを管理するクラス
	/// </summary>
	public class NetworkPlayerManager : SingletonMonoBehaviour<NetworkPlayerManager>
	{
		/// <summary>
		/// RealtimeSync のエンティティID と種類
		/// </summary>
		private Dictionary<ulong, int> entityType = new Dictionary<ulong, int>();

		/// <summary>
		/// MunObjSync のスクリプト群
		/// </summary>
		private Dictionary<ulong, MunObjSync> syncObjects = new Dictionary<ulong, MunObjSync>();

		/// <summary>
		/// 自分の MunObjSync
		/// </summary>
		private MunObjSync netObj;

		/// <summary>
		/// 現在のギミック一覧をサーバに送信するためのリスト
		/// </summary>
		private List<IW_GimmickSynchronize> currentGimmickList = new List<IW_GimmickSynchronize>();

		/// <summary>
		/// 自分のアバター情報
		/// </summary>
		private AvatarInfo avatarInfo_ = null;
		/// <summary>
		/// Same object as netObj, so it is null before CreateVcObj and after DeleteVcObj.
		/// </summary>
		public MunObjSync SelfAvatar
		{
			get
			{
				return this.netObj;
			}
		}
		/// <summary>
		/// Written by SetMyAvatarInfo and cleared by NotifyMyDefaultAvatarChanged; CreateVcObj
		/// reads it to choose between a character-create message and a default-avatar notice.
		/// </summary>
		public AvatarInfo avatarInfo
		{
			get
			{
				return this.avatarInfo_;
			}
			private set
			{
				this.avatarInfo_ = value;
			}
		}

		/// <summary>
		/// モーションキャプチャ同期スクリプトのインスタンス
		/// </summary>
		private MunCaptureMotionSync captureMotion;
		/// <summary>
		/// Adds MunCaptureMotionSync to the own avatar's GameObject on first access and returns
		/// null while netObj is absent. Once that avatar is destroyed, Unity's overloaded == makes
		/// the cached component compare equal to null, so the next access adds a fresh one to the
		/// current netObj.
		/// </summary>
		public MunCaptureMotionSync CaptureMotion
		{
			get
			{
				if (captureMotion == null && netObj != null)
				{
					captureMotion = netObj?.gameObject.AddComponent<MunCaptureMotionSync>();
				}

				return captureMotion;
			}
		}

		/// <summary>
		/// 非同期でオブジェクトを作成する前のアバター(アバター位置取得用)の位置リスト
		/// </summary>
		private Dictionary<ulong, Vector3> noSyncObjectAvatars = new Dictionary<ulong, Vector3>();

		/// <summary>
		/// 非同期オブジェクトを作るか判定する周期
		/// </summary>
		private const float NoSyncObjectAvatarsCheckTime = 1;

		/// <summary>
		/// 非同期オブジェクトを作るか判定する時間
		/// </summary>
		private float noSyncObjectAvatarsCheckTimer_ = 0.0f;

		// 地面判定更新対象スクリプトのインデックス
		private int updateGroundObjectIndex = 0;

		// 地面判定更新対象スクリプト
		private MunObjSync updateMunObjSync_ = null;

		/// <summary>
		/// The events are static, so every subscription here has a matching removal in OnDestroy;
		/// without it the handlers would keep this destroyed component referenced and still be
		/// invoked.
		/// </summary>
		private void Start()
		{
			IWClient.OnHolder += this.EntityHolder;
			IWClient.OnEntityUpdate += this.EntityUpdate;
			IWClient.OnEntityPosition += this.EntityPosition;
			IWClient.OnEntityQuery += this.EntityQuery;
			IWClient.OnUnicastResult += this.UnicastResult;
			IWClient.OnEntityCreate += this.EntityCreateResult;
			IWClient.OnEntityRemove += this.EntityRemove;
			IWClient.OnDisConnect += this.EntityClear;
			IWClient.OnChat += this.OnTextChat;
			IWClient.OnSysMsg += this.SystemMessage;
			MunObjSync.OnNearcast += this.ClientNearcast;
			MunObjSync.OnUserUnicast += this.ClientUserUnicase;
		}
		private void OnDestroy()
		{
			IWClient.OnHolder -= this.EntityHolder;
			IWClient.OnEntityUpdate -= this.EntityUpdate;
			IWClient.OnEntityPosition -= this.EntityPosition;
			IWClient.OnEntityQuery -= this.EntityQuery;
			IWClient.OnUnicastResult -= this.UnicastResult;
			IWClient.OnEntityCreate -= this.EntityCreateResult;
			IWClient.OnEntityRemove -= this.EntityRemove;
			IWClient.OnDisConnect -= this.EntityClear;
			IWClient.OnChat -= this.OnTextChat;
			IWClient.OnSysMsg -= this.SystemMessage;
			MunObjSync.OnNearcast -= this.ClientNearcast;
			MunObjSync.OnUserUnicast -= this.ClientUserUnicase;
		}

		/// <summary>
		/// 同期オブジェクトを、サーバのエンティティIDから取得します
		/// </summary>
		/// <param name="server_eid">エンティティID</param>
		/// <returns>取得に成功した場合はスクリプト、失敗した場合はNULL</returns>
		public MunObjSync GetSyncObject(ulong server_eid)
		{
			// Returns null for IDs never created or already dropped by EntityRemove or
			// EntityClear; the own avatar is found under its own entity ID.
			MunObjSync sync = null;
			if(syncObjects.ContainsKey(server_eid))
			{
				sync = syncObjects[server_eid];
			}
			return sync;
		}

		/// <summary>
		/// Holder changes go straight to the gimmick bridge; the gimmick branch of EntityQuery also
		/// calls this so the holder that arrives with the initial data is applied.
		/// </summary>
		private void EntityHolder(ulong server_eid, ulong holder_eid)
		{
			SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RecieveHolder(server_eid, holder_eid);
		}

		/// <summary>
		/// サーバから初期情報の受信
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="uuid"></param>
		/// <param name="holder_eid"></param>
		/// <param name="et"></param>
		/// <param name="data"></param>
		private void EntityQuery(ulong server_eid, ulong uuid, ulong holder_eid, int et, byte[] data)
		{
			Debug.Log("EntityQuery result eid: " + server_eid + " uuid: " + uuid + " holder: " + holder_eid + " type: " + et + " data: " + data.Length);
			// IWEntityQuery is told about the reply before any branch runs, so this happens even
			// when the gimmick path returns early.
			IWEntityQuery.QueryResult(server_eid, uuid);
			// The first recorded type for an ID is kept; a later query with another type does not
			// overwrite it, and EntityUpdate keeps routing by it until EntityRemove drops the
			// entry.
			if(!entityType.ContainsKey(server_eid))
			{
				entityType.Add(server_eid, et);
			}
			if (et == 1)
			{
				// プレイヤーのアバター
				string characterUuid = GetUserUuid(data);
				MunObjSync sync = null;
				// A repeated query for an ID that already has an object reapplies init data to it
				// instead of creating another; creating again would hit the duplicate key in
				// syncObjects.Add.
				if (syncObjects.ContainsKey(server_eid))
				{
					sync = syncObjects[server_eid];
				}
				else
				{
					sync = CreateAvatarObject(server_eid, MunObjSync.ENTITY_TYPE.OtherPlayerCharacter, characterUuid);
				}
				// Init data is applied before the join record is built, and that record reads
				// UserID, CharacterName and AvatarCode from this object.
				sync.ReceiveInitData(data);

				// 入室ユーザー情報を追加
				if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistJoinUser(characterUuid))
				{
					RoomUserinfo userJoinInfo = new RoomUserinfo();
					userJoinInfo.isOwner = false;
					userJoinInfo.isInternalUser = false;
					userJoinInfo.characterId = (int)sync.UserID;
					userJoinInfo.name = sync.CharacterName;
					userJoinInfo.gender = "";
					userJoinInfo.profile = "";
					userJoinInfo.userIcon = "";
					userJoinInfo.characterUuid = characterUuid;
					userJoinInfo.avatarBinaryCode = sync.AvatarCode;
					userJoinInfo.isBlocked = false;
					userJoinInfo.isOnline = true;
					userJoinInfo.isOfficial = false;
					SingletonMonoBehaviour<RoomInfoManager>.Instance.AddJoinUser(userJoinInfo);

					RoomManager.UpdateNearCastRange();

					StartCoroutine(ShareContentManager.Instance.OnOthereUserJoin(ShareContentManager.ShareType.Broad, userJoinInfo.characterUuid));
				}

				// NamePlateの生成が終わっていない場合は、一時人数を補正するためカウントして再表示
				SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(characterUuid);

				// Counts completed player queries on the own avatar; the count is skipped while
				// the own avatar is not yet created.
				if (SelfAvatar != null)
				{
					SelfAvatar.entityQueryCounter++;
				}
			}
			else if(et == 2)
			{
				// ギミック
				IW_GimmickSynchronize sync = IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
				if(sync == null)
				{
					if(uuid > 0)
					{
						// タグ
						sync = IW_GimmickSynchronize.GetSynchronizeByUUID(uuid);
						if (sync)
						{
							sync.EntityID = server_eid;
						}
						else
						{
							// An unmatched UUID returns with the type already recorded as 2, so
							// later updates for this ID go to the gimmick branch of EntityUpdate
							// and find no component there.
							return;
						}
					}
					else
					{
						// ギミック一時生成
						IW_BridgeGimmick.instance.ReceiveCreateObject(server_eid, holder_eid, data);
						return;
					}
				}
				SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RecieveSynchronizeInitData(sync, data);
				EntityHolder(server_eid, holder_eid);
			}
		}

		/// <summary>
		/// サーバから情報の受信
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="offset"></param>
		/// <param name="data"></param>
		private void EntityUpdate(ulong server_eid, ushort offset, byte[] data)
		{
			// For a known ID, an update is dispatched by its recorded type. If the avatar object
			// or gimmick component is not found, the data is dropped without a new query, because
			// the ID is already in entityType.
			if(entityType.ContainsKey(server_eid))
			{
				int type = entityType[server_eid];
				if(type == 1)
				{
					if(syncObjects.ContainsKey(server_eid))
					{
						MunObjSync sync = syncObjects[server_eid];
						if(sync != null)
						{
                            sync.ReceiveData(offset, data);
						}
						return;
					}
				}
				else if(type == 2)
				{
					IW_GimmickSynchronize sync = IW_GimmickSynchronize.GetSynchronizeByEntityID(server_eid);
					if (sync != null)
					{
						SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.RecieveSynchronize(sync, offset, data);
						return;
					}
				}
			}
			else
			{
				// Example: the first update for an unseen entity 42 only calls QueryEntity(42) and
				// drops its data. After EntityQuery records 42 as type 1 and creates its object,
				// later updates reach that MunObjSync.
				if(server_eid == 0 || server_eid == IWClient.Instance.PlayerEntityID)
				{
					// 自分のサーバエンティティIDやEntityID=0 (サーバEntityID)は情報を受信するだけ
					netObj.ReceiveData(offset, data);
					return;
				}
				IWEntityQuery.QueryEntity(server_eid);
			}
		}

		private void SystemMessage(ushort type, byte[] data)
		{
			Debug.Log("System Message: " + type + " len: " + data.Length);
		}

		/// <summary>
		/// サーバから位置情報の受信
		/// </summary>
		/// <param name="server_eid"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		private void EntityPosition(ulong server_eid, int x, int y, int z)
		{
			// Server coordinates are integers in tenths of a unit: x=125, y=30, z=-40 decode to
			// (12.5, 3.0, -4.0). A downward ray that ignores the Delta_Player layer and triggers
			// then snaps the point to the first surface below. If nothing is hit, the decoded
			// height is kept.
			Vector3 pos = new Vector3((float)x / 10f, (float)y / 10f, (float)z / 10f);
			RaycastHit hit;
			int layerMask = ~(1 << LayerMask.NameToLayer("Delta_Player"));
			if (Physics.Raycast(pos, Vector3.down, out hit, float.MaxValue, layerMask, QueryTriggerInteraction.Ignore))
			{
				pos = hit.point;
			}

			// Entities with an object are moved directly. For the own avatar this value is
			// overwritten by the next Update, which follows MoveManager.
			if (syncObjects.ContainsKey(server_eid))
			{
                MunObjSync sync = syncObjects[server_eid];
				if (sync != null)
				{
                    sync.transform.position = pos;
				}
			}
			else if(server_eid != 0 && server_eid != IWClient.Instance.PlayerEntityID)
			{
				if (DistantSymbolManager.HasInstance)
				{
					DistantSymbolManager distantSymbolManager = DistantSymbolManager.Instance;
					if (!distantSymbolManager.HasSymbol(server_eid))
					{
						distantSymbolManager.CreateSymbol(server_eid, pos, Quaternion.identity, null, DistantSymbolManager.VEC3ZERO);
					}
					distantSymbolManager.SetSymbolPosition(server_eid, pos);

					if (noSyncObjectAvatars.ContainsKey(server_eid))
					{
						noSyncObjectAvatars[server_eid] = pos;
					}
					else
					{
						noSyncObjectAvatars.Add(server_eid, pos);
					}
				}
			}
		}

		/// <summary>
		/// A unicast is handled as an ordinary entity update keyed by the sender's entity ID, so
		/// the same routing and query rules apply.
		/// </summary>
		private void UnicastResult(ulong from_user_id, ulong from_entity_id, ushort offset, byte[] data)
		{
			Debug.Log("UnicastResult user: " + from_user_id + " entity: " + from_entity_id + " offset: " + offset + " len: " + data.Length);
			EntityUpdate(from_entity_id, offset, data);
		}

		/// <summary>
		/// Creation results are only forwarded to the gimmick bridge and are dropped when no bridge
		/// instance exists.
		/// </summary>
		private void EntityCreateResult(ulong server_eid, double create_time, ushort len)
		{
			Debug.Log("EntityCreateResult server_eid: " + server_eid + " create_time: " + create_time + " len: " + len);
			if (IW_BridgeGimmick.instance != null)
			{
				IW_BridgeGimmick.instance.CreateEntityResult(server_eid, create_time, len);
			}
		}

		/// <summary>
		/// サーバから削除の情報
		/// </summary>
		/// <param name="server_eid"></param>
		public void EntityRemove(ulong server_eid)
		{
			Debug.Log("EntityRemove: " + server_eid);

			// The symbol is destroyed whether or not the entity ever got an object.
			if (DistantSymbolManager.HasInstance)
			{
				DistantSymbolManager.Instance.DestroySymbol(server_eid);
			}

			if (syncObjects.ContainsKey(server_eid))
			{
				MunObjSync sync = syncObjects[server_eid];
				if(sync != null)
				{
					// Sharing is stopped while the object's CharacterID can still be read.
					SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.StopShareWebCam(sync.CharacterID);	// 配信中のカメラ画像を切る
					SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.StopShareMonitorScreen(sync.CharacterID);	// 配信中のモニター画面を切る
				}

                // A parent named "Normerel_ScaleAbsorber" is destroyed along with the avatar so no
                // empty wrapper stays in the scene.
                if (sync != null && sync.gameObject)
				{
                    if (sync.transform.parent != null && sync.transform.parent.gameObject.name == "Normerel_ScaleAbsorber")
                        Destroy(sync.transform.parent.gameObject);

					if (ShareContentManager.HasInstance)
					{
						StartCoroutine(ShareContentManager.Instance.OnOthereUserLeave(sync.CharacterID));
					}

					//ユーザーが抜けたらボイスチャットの共有情報を削除する
					SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.RemoveVoiceChatInfo(sync.CharacterID);

					// プロフィール画像を保持していた場合は削除
					SingletonMonoBehaviour<FacePictureLoader>.Instance.Remove(sync.CharacterID);

					// ダミーアバター管理から削除
					SingletonMonoBehaviour<OtherAvatarManager>.Instance.RemoveLoadOtherPlayer(sync.CharacterID);

					// チャットウインドウに設定されているWebカメラやデフォルトアバター画像情報を削除(広域チャットウィンドウは除く)
					SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(sync.CharacterID, false);

					// 各管理クラスで保持しているグローバル座標を削除する
					SingletonMonoBehaviour<UIViewAndHideManager>.Instance.DeleteNamePlateDict(sync.CharacterID);

					// デフォルトアバターのタイムスタンプを削除する
					if (sync.IsParallelStaff())
					{
						SingletonMonoBehaviour<DefaultAvatarCache>.Instance.SetDefaultAvatarLastUpdateTimeCache(sync.CharacterID, 0);
					}

					//お掃除
					Destroy(sync.gameObject);
				}
				// The entry is removed even when its stored value is null.
				syncObjects.Remove(server_eid);

				//入室ユーザー情報を削除
				if (sync != null)
				{
					SingletonMonoBehaviour<RoomInfoManager>.Instance.DeleteJoinUser(sync.CharacterID);
				}
				RoomManager.UpdateNearCastRange();

				//削除
				if (sync != null)
				{
					SingletonMonoBehaviour<PrivateTextChatManager>.Instance.RemoveArea(sync.CharacterID);
					SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(sync.CharacterID);
				}
			}
			else
			{
				// オブジェクトの削除 (生成したオブジェクトが記録されていないので総当りで削除)
				IW_GimmickSynchronize[] syncs = GameObject.FindObjectsOfType<IW_GimmickSynchronize>();
				if (syncs != null)
				{
					foreach (IW_GimmickSynchronize sync in syncs)
					{
						if (sync.EntityID == server_eid && sync && sync.gameObject)
						{
							if (sync.gameObject.TryGetComponent<IW_DynamicCreateObjectBase>(out var script))
							{
								script.CallDeleteDelegate();
							}
							Destroy(sync.gameObject);
						}
					}
				}
			}
			// Both branches end by telling IWEntityQuery and forgetting the type, so a later
			// message for this ID starts a fresh query.
			IWEntityQuery.EntityRemove(server_eid);
			entityType.Remove(server_eid);
		}

		/// <summary>
		/// Runs on disconnect. Every tracked avatar, including the own one, is destroyed and all
		/// maps are cleared. The netObj field stays assigned, but once Unity destroys the object
		/// its boolean test is false, so Update stops moving it and the next CreateVcObj builds a
		/// new avatar.
		/// </summary>
		private void EntityClear()
		{
			foreach (MunObjSync sync in syncObjects.Values)
			{
				if (sync && sync.gameObject)
				{
					Destroy(sync.gameObject);
				}
			}
			syncObjects.Clear();
			entityType.Clear();

			currentGimmickList.Clear();

			IWEntityQuery.Clear();

			if (OtherAvatarManager.Instance.OtherList != null)
	        {
				OtherAvatarManager.Instance.OtherList.UserDic.Clear();
			}

			noSyncObjectAvatars.Clear();

			SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.ReleaseMicFromNetworkDisconnection();//ボイスチャットの接続も切断されてしまい退管区画が分からなくるので先に呼んでおく

			if (AppConfig.StayConnectedToPrivateVoiceChat && RoomManager.NowRequestJoin()) //隣部屋に入った時はプライベートボイスチャットを切らない項目がonの時はジャンプするのでプライベートボイスチャットを維持する
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.DisconnectForMoveBetweenAreas();
			else
				SingletonMonoBehaviour<MMVVServiceManager>.Instance.Logout();
		}

		/// <summary>
		/// 近いクライアントオブジェクトに送る
		/// </summary>
		private void ClientNearcast(MunObjSync sync, ushort offset, float pf, byte[] data, bool update_pos, bool broadcast)
		{
			// With update_pos the own transform travels with the payload through
			// EntityNearcastPosition; otherwise only the payload is sent.
			if(update_pos)
			{
				IWClient.Instance.EntityNearcastPosition(sync.EntityID, sync.transform, offset, pf, data, broadcast);
			}
			else
			{
				IWClient.Instance.EntityNearcast(sync.EntityID, offset, pf, data, broadcast);
			}
		}

		/// <summary>
		/// Forwards a user-addressed message from MunObjSync to the client unchanged.
		/// </summary>
		private void ClientUserUnicase(ulong userID, ushort offset, byte[] data)
		{
			IWClient.Instance.UserUnicast(userID, offset, data);
		}

		/// <summary>
		/// Does nothing until the own avatar exists.
		/// </summary>
		private void Update()
		{
			if(netObj)
			{
				// アバター位置 X,Z アバター足元 Y 足元+0.1m
				Vector3 pos = MoveManager.Instance.AvatarPosTransform.position;
				pos.y += MoveManager.Instance.Height;
				netObj.transform.position = pos;
				netObj.transform.rotation = MoveManager.Instance.AvatarPosTransform.rotation;

				// ギミックの取得範囲
				IW_GimmickSynchronize.SyncList.ForEach(s =>
				{
					if (s != null)
					{
						if (IWClient.ComputeNearcastDistance(netObj.transform.position, s.transform.position) < IWClient.FarDistance)
						{
							if (s.EntityID > 0)
							{
								IWEntityQuery.InsideNearcast(s.EntityID);
							}
							else
							{
								IWEntityQuery.QueryEntity(s);
							}
						}
						else
						{
							if (s.EntityID > 0)
							{
								IWEntityQuery.EntityLost(s.EntityID);
							}
						}
					}
				});

				// 非同期オブジェクトを作るか判定する
				noSyncObjectAvatarsCheckTimer_ -= Time.deltaTime;
				if (noSyncObjectAvatarsCheckTimer_ <= 0)
				{
					noSyncObjectAvatarsCheckTimer_ = NoSyncObjectAvatarsCheckTime;
					if (noSyncObjectAvatars.Count > 0)
					{
						List<ulong> removeUserIds = new List<ulong>();
						foreach (KeyValuePair<ulong, Vector3> kvp in noSyncObjectAvatars)
						{
							ulong server_eid = kvp.Key;
							// 非同期オブジェクトが作られていない?
							if (!syncObjects.ContainsKey(server_eid))
							{
								Vector3 avatarPos = kvp.Value;
								// 取得範囲にいる?
								if (IWClient.ComputeNearcastDistance(netObj.transform.position, avatarPos) < IWClient.FarDistance)
								{
									if (DistantSymbolManager.HasInstance)
									{
										DistantSymbolManager.Instance.DestroySymbol(server_eid);
									}
									removeUserIds.Add(server_eid);
								}
							}
							else
							{
								removeUserIds.Add(server_eid);
							}
						}

						// 作られたのでリストから外す
						foreach (ulong server_eid in removeUserIds)
						{
							noSyncObjectAvatars.Remove(server_eid);
						}
					}
				}

				// 対象スクリプトを変える
				AddGroundUpdateObjectIndex();
			}
		}

		/// <summary>
		/// 自分を削除
		/// </summary>
		public void DeleteVcObj()
		{
			// Removing the entry and nulling netObj makes every RpcSend wrapper below a no-op
			// until CreateVcObj runs again.
			if(netObj)
			{
				syncObjects.Remove(netObj.EntityID);
				Destroy(netObj.gameObject);
				netObj = null;
			}
		}

		/// <summary>
		/// 自分のアバターを生成
		/// </summary>
		public void CreateVcObj(bool reconnect = false)
		{
			ActionLogger.Message("CreateVcObj() : Start");
			// Reentry path: the kept object is removed from syncObjects under its old ID and given
			// the current PlayerEntityID. No placement or RpcSend happens in this branch.
			if (netObj)
			{
				ActionLogger.Message("CreateVcObj() : 1-1-1");
				// アバター変更時のみ200MBの確保交渉に毎回通すため、再入室時は再確保を行わない
				// アバターはuuidベースで保持しているため、親の再セットアップを行い、以前保持していたentityIdと本来のentityIdが違う端物データが残っていた場合この時上書きする
				var sync = netObj.GetComponent<MunObjSync>();
				syncObjects.Remove(sync.EntityID);
				sync.EntityID = IWClient.Instance.PlayerEntityID;

				ActionLogger.Message("CreateVcObj() : 1-1-2");
			}
			else
			{
				ActionLogger.Message("CreateVcObj() : 1-2-1");
				netObj = CreateAvatarObject(IWClient.Instance.PlayerEntityID, MunObjSync.ENTITY_TYPE.MyPlayerCharacter);

				// ワープ
				var move = MoveManager.Instance;
				// First placement is sent as a teleport, not riding, with broadcast on.
				SetStandardPos(move.MovePos.transform, move.NetworkHeight, MunObjSync.MoveType.Teleport, false, true);
				netObj.RpcSend_CharacterInfo(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid.ToString(), UserInfoManager.Instance.myProfileData.accountName, UserInfoManager.Instance.myProfileData.accountComment, UserInfoManager.Instance.UserInfo.LoginInfo.characterId);// アバターのみ生成されて情報が流れてこないユーザーがいると嫌なので自分が入ったら情報を通知
				netObj.RpcSend_MicIcon(MMVVServiceManager.Instance.GetMicIsMute());//ミュート状態も送る
				netObj.RpcSend_CamIcon(!ImageDistributionServiceManager.Instance.IsChatWebCamEnabled());//カメラ ON/OFF状態も送る
				netObj.RpcSend_MovelrInputInfo((int)AppConfig.Instance.lrInputOperation);//左右移動の操作方法の情報を送る
				netObj.RpcSend_OnChair(MoveManager.Instance.OnChair);//椅子に座ってるか情報を送る
				netObj.CharacterID = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid.ToString();

				// モーションの後で送ると強制モーションの判定に留まるので先に送る
				if (AppConfig.DefaultAvatarEnabled)
				{
					netObj.RpcSend_DefaultAvatarLastUpdateTime(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid, DefaultAvatarCache.Instance.LoadMyCusutomAvatarLastUpdateTime());
				}

				UserInfoManager.Instance.SendVoiceChatState(netObj);
				UserInfoManager.Instance.communicator.SendCommunicationHeart(netObj);

				// 自製の顔画像を送信する
				FacePictureLoader.Instance.Request(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);

				// 自分のアバター配置の反映
				string binaryCode = "";
				int binaryVersion = -1;
				string materialFileUrl = "";
				string faceIconVersion = UserInfoManager.Instance.myProfileData.faceIconVersion;
				if(avatarInfo != null)
				{
					// プロフィールの画像情報がある場合は生成
					binaryCode = avatarInfo.binaryCode;
					binaryVersion = avatarInfo.binaryVersion;
				}
				if (!string.IsNullOrEmpty(binaryCode) || !string.IsNullOrEmpty(materialFileUrl))
				{
					// プロフィールの画像情報がある場合は生成
					netObj.RpcSend_CharacterCreate(binaryVersion, binaryCode, "", 0, faceIconVersion);
				}
				else
				{
					//アバター生成したら報告して代理アバターを消してもらう
					netObj.RpcSend_DefaultAvatarChanged(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid);
				}

				// PlayerコリジョンはfalseにしてIKだけ有効にする。IK判定用のコリジョンは別で用意してあるので。
				Collider c = netObj.gameObject.GetComponent<Collider>();
				if (c != null)
				{
					c.enabled = false;
				}

				//再接続でない場合、RTログを消す
				var login_info = UserInfoManager.Instance?.UserInfo?.LoginInfo;
				// Room and private logs are cleared and reloaded only on a fresh entry; a
				// reconnect keeps them.
				if(!reconnect)
				{
					RTLogManager.Instance.Clear(RTLogType.Room);
					RTLogManager.Instance.Clear(RTLogType.Private);
					SingletonMonoBehaviour<RTLogLogger>.Instance.LoadNowEventAreaLog();
					SingletonMonoBehaviour<RTPrivateLogLogger>.Instance.LoadNowEventAreaPrivateLog();
				}

				ActionLogger.Message("CreateVcObj() : 1-2-2");
			}
			ActionLogger.Message("CreateVcObj() : End");
		}

		/// <summary>
		/// Instantiates the "Mun/munobj vc" prefab at the origin and registers it in syncObjects
		/// before any setup. Dictionary.Add throws on an existing key, which is why EntityQuery
		/// checks ContainsKey first.
		/// </summary>
		private MunObjSync CreateAvatarObject(ulong entityID, MunObjSync.ENTITY_TYPE entityType, string characterUuid = null)
		{
			var g = Instantiate(Resources.Load("Mun/munobj vc"), Vector3.zero, Quaternion.identity) as GameObject;
			var sync = g.GetComponent<MunObjSync>();
			sync.EntityID = entityID;
			sync.EntityType = entityType;
			syncObjects.Add(entityID, sync);

			if (entityType == MunObjSync.ENTITY_TYPE.OtherPlayerCharacter)
			{
				//他人のアバターの場合
				g.transform.parent = OtherAvatarManager.Instance.OtherList.transform;
				var otherPlayer = g.GetComponent<OtherPlayer>();
				if (!otherPlayer)
				{
					otherPlayer = g.gameObject.AddComponent<OtherPlayer>();
				}
				OtherAvatarManager.Instance.AddLoadOtherPlayer(characterUuid, otherPlayer);

				if (otherPlayer.DummyAvatarActive()) // ダミーアバターが生成される場合.生成されず後で生成される場合あるので、ダミーアバター側で処理する.
				{
					sync.SetNamePlateActive(AppConfig.Instance.showOtherNamePlate, true);
				}
			}
			else
			{
				//自分の場合
				sync.SetPlayerNamePlateDataInfo();
				sync.SetNamePlateActive(AppConfig.Instance.showPlayerNamePlate, true);
			}

			return sync;
		}

		/// <summary>
		/// ユーザーの見た目を設定
		/// </summary>
		public int SetMyAvatarInfo(AvatarInfo info)
		{
			// Return codes: 0 means sent, 1 means the value is == to the stored one, and 2 means
			// there is no own avatar. The info is stored even when netObj is missing: calling this
			// before CreateVcObj returns 2, and CreateVcObj later sends the stored code.
			var samefile = avatarInfo == info;
			if (!samefile)
			{
				avatarInfo = info;
			}
			var resultcode = 0;
			if (netObj)
			{
				if (!samefile)
				{
					netObj.ResetSyncObject();
					string faceIconVersion = UserInfoManager.Instance.myProfileData.faceIconVersion;
					netObj.RpcSend_CharacterCreate(info.binaryVersion, info.binaryCode, "", 0, faceIconVersion);
					//アバターが変更されたので再生成をお知らせ
				} else
					resultcode = 1;
			} else
				resultcode = 2;
			switch (resultcode)
			{
				case 1:
					Debug.Log("Same avatar already set.");
					break;
				case 2:
					Debug.Log("Not found self-synchronization object.");
					break;
			}
			return resultcode;
		}

		/// <summary>
		/// デフォルトアバターに変更したらお知らせ
		/// </summary>
		/// <param name="character_uuid"></param>
		public void NotifyMyDefaultAvatarChanged(string character_uuid)
		{
			// Clears avatarInfo so a later CreateVcObj sends the default-avatar notice instead of
			// a character-create message.
			if (netObj is null)
				return;

			avatarInfo = null;
			netObj.ResetSyncObject();
			netObj.RpcSend_DefaultAvatarChanged(character_uuid);
		}

		/// <summary>
		/// 自分の同期オブジェクトを取得
		/// </summary>
		public MunObjSync GetMyMunObjSync()
		{
			// Returns the own sync only when its EntityType is MyPlayerCharacter; otherwise it
			// returns null.
			if (netObj)
			{
				var sync = netObj.GetComponent<MunObjSync>();
				if (sync && sync.EntityType == MunObjSync.ENTITY_TYPE.MyPlayerCharacter)
					return sync;
			}
			return null;
		}

		/// <summary>
		/// 自分の位置情報を更新
		/// </summary>
		public void SetStandardPos(Transform avatarPos, float avatarHeight, MunObjSync.MoveType moveType = MunObjSync.MoveType.Walk, bool isRideOn = false, bool isBroadcast = false)
		{
			// Like every wrapper below, this silently drops the call while the own avatar does not
			// exist.
			if (!netObj)
				return;  /** 暫定：自分のrtobjが生成できてない場合は同期処理行わない → MRSが生成遅延 */

			netObj.RpcSend_TransformSync(avatarPos, avatarHeight, moveType, isRideOn, isBroadcast);
		}

		/// <summary>
		/// 親のローカルモードに入った事を伝える
		/// </summary>
		public void SendLocalMode(Transform avatarPos, bool isRun, bool isRideOn, uint serialId, bool isBroadcast = false)
		{
			if (!netObj)
				return;

			// While riding, the pose is sent relative to the parent (local position and rotation);
			// otherwise world values are sent.
			netObj.RpcSend_ParentInfoSync(serialId, isRideOn == true ? avatarPos.localPosition : avatarPos.position
										, isRideOn == true ? avatarPos.localRotation : avatarPos.rotation, isRun, isRideOn, isBroadcast);
		}

		/// <summary>
		/// 自分のIK情報を更新
		/// </summary>
		public void SetStandardIK(Transform cameraTrans, Transform leftHand, Transform rightHand, bool ikSync, bool forceSendCamera, Transform leftFoot = null,Transform rightFoot = null)
		{
			if (!netObj)
				return;

			// The feet are passed before the flags here, unlike this method's parameter order.
			netObj.RpcSend_IKSync(cameraTrans, leftHand, rightHand, leftFoot,rightFoot, ikSync, forceSendCamera);
		}

		/// <summary>
		/// 自分のアニメーションを更新
		/// </summary>
		public void SetEmoteMotion(int emoteId)
		{
			if (netObj)
			{
				netObj.RpcSend_EmoteMotion(emoteId);
			}
		}

		/// <summary>
		/// 自分のアニメーションを更新
		/// </summary>
		public void SetMoitonParams(AnimationParameter[] parameters, object[] values)
		{
			if (netObj)
			{
				netObj.RpcSend_MotionParams(parameters, values);
			}
		}

		/// <summary>
		/// 自分のエモートを更新
		/// </summary>
		public void SetStandardEmote(int effect_id, float dead_time, Transform effect, int anim_state_hash = 0)
		{
			if (netObj)
			{
				netObj.RpcSend_EmoteAction(effect_id, dead_time, effect, anim_state_hash);
			}
		}

		/// <summary>
		/// エモートを更新
		/// </summary>
		public void SetStandardTipEffect(int item_id, string use_character_id, string target_character_id,
									Vector3 use_character_pos, Vector3 target_character_pos)
		{
			if (netObj)
			{
				netObj.RpcSend_TipEffect(item_id, use_character_id, target_character_id, use_character_pos, target_character_pos);
			}
		}

		/// <summary>
		/// 自分のマイクミュートアイコンを更新
		/// </summary>
		public void SetStandardMicIcon(bool micmute)
		{
			if (netObj)
			{
				netObj.RpcSend_MicIcon(micmute);
			}
		}

		/// <summary>
		/// AR表示できるアバターかの設定
		/// </summary>
		public void IsARSync(bool sync)
		{
			if (netObj)
			{
				netObj.RpcSend_VRMIsSync(sync);
			}
		}

		/// <summary>
		/// ジャンプ開始時のアバターワールド座標を送る
		/// </summary>
		public void SetJumpInfo(Vector3 _jumpStartPos)
		{
			if (netObj)
			{
				netObj.RpcSend_JumpInfo(_jumpStartPos);
			}
		}

		/// <summary>
		/// 自分の移動速度の値(0.5～2.0倍)を送信する
		/// </summary>
		/// <param name="rate"></param>
		public void SetMoveSpeedRate(float rate)
		{
			if (netObj)
			{
				// The rate is passed through unchanged; no range is enforced here.
				netObj.RpcSend_MoveSpeedRate(rate);
			}
		}
		
		/// <summary>
		/// 左右移動の操作方法を送信する
		/// </summary>
		/// <param name="type"></param>
		public void SetMovelrInputInfo(int type)
		{
			if (netObj)
			{
				netObj.RpcSend_MovelrInputInfo(type);
			}
		}
		
		/// <summary>
		/// 椅子に乗ったフラグを送信する
		/// </summary>
		/// <param name="onChair"></param>
		public void SetOnChairFlag(bool onChair)
		{
			if (netObj)
			{
				netObj.RpcSend_OnChair(onChair);
			}
		}

		/// <summary>
		/// Skips the first 303 bytes of the init data. UuidAnalysis recognizes only offset 303 and
		/// returns an empty string for any other.
		/// </summary>
		private string GetUserUuid(byte[] data)
		{
			const ushort OFS_CHARACTER_UUID = 303;
			// GetCharacterUuid 以外の解析はまだ行わない。
			byte[] userData = data.Skip(OFS_CHARACTER_UUID).ToArray();
			string characterUuid = UuidAnalysis(OFS_CHARACTER_UUID, userData);
			return characterUuid;
		}

		private string UuidAnalysis(ushort offset, byte[] data)
		{
			if (offset == 303)
			{
				return GetCharacterUuid(data, 0);
			}
			return "";
		}

		private string GetCharacterUuid(byte[] _data, uint ofs)
		{
			string characterUuid = "";
			string accountName = "";
			// Each field advances ofs by 64, so accountName is read from byte 64 of the sliced
			// array, which is byte 367 of the original data; only characterUuid is returned.
			MrsGen.get_str(_data, ofs, ref characterUuid, 64);
			ofs += 64;
			MrsGen.get_str(_data, ofs, ref accountName, 64);
			ofs += 64;

			// characterUuid と accountName を返して結果を処理すると 3 つのバリューを使ってしまうので
			// 返り値は 1 つだけに抑える
			return characterUuid;

		}

		private void AddRealtimeLog(ulong server_eid, ushort offset, byte[] data, float delaytime = 0)
		{
			// Logging runs in a coroutine on this component, so it stops if this object is
			// destroyed.
			StartCoroutine(CoAddRealtimeLog(server_eid, offset, data, delaytime));
		}

		private IEnumerator CoAddRealtimeLog(ulong server_eid, ushort offset, byte[] data, float delaytime = 0)
		{
			// フリーズ対策
			yield return new WaitForSeconds(delaytime);

			// After the delay, the entry is logged only if the entity is still known. A null
			// stored object gives user ID 0 and an empty character ID, and the log type is always
			// Room.
			if (entityType.ContainsKey(server_eid) && syncObjects.ContainsKey(server_eid))
			{
				MunObjSync sync = syncObjects[server_eid];
				RTLogType logtype = RTLogType.Room;

				var log = new RTLogData(0, server_eid, entityType[server_eid], sync != null ? (ulong)sync.UserID : 0, sync != null ? sync.CharacterID : string.Empty, string.Empty, offset, data);
				RTLogManager.Instance.Add(logtype, log);
			}
		}

		// MRSの命令を使わないフリーチャットを受信した
		void OnTextChat(ulong userID, ClientReceiver.ChannelType type, string msg)
		{
			// The sender is looked up by server user ID; when no other avatar matches, the message
			// is given to the own avatar.
			MunObjSync munObjSync = OtherAvatarManager.Instance.GetAvatarObjectSeverID(userID);

			if (munObjSync)
			{
				// 他ユーザー
				munObjSync.Recv_ChatText(userID, type, msg);
			}
			else
			{
				// 自分に送られて来た(デバッグ用)
				SelfAvatar.Recv_ChatText(userID, type, msg);
			}
		}

		/// <summary>
		/// 地面判定更新スクリプトを変更する
		/// </summary>
		private void AddGroundUpdateObjectIndex()
		{
			// Example: with 3 tracked objects and the index at 2, (2 + 1) % 3 gives 0, so the
			// target wraps to the first entry; an empty map resets the index to 0.
			if (syncObjects.Count > 0)
			{
				// 順番にリストから取り出す
				updateGroundObjectIndex = (updateGroundObjectIndex + 1) % syncObjects.Count;
			}
			else
			{
				updateGroundObjectIndex = 0;
			}

			// The target is picked from an array snapshot of the map, indexed in its enumeration
			// order.
			var cloneSyncObjects = syncObjects.ToArray();
			if(cloneSyncObjects != null && updateGroundObjectIndex < cloneSyncObjects.Length)
			{
				updateMunObjSync_ = cloneSyncObjects[updateGroundObjectIndex].Value;
			}
			else
			{
				updateMunObjSync_ = null;
			}
		}
		/// <summary>
		/// 地面判定更新対象のスクリプトか
		/// </summary>
		/// <param name="objSync"></param>
		/// <returns></returns>
		public bool IsGroundUpdateObject(MunObjSync objSync)
		{
			// A pending force flag is consumed here, so it yields exactly one extra check.
			if (objSync.onceForceaUpdateGround == true)
			{
				objSync.onceForceaUpdateGround = false;
				return true;
			}
			if (objSync == SelfAvatar || objSync.IsGrounded == false)
			{
				// 自分と地面から浮き上がっている場合は常に判定を行う
				return true;
			}
			// Example: with the own avatar plus four others tracked (5 entries), a grounded other
			// avatar is the selected target on one frame in five.
			if (updateMunObjSync_ != null && updateMunObjSync_ == objSync)
			{
				return true;
			}
			return false;
		}
	}
}
