/*
 * Loads face pictures for avatars in the current world one at a time, preferring the local player
 * and then the nearest other player. Request records an avatar and queues it. Once WorldJoinSetUp
 * has set entered_ and the request timer allows, Update picks one queued entry and serves it from
 * a PNG disk cache keyed by character uuid and icon version, or else starts a ThumbnailManager
 * download and polls until that request is gone. On success the picture is shown, the name plate
 * state is reapplied and the PNG is cached. Setup creates the persistent singleton object.
 */
using Delta.Core.Resource;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Network.Thumbnail;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Avatar.Default
{
	public class FacePictureLoader
		: SingletonMonoBehaviour<FacePictureLoader>
	{
		/// <summary>
		/// Per-avatar record shared by the lookup table and the queue; state moves None → Loading
		/// (download started) → Loaded, and falls back to None when a download is refused, the
		/// avatar is gone at completion, or the icon version becomes empty.
		/// </summary>
		public class FacePictureInfo
		{
			public enum State
			{
				None,
				Loading,
				Loaded
			}

			public bool isSelfPlayer;
			public State state;
			public string character_uuid = null;
			public bool isLoaded = false;
			/// <summary>
			/// Filled by IsUseEnabled from the avatar's sync object, so it stays null until that
			/// check has passed.
			/// </summary>
			public Image facePicture = null;
			public string faceIconVersion = null;
		}
		/// <summary>
		/// Every avatar seen by Request with a nonempty version, keyed by character uuid; entries
		/// leave only through Remove, WorldJoinSetUp or WorldLeave.
		/// </summary>
		private Dictionary<string, FacePictureInfo> facePictureInfos_ = new Dictionary<string, FacePictureInfo>();
		/// <summary>
		/// Pending entries; the same object can sit both here and in facePictureInfos_, and Request
		/// looks up the uuid before re-queuing a known entry.
		/// </summary>
		private List<FacePictureInfo> requestFacePictureInfos_ = new List<FacePictureInfo>();
		private bool entered_ = false;

		/// <summary>
		/// The entry whose download is in flight; while it is set, Update starts nothing else, so
		/// at most one download runs at a time.
		/// </summary>
		private FacePictureInfo currentFacePictureInfo_ = null;
		private string cachePath_ = null;

		/// <summary>
		/// Spaces out download starts: it is reset on world join and whenever an in-flight entry
		/// finishes or is refused, and Update waits StartRequestUpdateTimeSec (0.2 s) on it before
		/// doing any work.
		/// </summary>
		private TimeMeasurer startRequestTimeMeasurer_ = new TimeMeasurer(false);
		private const float StartRequestUpdateTimeSec = 0.2f;

		public string cachePath
		{
			get { return cachePath_; }
		}

		void Start()
		{
			// Cache files are named <persistentDataPath>/FacePicture/<uuid>_<version>.png; the
			// trailing slash is needed because SaveCache and LoadCache append the file name
			// directly.
			cachePath_ = Application.persistentDataPath + "/FacePicture/";
			CreateCacheDirectory();

		}
		void Update()
		{
			// Nothing runs before WorldJoinSetUp or after WorldLeave.
			if (!entered_)
			{
				return;
			}
			if (!startRequestTimeMeasurer_.HasPassed(StartRequestUpdateTimeSec)) {
				
				return;
			}
			if (currentFacePictureInfo_ == null && requestFacePictureInfos_ != null)
			{
				while (requestFacePictureInfos_.Count > 0)
				{
					FacePictureInfo nearestInfo = null;
					float nearestDistance = Single.MaxValue;

					// A self-player entry wins at once; others are compared by distance, and
					// entries whose avatar is not found are skipped but stay queued.
					foreach (FacePictureInfo info in requestFacePictureInfos_)
					{
						if(info.isSelfPlayer)
						{
							nearestInfo = info;
							break;
						}

						OtherPlayer avatarObject = OtherAvatarManager.Instance.GetAvatarObject(info.character_uuid);
						if (avatarObject != null && nearestDistance > avatarObject.distance)
						{
							nearestDistance = avatarObject.distance;
							nearestInfo = info;
						}
					}
					if (nearestInfo != null)
					{
						// IsUseEnabled also assigns facePicture; entries that fail it are dropped
						// and the while loop tries the next candidate.
						if (IsUseEnabled(nearestInfo))
						{
							// A cache hit is shown at once and dequeued; if the sync object is
							// gone, the entry is still dequeued but never becomes Loaded.
							if (LoadCache(nearestInfo.facePicture, nearestInfo.character_uuid, nearestInfo.faceIconVersion))
							{
								MunObjSync syncObj = GetSyncObj(nearestInfo.character_uuid);
								if(syncObj != null)
								{
									// Name PlateのアクティブをLoad前の状態に戻す
									var isNamePlateActive = syncObj.IsNamePlateActive();
									nearestInfo.state = FacePictureLoader.FacePictureInfo.State.Loaded;
									nearestInfo.facePicture.gameObject.SetActive(true);
									syncObj.SetNamePlateActive(isNamePlateActive, true);
								}

								requestFacePictureInfos_.Remove(nearestInfo);
							}
							else
							{
								currentFacePictureInfo_ = nearestInfo;

								StartRequest(currentFacePictureInfo_);

							}
							// Either outcome ends the loop, so each Update serves at most one
							// cached picture or starts one download.
							break;
						}
						else
						{
							requestFacePictureInfos_.Remove(nearestInfo);
						}
					}
					else
					{
						// No queued entry has a live avatar, so the rest wait for a later frame.
						break;
					}
				}
			}
			if (currentFacePictureInfo_ != null)
			{
				// None here means ThumbnailManager refused the request in StartRequest; the entry
				// is dropped and the timer restarted.
				if (currentFacePictureInfo_.state == FacePictureLoader.FacePictureInfo.State.None)
				{
					requestFacePictureInfos_.Remove(currentFacePictureInfo_);
					currentFacePictureInfo_ = null;
					startRequestTimeMeasurer_.Reset();
					return;
				}

				if (currentFacePictureInfo_.state == FacePictureLoader.FacePictureInfo.State.Loading)
				{
					// Completion is inferred from ThumbnailManager no longer holding a User
					// request for this uuid; until then the entry stays Loading and is checked
					// again on later frames.
					bool isContainsRequest = ThumbnailManager.Instance.IsExistRequestInfo(ThumbnailManager.DownloadType.User, currentFacePictureInfo_.character_uuid);
					if (!isContainsRequest)
					{
						MunObjSync syncObj = GetSyncObj(currentFacePictureInfo_.character_uuid);
						if(syncObj != null)
						{
							// Name PlateのアクティブをLoad前の状態に戻す
							var isNamePlateActive = syncObj.IsNamePlateActive();
							currentFacePictureInfo_.state = FacePictureLoader.FacePictureInfo.State.Loaded;
							currentFacePictureInfo_.facePicture.gameObject.SetActive(true);
							syncObj.SetNamePlateActive(isNamePlateActive, true);
							// Saving after display lets a later request with the same icon version
							// be served by LoadCache instead of a download.
							SaveCache(currentFacePictureInfo_.facePicture, currentFacePictureInfo_.character_uuid, currentFacePictureInfo_.faceIconVersion);
						}
						else
						{
							// The avatar left before completion, so the entry reverts to None and
							// a later Request can queue it again.
							currentFacePictureInfo_.state = FacePictureLoader.FacePictureInfo.State.None;
						}
						requestFacePictureInfos_.Remove(currentFacePictureInfo_);
						currentFacePictureInfo_ = null;
						startRequestTimeMeasurer_.Reset();
					}
				}
			}

		}
        /// <summary>
        /// Must be called on entering a world; it clears all tracking and resets the timer, so the
        /// first start waits 0.2 s.
        /// </summary>
        public void WorldJoinSetUp()
		{
			entered_ = true;
			requestFacePictureInfos_.Clear();
			facePictureInfos_.Clear();
			currentFacePictureInfo_ = null;
			startRequestTimeMeasurer_.Reset();
		}
		/// <summary>
		/// The timer is left as it is; WorldJoinSetUp resets it on the next join.
		/// </summary>
		public void WorldLeave()
		{
			entered_ = false;
			requestFacePictureInfos_.Clear();
			facePictureInfos_.Clear();
			currentFacePictureInfo_ = null;
		}

		/// <summary>
		/// Returns the local avatar when the uuid matches the logged-in character, otherwise
		/// another player's SyncObj, or null when no such avatar exists.
		/// </summary>
		private MunObjSync GetSyncObj(string character_uuid)
		{
            MunObjSync syncObj = null;
			if(UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid == character_uuid)
			{
				syncObj = NetworkPlayerManager.Instance.SelfAvatar;
            }
			else
			{
				OtherPlayer avatarObject = OtherAvatarManager.Instance.GetAvatarObject(character_uuid);
				if (avatarObject != null)
				{
					syncObj = avatarObject.SyncObj;
				}
			}
			return syncObj;
		}


		/// <summary>
		/// Ignored when the avatar has no sync object. With a nonempty version, a new uuid goes
		/// into both collections; a known one is re-queued only if its version changed or its state
		/// is None, and only if it is not already queued. E.g. a Loaded entry at version "3"
		/// requested with "4" is queued and fetched again.
		/// </summary>
		public void Request(string character_uuid)
		{
			MunObjSync syncObj = GetSyncObj(character_uuid);
			if(syncObj != null)
			{
				bool isSelfPlayer = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid == character_uuid;
				string faceIconVersion = isSelfPlayer ?
					UserInfoManager.Instance.myProfileData.faceIconVersion :
					syncObj.faceIconVersion;
				if (!string.IsNullOrEmpty(faceIconVersion))
				{
					if(!facePictureInfos_.ContainsKey(character_uuid))
					{
						FacePictureInfo facePictureInfo = new FacePictureInfo();
						facePictureInfo.character_uuid = character_uuid;
						facePictureInfo.isSelfPlayer = isSelfPlayer;
						facePictureInfo.faceIconVersion = faceIconVersion;
						requestFacePictureInfos_.Add(facePictureInfo);
						facePictureInfos_.Add(facePictureInfo.character_uuid, facePictureInfo);
					}
					else
					{
						FacePictureInfo facePictureInfo = facePictureInfos_[character_uuid];
						if (facePictureInfo != null &&
							(facePictureInfo.faceIconVersion != faceIconVersion ||
							 facePictureInfo.state == FacePictureInfo.State.None) &&
						   requestFacePictureInfos_.Find(x => x.character_uuid == character_uuid) == null)
						{
							facePictureInfo.faceIconVersion = faceIconVersion;
							requestFacePictureInfos_.Add(facePictureInfo);                        
						}
					}
				}
				else
				{
					// An empty version clears and hides the picture and resets the state without
					// queuing anything.
					FacePictureInfo facePictureInfo = null;
					if(facePictureInfos_.ContainsKey(character_uuid))
					{
						facePictureInfo = facePictureInfos_[character_uuid];
					}

					if(facePictureInfo == null)
					{
						facePictureInfo = new FacePictureInfo();
						facePictureInfo.character_uuid = character_uuid;
						facePictureInfo.isSelfPlayer = isSelfPlayer;
						facePictureInfo.faceIconVersion = faceIconVersion;
					}

					if (IsUseEnabled(facePictureInfo))
					{
						facePictureInfo.facePicture.sprite = null;
						facePictureInfo.facePicture.gameObject.SetActive(false);
						facePictureInfo.state = FacePictureInfo.State.None;
					}
				}
			}
		}

		/// <summary>
		/// Clearing currentFacePictureInfo_ stops Update from polling the removed avatar; the
		/// ThumbnailManager reference tied to its picture is released before the entry is
		/// forgotten.
		/// </summary>
		public void Remove(string character_uuid)
		{
            if (currentFacePictureInfo_ != null && currentFacePictureInfo_.character_uuid == character_uuid)
            {
                currentFacePictureInfo_ = null;
            }

            FacePictureInfo requestFacePictureInfo = requestFacePictureInfos_.Find(x => x.character_uuid == character_uuid);
			if(requestFacePictureInfo != null)
			{
				requestFacePictureInfos_.Remove(requestFacePictureInfo);
			}
			if(facePictureInfos_.ContainsKey(character_uuid))
			{
				FacePictureInfo facePictureInfo = facePictureInfos_[character_uuid];
				ThumbnailManager.Instance.RemoveReference(character_uuid, facePictureInfo.facePicture);

				facePictureInfos_.Remove(character_uuid);
			}
		}
		/// <summary>
		/// True only for a tracked entry in state Loaded; unknown uuids give false.
		/// </summary>
		public bool IsLoaded(string character_uuid)
		{
			if(facePictureInfos_.ContainsKey(character_uuid))
			{
				FacePictureInfo facePictureInfo = facePictureInfos_[character_uuid];
				if(facePictureInfo != null && facePictureInfo.state == FacePictureInfo.State.Loaded)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Needs the app-wide switch, the user's event info with isUseFacePicture set, and a live
		/// avatar exposing a face picture Image. As a side effect it stores that Image in
		/// info.facePicture, which the cache, download and display steps then use.
		/// </summary>
		public bool IsUseEnabled(FacePictureInfo info)
		{
			if (!AppConfig.FacePictureEnabled)
			{
				return false;
			}

			if(UserInfoManager.Instance.eventTicketInfo != null && UserInfoManager.Instance.eventTicketInfo.isUseFacePicture)
			{
				MunObjSync syncObj = GetSyncObj(info.character_uuid);
				if(syncObj != null)
				{
					info.facePicture = syncObj.GetFacePicture();
					if(info.facePicture != null)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Asks ThumbnailManager to unload its cache for this uuid before requesting; the result
		/// becomes Loading or None, which Update reads on later frames.
		/// </summary>
		private void StartRequest(FacePictureInfo info)
		{
			if (entered_)
			{
				ThumbnailManager.Instance.TryUnloadCache(info.character_uuid, true);

				bool isReqSuccess = ThumbnailManager.Instance.StartRequest(ThumbnailManager.DownloadType.User, info.character_uuid, info.facePicture, "user", false);
				if (isReqSuccess)
				{
					info.state = FacePictureInfo.State.Loading;
				}
				else
				{
					info.state = FacePictureInfo.State.None;
				}
			}
		}

		/// <summary>
		/// Writes only when the current version's file is missing; older files for the same uuid
		/// are deleted first, e.g. abc_3.png when saving abc_4.png.
		/// </summary>
		private void SaveCache(Image image, string character_uuid, string faceIconVersion)
		{
			string fileName = string.Format("{0}{1}_{2}.png", cachePath_, character_uuid, faceIconVersion);
			if(!File.Exists(fileName))
			{
				string searchString = string.Format("{0}_*.png", character_uuid);
                var dir = new DirectoryInfo(cachePath_);
                foreach (var file in dir.GetFiles(searchString))
                {
                    file.Delete();
                }

                byte[] raw_data = image.sprite.texture.EncodeToPNG();
				File.WriteAllBytes(fileName, raw_data);
			}
		}

		/// <summary>
		/// Returns false when no file exists for this exact uuid and version; otherwise decodes the
		/// PNG into a new texture, whose 2×2 size is replaced by LoadImage, and sets a full-size
		/// sprite with a bottom-left pivot.
		/// </summary>
		private bool LoadCache(Image image, string character_uuid, string faceIconVersion)
		{
			string fileName = string.Format("{0}{1}_{2}.png", cachePath_, character_uuid, faceIconVersion);
			if (File.Exists(fileName))
			{
				byte[] raw_data = File.ReadAllBytes(fileName);
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(raw_data);
				image.sprite = Sprite.Create(
					texture,
					new Rect(0f, 0f, texture.width, texture.height),
					Vector2.zero
				);
				return true;
			}
			return false;
		}

		private void CreateCacheDirectory()
		{
			if (!Directory.Exists(cachePath_))
			{
				Directory.CreateDirectory(cachePath_);
			}
		}

		/// <summary>
		/// Empties the cache directory, including subdirectories, but keeps the directory itself;
		/// cachePath_ is set in Start, so a call before that throws.
		/// </summary>
		public void CleanCache()
		{
			var dir = new DirectoryInfo(cachePath_);
			foreach (FileInfo file in dir.GetFiles())
			{
				file.Delete();
			}
			foreach (System.IO.DirectoryInfo subDir in dir.GetDirectories())
			{
				subDir.Delete(true);
			}
		}

		// FacePictureLoaderをロードします
		//Setup success pattern -> スクリプトが入っていないとき
		//Setup miss pattern -> スクリプトが入っているオブジェクトがあるとき
		static public bool Setup()
		{
			// DontDestroyOnLoad keeps the loader and its queues alive across scene loads; when an
			// instance already exists, nothing is created.
			if (!SingletonMonoBehaviour<FacePictureLoader>.HasInstance == true)
			{
				GameObject obj = new GameObject("FacePictureLoader");
				if (obj != null)
				{
					obj.AddComponent<FacePictureLoader>();
					DontDestroyOnLoad(obj);
					return true;//Success
				}
			}
			return false;//Miss
		}
	}

}
