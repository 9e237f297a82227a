/*
 * Shows a debug string on one of two sets of Text fields, chosen by device type, and each frame
 * moves its own transform to float in front of the active camera.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Device;
using Delta.Core.Utility;
using DeviceType = Delta.Device.DeviceTypeManager.Device;

namespace Delta.Core.Test{
    public class DebugCanvas : MonoBehaviour{
        [SerializeField]Text[] textField;
        [SerializeField]Text[] textField2D;
        [SerializeField]Vector3 headRange = new Vector3(0.5f,0.5f,2f);

        public void SetText(string s){
            //3Dキャンバスに表示
            if(SingletonMonoBehaviour<DeviceTypeManager>.Instance.device<DeviceType.ArFoundation)
            {
                // Device values ordered below ArFoundation use the 3D fields; ArFoundation and
                // every later value use textField2D. Null entries are skipped.
                for(int i = 0 ; i < textField.Length; i++){
                    if(textField[i]){
                        textField[i].text = s;
                    }
                }
            }else{ // 射形限定表示
                for(int i = 0 ; i < textField2D.Length; i++){
                    if(textField2D[i]){
                        textField2D[i].text = s;
                    }
                }
            }
        }
        void Update() {
            //カメラの位置に合わせる
            if(SingletonMonoBehaviour<DeviceTypeManager>.Instance && SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_){
                Transform target = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform;
                Vector3 pos_Z = target.forward * headRange.z;
                Vector3 pos_Y = target.up      * headRange.y;
                Vector3 pos_X = target.right   * headRange.x;

                // headRange is applied along the camera's own axes: the default places the canvas
                // 2 units ahead, 0.5 up and 0.5 right of the camera. LookAt then turns its forward
                // axis toward the camera.
                this.transform.position = target.position + pos_Z + pos_Y + pos_X;
                this.transform.LookAt(target);
            }
        }
    }
}
