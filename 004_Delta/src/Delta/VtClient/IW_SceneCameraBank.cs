/*
 * Keeps a registry of scene cameras and decides, each time LateExecute runs, which one camera
 * renders. Cameras with an IW_CameraParameter join a full list and, for ids 1–9, a bucket per id.
 * An id is chosen either by staff pressing Ctrl with a digit (the shortcut id) or by
 * EnteringFixedCameraArea (the area id), and the shortcut takes priority. The chosen id is
 * resolved to the first active camera in its bucket. LateExecute re-resolves that camera if it
 * went away. It then either enables that camera alone and turns the main camera off, or turns the
 * main camera back on and every scene camera off.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Component.SceneCamera;
using IwSdk.Component.Gimmick.Gadget;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Avatar;

namespace Delta.VtClient
{
    public class IW_SceneCameraBank : MonoBehaviour
    {
        /// <summary>
        /// Set by SetGimmickActiveCamera. It is only considered when no local id is selected and
        /// the caller allows gimmick cameras.
        /// </summary>
        private UnityEngine.Camera gimmickCamera_;
        /// <summary>
        /// Camera resolved from the currently selected id. It may be null when no active camera has
        /// that id.
        /// </summary>
        private UnityEngine.Camera localCamera_;

        /// <summary>
        /// 0 means none. Ctrl+digit sets it to 1–9 and Ctrl+0 sets it back to 0.
        /// </summary>
        private int shortcutCameraId_;
        /// <summary>
        /// Id of the fixed-camera area the player is in, or 0 outside any area.
        /// </summary>
        private int areaCameraId_;

        /// <summary>
        /// The shortcut id wins over the area id, e.g. shortcut 2 with area 5 gives 2, and shortcut
        /// 0 with area 5 gives 5. A result of 0 means no local selection.
        /// </summary>
        private int NowSelectedCamera()
        {
            if (shortcutCameraId_ > 0)
            {
                return shortcutCameraId_;
            }
            else if (areaCameraId_ > 0)
            {
                return areaCameraId_;
            }

            return 0;
        }

        //
        //カメラ一覧リスト
        //
        private List<Camera> cameraList = new List<Camera>();
        /// <summary>
        /// Exposes the live list, not a copy.
        /// </summary>
        public List<Camera> CameraList { get { return cameraList; } }


        //
        // // カメラを加える
        //
        public void AddCamera(Camera camera)
        {
            // Cameras without IW_CameraParameter are ignored. Any camera that has one enters
            // cameraList before its id is checked. Cameras with id 0, a negative id or 10 and
            // above are therefore still switched on and off by EnableWorldCamera and
            // DisableWorldCamera, but can never be chosen by id. Adding the same camera twice
            // lists it twice.
            IW_CameraParameter param;
            if (camera.TryGetComponent<IW_CameraParameter>(out param))
            {
                cameraList.Add(camera);//全カメラリスト

                //カメラ番号0(無効値)は登録しない
                if (param.CameraId == 0)
                {
                    Debug.LogError("カメラ番号0は無効です");
                    return;
                }

                //カメラ番号1~9(カメラ番号はこの範囲)はレベル別のリストに加える
                //カメラ番号10~(カメラ番号の範囲外)は無効
                if (0 < param.CameraId && param.CameraId < 10)
                {
                    // Id 3 goes to index 2. The bucket is created on first use.
                    int index = param.CameraId - 1;
                    if (eachCameraLevelList[index] == null)
                    {
                        eachCameraLevelList[index] = new List<Camera>();
                        eachCameraLevelList[index].Add(camera);
                        return;
                    }
                    eachCameraLevelList[index].Add(camera);
                }
                else
                {
                    Debug.LogError("カメラ番号" + param.CameraId + "は無効です");
                }
            }
        }

        //
        //unity update 周期で呼ばれ、キーボードカメラショートカットが押下される入力を
        //ハンドリングする
        //
        private void Update()
        {
            // Polled every frame, so holding a combination reapplies the same selection on each
            // frame.
            OperateChangeCamera();
        }

        /// <summary>
        /// Nine buckets where index = camera id − 1, each null until a camera with that id is
        /// added. Order within a bucket is registration order.
        /// </summary>
        private List<Camera>[] eachCameraLevelList = new List<Camera>[9];

        /// <summary>
        /// UI hidden state captured when shortcut mode starts, and handed back to HideAllUI by
        /// Ctrl+0.
        /// </summary>
        private bool uiHide = false;

        public void OperateChangeCamera()
        {
            bool inputTrigger = false;

            // GetKey reports keys held down, not just keys pressed this frame.
            if (Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
            {
                inputTrigger = true;
            }

            //誰かがキーボードを押下していたら処理判定へ
            if (!inputTrigger)
            {
                return;
            }

            //ルーム情報を持ってきて管理者限定の操作にする(ひとまずスタッフ権限も入れておく)
            var roomInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
            // Only a logged-in character whose staff entry has grade Master, Owner or Staff may
            // switch cameras. No staff entry means no access.
            if (roomInfo == null || (roomInfo.gradeId != Delta.Network.Container.StaffInfo.GradeId.Master && roomInfo.gradeId != Delta.Network.Container.StaffInfo.GradeId.Owner && roomInfo.gradeId != Delta.Network.Container.StaffInfo.GradeId.Staff ))
            {
                return;
            }

            // An open game menu blocks camera shortcuts.
            if (Ui.GameMenu.MainMenu.HasInstance && Ui.GameMenu.MainMenu.Instance.GameMenu != null && Ui.GameMenu.MainMenu.Instance.GameMenu.IsMenuActive())
            {
                return;
            }

            //VtClient.IWClientシングルトンをインスタンスを取得し、roomに入出しているかどうかを確認する
            if (!IWClient.Instance.inRoom)
            {
                return;
            }

            //CTRL が押下されていたら、そのカメラ番号キーの組み合わせ入力をチェック(CTRL + カメラ番号)
            int selectButton = -1;

            var normalKeyList = new KeyCode[]
            {
                  KeyCode.Alpha0
                , KeyCode.Alpha1
                , KeyCode.Alpha2
                , KeyCode.Alpha3
                , KeyCode.Alpha4
                , KeyCode.Alpha5
                , KeyCode.Alpha6
                , KeyCode.Alpha7
                , KeyCode.Alpha8
                , KeyCode.Alpha9
            };

            var shiftKeyList = new KeyCode[]
            {
               KeyCode.Keypad0
                , KeyCode.Keypad1
                , KeyCode.Keypad2
                , KeyCode.Keypad3
                , KeyCode.Keypad4
                , KeyCode.Keypad5
                , KeyCode.Keypad6
                , KeyCode.Keypad7
                , KeyCode.Keypad8
                , KeyCode.Keypad9
            };

            // Digit-row and keypad keys share index i, which is the camera id. Keys are tested
            // from 0 up, so holding Ctrl with 2 and 5 selects 2.
            for (int i = 0; i < 10; i++)
            {
                if (Input.GetKey(normalKeyList[i]) || Input.GetKey(shiftKeyList[i]))
                {
                    selectButton = i;
                    break;
                }
            }

            //いずれかのキーボードが押下されていたらカメラモード操作に入る
            if (selectButton >= 0)
            {
                // Ctrl+0 acts only while a shortcut is active: it restores the saved UI state,
                // clears the device flag and drops localCamera_. If an area id is still set, the
                // next PatchDisableCamera finds localCamera_ null and resolves the area camera.
                if (selectButton == 0)
                {
                    if (shortcutCameraId_ > 0)
                    {
                        Ui.GameMenu.MainMenu.HideAllUI(uiHide);

                        // PC画面でカメラ使用中フラグ解除
                        SingletonMonoBehaviour<DeviceTypeManager>.Instance.isCameraCange = false;


                        shortcutCameraId_ = 0;
                        SetOperateLocalCamera(null);
                    }
                }
                else if (eachCameraLevelList[selectButton - 1] != null)
                {
                    // Ids whose bucket is missing or empty are ignored, leaving the current
                    // selection as it was.
                    if (eachCameraLevelList[selectButton - 1].Count > 0)
                    {
                        // isCameraCange is false only when coming from outside shortcut mode.
                        // Switching from one shortcut camera to another therefore keeps the UI
                        // state recorded before the first switch.
                        if (!SingletonMonoBehaviour<DeviceTypeManager>.Instance.isCameraCange)
                        {
                            //フラグ管理は最初のカメラ操作の1回のみ
                            uiHide = Ui.GameMenu.MainMenu.IsHidingUI;
                        }
                        Ui.GameMenu.MainMenu.HideAllUI(true);

                        // PC画面でカメラ使用中フラグ
                        SingletonMonoBehaviour<DeviceTypeManager>.Instance.isCameraCange = true;

                        shortcutCameraId_ = selectButton;
                        // If no camera with this id is active, localCamera_ becomes null and
                        // PatchDisableCamera retries on each LateExecute.
                        var obj = GetActiveCameraGameObjectByCameraId(shortcutCameraId_);

                        if (obj != null)
                        {
                            SetOperateLocalCamera(obj);
                        }
                        else
                        {
                            SetOperateLocalCamera(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-resolves the selected id when its camera was destroyed, deactivated in the hierarchy
        /// or had its Camera component disabled, e.g. when a different camera object with the same
        /// id becomes active.
        /// </summary>
        private void PatchDisableCamera()
        {
            if (NowSelectedCamera() > 0)
            {
                //カメラオブジェクトが存在し、Activeであればそれでよし、そうでなければnull化する
                if (localCamera_ == null || !localCamera_.gameObject.activeInHierarchy || !localCamera_.enabled)
                {
                    var obj = GetActiveCameraGameObjectByCameraId(NowSelectedCamera());

                    if (obj != null)
                    {
                        SetOperateLocalCamera(obj);
                    }
                    else
                    {
                        SetOperateLocalCamera(null);
                    }
                }
            }
        }

        /// <summary>
        /// Destroyed entries are skipped, so positions here can differ from the indices GetCamera
        /// takes.
        /// </summary>
        public List<string> GetCameraList()
        {
            var retList = new List<string>();

            if (cameraList != null)
            {
                foreach (var item in cameraList)
                {
                    if (item != null)
                    {
                        retList.Add(item.name);
                    }
                }
            }
            return retList;
        }
        public int GetCameraNum()
        {
            if (cameraList == null)
            {
                return 0;
            }
            return cameraList.Count;
        }
        /// <summary>
        /// assign indexes the full registration list, and an index out of range gives null.
        /// </summary>
        public Camera GetCamera(int assign)
        {
            if (cameraList == null)
            {
                return null;
            }

            if (assign < 0 || cameraList.Count <= assign)
            {
                return null;
            }
            return cameraList[assign];
        }



        //
        //カメラ番号から、ゲームオブジェクトを取得して返す。Active状態のカメラのみ。
        //
        private Camera GetActiveCameraGameObjectByCameraId(int cameraId)
        {
            // Ids outside 1–9 give null. The first non-null camera in the bucket whose GameObject
            // is active in the hierarchy wins. Camera.enabled is not checked, so cameras switched
            // off by DisableWorldCamera can still be picked.
            if (cameraId <= 0 || 10 <= cameraId)
            {
                return null;
            }

            int index = cameraId - 1;
            if (eachCameraLevelList[index] == null)
            {
                return null;
            }

            foreach (var item in eachCameraLevelList[index])
            {
                if (item != null)
                {
                    if (item.gameObject.activeInHierarchy)
                    {
                        return item;
                    }
                }
            }


            return null;
        }

        /// <summary>
        /// Searches every registered camera, not just ids 1–9, for the first one carrying both
        /// IW_PresenceCamera and IW_CameraParameter with a matching id. With no match, ground is
        /// this object's position and the result is false.
        /// </summary>
        public bool GetPresenceCameraPosition(int cameraId, out Vector3 ground)
        {
            ground = this.gameObject.transform.position;

            foreach (var item in cameraList)
            {
                if (item == null)
                {
                    continue;
                }

                var presence = item.gameObject.GetComponent<IW_PresenceCamera>();
                var param = item.gameObject.GetComponent<IW_CameraParameter>();

                if (presence == null || param == null)
                {
                    continue;
                }


                if (param.CameraId == cameraId)
                {
                    ground = param.GetGroundPosition();
                    return true;
                }
            }

            return false;
        }


        public void SetGimmickActiveCamera(Camera targetCamera)
        {
            gimmickCamera_ = targetCamera;
        }
        public void ResetGimmickActiveCamera()
        {
            gimmickCamera_ = null;
        }

        public void SetOperateLocalCamera(Camera targetCamera)
        {
            localCamera_ = targetCamera;
        }

        /// <summary>
        /// Same priority as ExclusiveAllCamera but without enabling anything. It returns null when
        /// a local id is selected yet unresolved, and when nothing applies.
        /// </summary>
        public Camera GetSelectedCamera(bool allowGimmick = true)
        {
            Camera nextTargetCamera = null;

            //ローカルPCでカメラ操作割込みを行っていた場合はギミック権限よりも優先して映像をロールする
            if (NowSelectedCamera() != 0)
            {
                nextTargetCamera = localCamera_;
            }
            else if (gimmickCamera_ != null && allowGimmick)
            {
                nextTargetCamera = gimmickCamera_;
            }
            return nextTargetCamera;
        }

        //
        //複数カメラの実装にあたって、世界のカメラはどのカメラか一つのみ動作し、他は無効化する必要がある。
        //カメラ候補は以下で絞り込み、targetCamera に代入する。
        //
        //1. ギミックがカメラを指定している(allowGimmick が true の場合)
        //2. PCで、Ctrl ボタンと 1~9 のいずれかのボタンを押下する、または固定カメラが位置する領域に入る。
        //
        private Camera ExclusiveAllCamera(Camera mainCamera, bool allowGimmick)
        {
            // With no local id and no allowed gimmick camera, the main camera is used. When a
            // local id is selected but localCamera_ is null, EnableWorldCamera receives null, so
            // the main camera and every scene camera end up disabled.
            Camera targetCamera = null;

            //ローカルPCでカメラ操作割込みを行っていた場合はギミック権限よりも優先して映像をロールする
            if (NowSelectedCamera() != 0)
            {
                targetCamera = localCamera_;
            }
            else if (gimmickCamera_ != null && allowGimmick)
            {
                // A gimmick camera that is not in cameraList keeps whatever enabled state it had,
                // while the main camera is still turned off.
                targetCamera = gimmickCamera_;
            }

            if (targetCamera == null && NowSelectedCamera() == 0)
            {
                targetCamera = mainCamera;
                DisableWorldCamera(mainCamera);
            }
            else
            {
                EnableWorldCamera(mainCamera, targetCamera);
            }


            return targetCamera;
        }


        /// <summary>
        /// Only toggles Camera.enabled, and GameObjects stay active. This is what keeps
        /// inactive-looking cameras selectable through GetActiveCameraGameObjectByCameraId.
        /// </summary>
        private void EnableWorldCamera(Camera mainCamera, Camera targetCamera)
        {
            //Main Camera:   Active除去(enable false)
            if (mainCamera != null)
            {
                mainCamera.enabled = false;
            }

            //Scene camera:  対象のみActive付与(enable true)
            foreach (var scenecam in cameraList)
            {
                if (scenecam == null)
                {
                    continue;
                }
                if (scenecam != targetCamera)
                {
                    // Entries in cameraList are null-checked here, as in
                    // DisableWorldCamera.
                    scenecam.enabled = false;
                }
                else
                {
                    scenecam.enabled = true;
                }
            }
        }

        /// <summary>
        /// Turns the main camera back on and every registered scene camera off.
        /// </summary>
        public void DisableWorldCamera(Camera mainCamera)
        {
            //Main Camera:   Active付与(enable true)
            if (mainCamera != null)
            {
                mainCamera.enabled = true;
            }

                //Scene camera:  Active除去(enable false)
            if (cameraList == null)
            {
                Debug.LogWarning("World camera not exist.");
                return;
            }

            foreach (var scenecam in cameraList)
            {
                if (scenecam != null)
                {
                    scenecam.enabled = false;
                }
            }
        }


        // ひとまず Late としておこう。GimmickManager 配下とはしない
        public void LateExecute()
        {
            // Order matters: PatchDisableCamera refreshes localCamera_ before ExclusiveAllCamera
            // applies it. allowGimmick is false here, so this path never enables a camera set by
            // SetGimmickActiveCamera.
            PatchDisableCamera();
            ExclusiveAllCamera(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_, false);
        }


        /// <summary>
        /// cameraId 0 means leaving an area, and the camera mode returns to Normal only if an area
        /// was set. A non-zero id switches a non-VR mover to third-person with NoMove mode, even
        /// when moving straight from one area into another.
        /// </summary>
        public void EnteringFixedCameraArea(int cameraId)
        {
            if (cameraId == 0 && areaCameraId_ != 0)
            {
                SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeCameraMode(CameraMode.Normal);
            }
            else if (cameraId != 0)
            {
                if (SingletonMonoBehaviour<MoveController>.Instance is MoveControllerNonVR moveControll)
                {
                    moveControll.ChangeControllType(MoveControllerNonVR.ControllType.Tps);
                    SingletonMonoBehaviour<CameraModeManager>.Instance.ChangeCameraMode(CameraMode.NoMove);
                }
            }
            areaCameraId_ = cameraId;

            
            // areaCameraId_ is always updated, but localCamera_ changes only when no shortcut is
            // active, so an active shortcut keeps its camera. After Ctrl+0, PatchDisableCamera
            // picks up the area camera.
            if (shortcutCameraId_ == 0)
            {
                var obj = GetActiveCameraGameObjectByCameraId(areaCameraId_);

                if (obj != null)
                {
                    SetOperateLocalCamera(obj);
                }
                else
                {
                    SetOperateLocalCamera(null);
                }
            }
        }
    }


    /// <summary>
    /// Adds a request id and an entity id to the base bundle callback context.
    /// </summary>
    public class RequestContext : Network.WebRequest.AsyncBundleCallbackContext
    {
        public int requestId_ { get; set; }
        public ulong entityId_ { get; set; }
    }
}
