/*
 * Action that reports the PDFDisplay type and carries read-only settings: a list identifier, a
 * page number, an IW_PDFDisplayBase.Operation that defaults to Toggle, and a viewer flag. No value
 * is range-checked or acted on here, and OnReset only runs the base reset.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using System;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_PDFDisplay : IW_GimmickActionCluster
    {
        //Pdfディスプレイを変更するList識別番号
        [SerializeField]
        int listId_ = 0;

        //表示させるページ
        [SerializeField]
        int page_=0;

        public int ListId { get => listId_; }
        public int Page { get => page_; }

        //オペレーション
        [SerializeField]
        IW_PDFDisplayBase.Operation operation_ = IW_PDFDisplayBase.Operation.Toggle;

        public IW_PDFDisplayBase.Operation Operation { get => operation_; }

        [SerializeField]
        bool useViewer_ = false;
        public bool IsUseViewer() { return useViewer_; }

        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.PDFDisplay;

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
