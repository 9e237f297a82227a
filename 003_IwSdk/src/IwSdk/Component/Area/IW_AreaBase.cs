/*
 * Turns Unity collision and trigger enter, stay and exit messages into three optional callbacks
 * that fire only for objects on the player layer. Each Unity message passes the other GameObject
 * to the matching Exec method. That method fires only if a callback is registered and the object's
 * layer equals the layer named by IW_LayerNameList.GetPlayerLayer(). Collision and trigger
 * messages share one callback per phase. The area subclasses in this code add settings but do not
 * change this dispatch.
 */
namespace IwSdk.Component.Area
{
    using UnityEngine;
    using IwSdk.Common;

    /// <summary>
    /// Area 基底クラス 
    /// </summary>
    public class IW_AreaBase : MonoBehaviour
    {
        /// <summary>
        /// アバターに当たった(こっち側からの接触)
        /// </summary>
        /// <param name="avatarObj">アバター</param>
        /// <param name="thisComponent">エリアコンポーネント</param>
        public delegate void OnAvatarHitDelegate(GameObject avatarObj, IW_AreaBase thisComponent);
        /// <summary>
        /// Each event holds one delegate; the Set methods assign rather than combine, so
        /// registering again replaces the earlier callback.
        /// </summary>
        private OnAvatarHitDelegate onAvatarHit_ = null;
        /// <summary>
        /// アバターが当たっている間コール
        /// </summary>
        /// <param name="avatarObj">アバター</param>
        /// <param name="thisComponent">エリアコンポーネント</param>
        public delegate void OnAvatarStayDelegate(GameObject avatarObj, IW_AreaBase thisComponent);
        private OnAvatarStayDelegate onAvatarStay_ = null;
        /// <summary>
        /// アバターが離れた
        /// </summary>
        /// <param name="avatarObj">抜けたオブジェクト</param>
        /// <param name="thisComponent">エリアコンポーネント</param>
        public delegate void OnAvatarExitDelegate(GameObject avatarObj, IW_AreaBase thisComponent);
        private OnAvatarExitDelegate onAvatarExit_ = null;

        /// <summary>
        /// 触れたときの通知先設定
        /// </summary>
        /// <param name="delg">コールバック</param>
        public void SetAvatarHitDelegate(OnAvatarHitDelegate delg)
        {
            // Passing null turns off hit notifications.
            onAvatarHit_ = delg;
        }
        /// <summary>
        /// 触れている間の通知
        /// </summary>
        /// <param name="delg">コールバック</param>
        public void SetAvatarStayDelegate(OnAvatarStayDelegate delg)
        {
            onAvatarStay_ = delg;
        }
        /// <summary>
        /// 触れ終わった通知
        /// </summary>
        /// <param name="delg">コールバック</param>
        public void SetAvatarExitDelegate(OnAvatarExitDelegate delg)
        {
            onAvatarExit_ = delg;
        }

        /// <summary>
        /// 衝突の監視を実行
        /// </summary>
        /// <param name="hitObj">相手</param>
        public void ExecHitCollider(GameObject hitObj)
        {
            // Because && short-circuits, nothing is read from hitObj when no callback is set. The
            // layer is looked up by name on every call. If that name is not defined, NameToLayer
            // returns -1, which no object layer (0–31) matches, so the callback never fires.
            if (onAvatarHit_ != null && hitObj.layer == LayerMask.NameToLayer(IW_LayerNameList.GetPlayerLayer()))
            {
                onAvatarHit_(hitObj, this);
            }
        }

        /// <summary>
        /// 衝突の監視を実行
        /// </summary>
        /// <param name="hitObj">相手</param>
        public void ExecStayCollider(GameObject hitObj)
        {
            if (onAvatarStay_ != null && hitObj.layer == LayerMask.NameToLayer(IW_LayerNameList.GetPlayerLayer()))
            {
                onAvatarStay_(hitObj, this);
            }
        }

        /// <summary>
        /// 衝突の監視を実行
        /// </summary>
        /// <param name="exitObj">相手</param>
        public void ExecExitCollider(GameObject exitObj)
        {
            if (onAvatarExit_ != null && exitObj.layer == LayerMask.NameToLayer(IW_LayerNameList.GetPlayerLayer()))
            {
                onAvatarExit_(exitObj, this);
            }
        }

        /// <summary>
        /// IW_Areaが当たり判定エリアに入った
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            // Collision and trigger enter take the same path, so an area with either kind of
            // collider reports entry through the one hit callback.
            ExecHitCollider(collision.gameObject);
        }
        /// <summary>
        /// トリガーに触れた
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            ExecHitCollider(other.gameObject);
        }
        /// <summary>
        /// IW_Areaが当たり判定エリアに触れている間
        /// </summary>
        void OnCollisionStay(Collision collision)
        {
            // Stay messages arrive every physics step while contact lasts, so the stay callback
            // can run many times per contact.
            ExecStayCollider(collision.gameObject);
        }
        /// <summary>
        /// トリガーに触れ続けている
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            ExecStayCollider(other.gameObject);
        }
        /// <summary>
        /// IW_Areaが当たり判定エリアから離れた
        /// </summary>
        void OnCollisionExit(Collision collision)
        {
            // Exit uses the same player-layer filter as entry, so an object whose layer changed
            // while inside may not report its exit.
            ExecExitCollider(collision.gameObject);
        }
        /// <summary>
        /// トリガーから離れた
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            ExecExitCollider(other.gameObject);
        }
    }
}
