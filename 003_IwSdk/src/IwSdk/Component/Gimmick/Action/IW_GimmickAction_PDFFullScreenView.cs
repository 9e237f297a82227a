/*
 * Action that reports the PDFFullScreenView type and holds a serialized IW_PDFDisplay reference,
 * exposed read-only through PDFDisplay. That property returns null while the field is unassigned.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_PDFFullScreenView : IW_GimmickActionCluster
    {
        [SerializeField]
        IW_PDFDisplay pdfDisplay_;

        public IW_PDFDisplay PDFDisplay { get => pdfDisplay_; }

        //ギミックタイプ
        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.PDFFullScreenView;

        //リセット系

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
