/*
 * Registers this object's CanvasScaler with CanvasScaleManager when running on PC, so the manager
 * can switch its scaling mode as the window changes, and removes it again when the object is
 * destroyed.
 */
namespace Delta.Core.Utility
{
    using Delta.Device;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.XR;

    public class CanvasScaleController : MonoBehaviour
    {
        private CanvasScaler canvasScaler_ = null;

        /// <summary>
        /// Awake
        /// </summary>
        private void Awake()
        {
            // On other devices nothing is registered and canvasScaler_ stays null.
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Pc)
            {
                this.canvasScaler_ = GetComponent<CanvasScaler>();

                //CanvasScaleManagerにCanvasScalerを登録
                if (!SingletonMonoBehaviour<CanvasScaleManager>.Instance.scalerList.Contains(this.canvasScaler_))
                {
                    SingletonMonoBehaviour<CanvasScaleManager>.Instance.scalerList.Add(this.canvasScaler_);
                    // Initialize applies the first scaling decision to the last scaler in the
                    // list, which is the one just added.
                    SingletonMonoBehaviour<CanvasScaleManager>.Instance.Initialize();
                }
            }
        }

        /// <summary>
        /// OnDestroy
        /// </summary>
        void OnDestroy()
        {
            //CanvasScaleManager
            if (SingletonMonoBehaviour<CanvasScaleManager>.HasInstance)
            {
                // Removing the entry stops the manager from adjusting this scaler; the manager's
                // loops also skip null entries.
                SingletonMonoBehaviour<CanvasScaleManager>.Instance.scalerList.Remove(this.canvasScaler_);
            }
        }
    }
}
