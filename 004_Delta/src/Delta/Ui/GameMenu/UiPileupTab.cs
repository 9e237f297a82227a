using UnityEngine;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// A tab button of the pile-up chat panel. It joins the PileupTabMenu above it, and pressing it
    /// shows its content there.
    /// </summary>
    public class UiPileupTab : UiColliderButton
    {
        public PileupTabFlag pileupTabFlag;

        public GameObject content;

        private PileupTabMenu menu_;

        protected override void Awake()
        {
            base.Awake();
            menu_ = GetComponentInParent<PileupTabMenu>();
            if (menu_ != null && !menu_.pileupTabs.Contains(this))
            {
                menu_.pileupTabs.Add(this);
            }
        }

        protected override void BtAction()
        {
            if (menu_ != null)
            {
                menu_.OnPressTab(this, true);
            }
            base.BtAction();
        }

        private void OnDestroy()
        {
            if (menu_ != null)
            {
                menu_.pileupTabs.Remove(this);
            }
        }
    }
}
