/*
 * Passes collision and trigger enter and exit events from a child collider to the nearest
 * IW_GimmickBase. It searches by walking from this object up through its parents. Once a match is
 * found, the event goes only to that component, even if a higher ancestor also has one.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.World
{
    //! 子に、コライダーが配置されている場合
    //! 親のギミック配置のハンドル(IW_GimmickBase)を取得するための関数
    //! 各クラスに個別の処理を行うための実装
    public class IW_ColliderHitPathThrough : MonoBehaviour
    {
        //! ギミック操作(IW_GimmickBase)
        void OnCollisionEnter(Collision collision)
        {
            // The walk starts at this object's own transform, so an IW_GimmickBase on the same
            // object is found first; if no ancestor has one, the event is dropped. The other three
            // handlers repeat the same walk.
            for(Transform c = this.transform; c != null; c=c.parent)
            {
                if(c.gameObject.GetComponent<IW_GimmickBase>() != null)
                {
                    c.gameObject.GetComponent<IW_GimmickBase>().CallCollisionEnter(collision);
                    return;
                }
            }
            
        }
        //! ギミック操作(IW_GimmickBase)
        void OnTriggerEnter(Collider collider)
        {
            for (Transform c = this.transform; c != null; c = c.parent)
            {
                if (c.gameObject.GetComponent<IW_GimmickBase>() != null)
                {
                    c.gameObject.GetComponent<IW_GimmickBase>().CallTriggerEnter(collider);
                    return;
                }
            }
        }

        //! ギミック操作(IW_GimmickBase)
        void OnCollisionExit(Collision collision)
        {
            for (Transform c = this.transform; c != null; c = c.parent)
            {
                if (c.gameObject.GetComponent<IW_GimmickBase>() != null)
                {
                    c.gameObject.GetComponent<IW_GimmickBase>().CallCollisionExit(collision);
                    return;
                }
            }

        }

        //! ギミック操作(IW_GimmickBase)
        void OnTriggerExit(Collider other)
        {
            for (Transform c = this.transform; c != null; c = c.parent)
            {
                if (c.gameObject.GetComponent<IW_GimmickBase>() != null)
                {
                    c.gameObject.GetComponent<IW_GimmickBase>().CallTriggerExit(other);
                    return;
                }
            }
        }
    }
}
