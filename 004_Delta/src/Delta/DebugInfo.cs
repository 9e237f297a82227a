/*
 * Debug overlay that rewrites its text every frame: the main camera's world position and Euler
 * rotation, followed by whatever other code has placed in updateText.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Delta.VtClient;
using UnityEngine.XR.ARFoundation;

namespace Delta
{
    public class DebugInfo : MonoBehaviour
    {
        [SerializeField]
        public GameObject frame;
        [SerializeField]
        Text debugInfoText;
        [SerializeField]
        public Button buttonBG;
        [SerializeField]
        public Button buttonLog;
        [SerializeField]
        public Button buttonReset;
        [SerializeField]
        ARTrackedImageManager arTrackedImageManager;
        /// <summary>
        /// Appended as-is after the camera line. Null or empty adds nothing.
        /// </summary>
        public string updateText;
        // Start is called before the first frame update
        void Start()
        {
            buttonBG.interactable = false;
        }

        // Update is called once per frame
        void Update()
        {
            // Built fresh each frame so lines from earlier frames never pile up.
            string mes_infotext = "";

            Camera mainCamera = Camera.main;
            // Camera.main is null when no enabled camera is tagged MainCamera, and the camera line
            // is then left out.
            if (mainCamera != null)
            {
                mes_infotext += string.Format("mainCamera.position={0} : rotation={1}\n", mainCamera.transform.position, mainCamera.transform.rotation.eulerAngles);
            }

            if (!string.IsNullOrEmpty(updateText))
            {
                mes_infotext += updateText;
            }

            debugInfoText.text = mes_infotext;
        }
    }
}
