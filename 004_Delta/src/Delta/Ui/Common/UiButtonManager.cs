/*
 * Holds one app-wide click lock that buttons take on pointer down and give back on pointer up.
 * While the lock is held, Update frees it if the clicked object has been destroyed or deactivated,
 * so a press that never sees its pointer up does not block every button. actionStop, set through
 * SetDisable, refuses clicks whatever the lock state.
 */
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.Ui.Common
{
    public class UiButtonManager : SingletonMonoBehaviour<UiButtonManager>
    {
        /// <summary>
        /// クリックできるかどうか
        /// </summary>
        public bool IsEnableAction
        {
            get
            {
                // actionStop overrides the lock, so clicks stay refused even after the lock is
                // returned.
                if (actionStop)
                {
                    return false;
                }
                return isEnableAction;
            }
        }

        /// <summary>
        /// クリックが可能かどうか
        /// </summary>
        private bool isEnableAction = true;

        /// <summary>
        /// クリック中のオブジェクト
        /// </summary>
        private GameObject m_GameObject;

        /// <summary>
        /// ボタン操作を停止させたい時に使う
        /// </summary>
        [SerializeField]
        private bool actionStop;

        /// <summary>
        /// クリック無効時間
        /// </summary>
        private const float DisableTimer = 0.1f;
        
        /// <summary>
        /// クリック無効時間
        /// </summary>
        public float disableTimer;

        /// <summary>
        /// 開始
        /// </summary>
        private void Start()
        {
            // Keeps the manager, and so the lock, across scene loads.
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            // While locked, each frame checks that the clicked object still exists and is active
            // in the hierarchy.
            if (!isEnableAction)
            {
                if (m_GameObject == null)
                {
                    ResetEnableAction();
                    return;
                }
                
                if (!m_GameObject.activeInHierarchy)
                {
                    ResetEnableAction();
                    return;
                }
            }
            else if (disableTimer > 0)
            {
                // Runs only while unlocked. After ResetEnableAction it goes from 0.1 to zero or
                // below in a few frames, about six at 60 frames per second. IsEnableAction does
                // not read it.
                disableTimer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// クリック時に対象のオブジェクトを格納して、選択中状態にする
        /// </summary>
        public void OnClick(GameObject gameObject)
        {
            // A second call replaces the stored object while the lock stays taken.
            m_GameObject = gameObject;
            isEnableAction = false;
        }

        /// <summary>
        /// クリック不可を設定する
        /// ※クリック処理を止めたいタイミングで呼び出す事
        /// </summary>
        public void SetDisable(bool f)
        {
            actionStop = f;
        }

        /// <summary>
        /// クリックを元に戻す
        /// </summary>
        public void ResetEnableAction()
        {
            // Returning the lock also restarts the short post-release timer.
            isEnableAction = true;
            disableTimer = DisableTimer;
        }
    }
}
