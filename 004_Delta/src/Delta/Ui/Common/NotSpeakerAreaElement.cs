/*
 * Displays one no-speak area (IW_NotSpeakerArea) as a row in the edit UI. SetElement binds the
 * area, shows its name, mirrors the area's active state into the check mark and wires the two
 * buttons. The area button reports the row as selected or deselected to the edit UI. The checkbox
 * flips the check mark. Both buttons then add or remove a red collider visualizer on the area
 * according to the check mark.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.EditMode;
using IwSdk.Component.Area;

namespace Delta.Ui.Common
{
    public class NotSpeakerAreaElement : MonoBehaviour
    {
        [Header("エリアボタン格納用")]
        [SerializeField] UiColliderCallbacker areaButton = null;
        UnityEngine.UI.Button myButton = null;
        [Header("チェックボックスボタン格納用")]
        [SerializeField] UiColliderCallbacker checkBoxButton = null;
        [Header("エリア名Text格納用")]
        [SerializeField] UnityEngine.UI.Text areaNameText = null;
        [Header("チェックマークオブジェクト格納用")]
        [SerializeField] GameObject checkMarkObj = null;
        [Header("紐付いた発言禁止エリア ※設定不要")]
        [SerializeField] IW_NotSpeakerArea notSpeakerArea = null;


        public UiColliderCallbacker getareaButton
        {
            get
            {
                return areaButton;
            }
        }

        UnityEngine.UI.Button getMyButton
        {
            get
            {
                // The Button is looked up on the area button only once, on first use, and then
                // cached. It is null when no area button is set.
                if (myButton == null) myButton = getareaButton?.GetComponent<UnityEngine.UI.Button>();
                return myButton;
            }
        }

        public bool getCheckMarkObjActive
        {
            get
            {
                // Returns false when no check-mark object is assigned.
                return checkMarkObj?.activeInHierarchy ?? false;
            }
        }

        public bool getNotSpeakerAreaActive
        {
            get
            {
                return notSpeakerArea?.gameObject?.activeInHierarchy ?? false;
            }
        }
        public string getNotSpeakerAreaName
        {
            get
            {
                return notSpeakerArea?.gameObject?.name ?? "";
            }
        }

        private void OnEnable()
        {
            CheckMarkSetup();
        }

        public void SetElement(IW_NotSpeakerArea nsa)
        {
            // A null area is ignored, and any earlier binding is kept.
            if (nsa == null) return;
            notSpeakerArea = nsa;
            if (areaNameText != null)
            {
                areaNameText.text = notSpeakerArea.gameObject.name;
            }
            CheckMarkSetup();
            if (areaButton != null)
            {
                areaButton.Callback = OnAreaButton;
            }
            if (checkBoxButton != null)
            {
                checkBoxButton.Callback = OnCheckBoxButton;
            }
        }

        /// <summary>
        /// Makes the check mark match whether the area is active in the hierarchy. SetActive is
        /// called only when the state differs. This also runs from OnEnable.
        /// </summary>
        private void CheckMarkSetup()
        {
            if(checkMarkObj != null && notSpeakerArea != null)
            {
                if (notSpeakerArea.gameObject.activeInHierarchy == true)
                {
                    if (checkMarkObj.activeInHierarchy != true) checkMarkObj.SetActive(true);
                }
                else
                {
                    if (checkMarkObj.activeInHierarchy != false) checkMarkObj.SetActive(false);
                }
            }
        }
        private void CheckMarkColliderVisualizer(bool forcedoffflag = false)
        {
            if (notSpeakerArea != null)
            {
                // Resets visualizers through EditModeManager first. Then a red visualizer is added
                // only if the check mark is on, the call is not forced off and none exists. In any
                // other case an existing visualizer is destroyed.
                EditModeManager.Instance.ResetColliderVisualizers(notSpeakerArea);

                Delta.ColliderVisualize.ColliderVisualizer col;
                col = notSpeakerArea?.GetComponent<Delta.ColliderVisualize.ColliderVisualizer>();
                if (checkMarkObj.activeInHierarchy && !forcedoffflag)
                {
                    if (col == null)
                    {
                        notSpeakerArea.gameObject.AddComponent<Delta.ColliderVisualize.ColliderVisualizer>().Initialize(Delta.ColliderVisualize.ColliderVisualizer.VisualizerColorType.Red);
                    }
                }
                else
                {
                    if (col != null)
                    {
                        col.DestroyColliderVisualizer(); ;
                    }
                }
            }
        }

        private void OnAreaButton()
        {
            // This row is treated as selected when its Button's normal trigger name is "Normal",
            // and as null otherwise. A null selection is passed on to the edit UI and also forces
            // the visualizer off.
            var selected = getMyButton != null && getMyButton.animationTriggers.normalTrigger == "Normal" ? this : null;
            EditModeManager.Instance.getEditUI.ResetNotSpeakerAreaListUIButton(selected);
            CheckMarkColliderVisualizer(selected == null);
        }

        private void OnCheckBoxButton()
        {
            // Only the check mark is flipped here. The area's own active state is not changed.
            var active = !checkMarkObj.activeInHierarchy;
            checkMarkObj.SetActive(active);
            EditModeManager.Instance.getEditUI.ResetNotSpeakerAreaListUIButton(this);
            CheckMarkColliderVisualizer();
        }
    }
}
