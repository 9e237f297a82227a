/*
 * Configures a gimmick object as a presence camera whenever OnReset runs: it finds or adds a
 * camera parameter component and sets its type to Presence, and finds or adds a Camera. It then
 * builds an on-interact trigger cluster and gives the first listed trigger an action cluster of
 * type None.
 */
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    public class IW_PresenceCamera : IW_GimmickBase
    {
        protected override void OnReset()
        {
            base.OnReset();

            IwSdk.Component.SceneCamera.IW_CameraParameter param = base.gameObject.GetComponent<IwSdk.Component.SceneCamera.IW_CameraParameter>();
            if (param == null)
            {
                param = base.gameObject.AddComponent<IwSdk.Component.SceneCamera.IW_CameraParameter>();
            }
            param.SetCameraType(IwSdk.Component.SceneCamera.IW_CameraParameter.CameraType.Presence);
            
            // Existing components are reused, so running OnReset again does not add a second
            // Camera or parameter component.
            if(gameObject.GetComponent<Camera>() == null)
            {
                gameObject.AddComponent<Camera>();
            }
            
            MakeTriggerCluster(IwSdk.Common.Constant.IW_GimmickTriggerType.OnInteract, true);
            IwSdk.Component.Gimmick.IW_GimmickTriggerCluster trigger = GetTriggerList()[0].GetComponent<IwSdk.Component.Gimmick.IW_GimmickTriggerCluster>();
            trigger.MakeActionCluster(IwSdk.Common.Constant.IW_GimmickActionType.None, true);
        }

    }
}
