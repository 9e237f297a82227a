/*
 * A button placed on a menu node whose serialized buttonState picks what a press does. It can
 * replay the parent node, hide its parent object, confirm a room or avatar cell, open information
 * pages in a full-screen webview, return to the lobby, or run an assigned callback. The parent
 * NodeBase comes from the inspector, from SetNode, or from this GameObject during Initialize. Only
 * the two DefaultOnClick states use that parent. Several states are accepted but do nothing here.
 */
using Delta.Ui.Common;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    //  ノードに再生するボタンのアクション内容を記述したスクリプト
    public class UiColliderNode : UiColliderButton
    {
        //  ボタンに格納するタグ
        public enum State
        {
            //  基本
            None = 0,               //  アクションなし
            DefaultOnClick,         //  デフォルトのオブジェクト再生
            AvatarChange,           //  アバターチェンジボタン
            DefaultOnClickNoSe,     //  デフォルトの再生ボタンどSEを再生しない
            Back,                   //  NodeStatusに戻るボタン

            //  オプション
            CameraXReverse,         //  カメラ x軸 上下反転
            CameraYReverse,         //  カメラ y軸 左右反転
            MenuMove,               //  メニュー移動タイプ

            //  その他情報
            TermsOfService,         //  利用規約
            PrivacyPlicy,           //  プライバシーポリシー
            /// <summary>
            /// Opens the TransactionActURL page when pressed.
            /// </summary>
            TransactionAct,
            Licence,                //  ライセンス
            SoftwareLicence,        //  ソフトウェアライセンス
            Company,
            GoLobby, //  ロビーに戻る
            NodeRoom, //  部屋を確定する
            NodeAvatar, //  アバターを確定する

            TipEffect, //  チップ背景
            TipCheck, //  チップを容量
			
			TipCoinCheck, //  チップ(コイン)を容量

            /// <summary>
            /// Runs the inherited callback_ with this button as its argument.
            /// </summary>
            CustomAction,

            NodeInventory, //  インベントリを確定する 
            SoundLicence,    //  効果音提供元
            Financial, //  電子決済手段等取引業
        }

        //  ボタンだステート
        [SerializeField]
        private State buttonState = State.None;

        //  親ノード
        [SerializeField]
        private NodeBase nodeBase = null;

        //---------------------------------------------
        //  初期化
        //---------------------------------------------
        public override bool Initialize()
        {
            //  null投げ付け
            if (nodeBase == null)
            {
                // Falls back to a NodeBase on this GameObject only when none was assigned.
                // nodeBase can still be null afterwards, and Initialize returns true either way.
                nodeBase = GetComponent<NodeBase>();
            }
            return true;
        }
        //-----------------------------------------------------
        //  プロパティ
        //-----------------------------------------------------
        //  親ノードを設定する
        public void SetNode(NodeBase node)
        {
            // Replaces whatever parent was assigned in the inspector or found in Initialize.
            nodeBase = node;
        }

        //***********************************************
        //  ボタンを押したときの挙動
        //***********************************************
        protected override void BtAction()
        {
            // States that have no case, such as TipCheck and TipCoinCheck, pass through with no
            // action and no warning.
            switch (buttonState)
            {
                //  デフォルトボタン押し
                case State.DefaultOnClick:
                    //  オブジェクト再生開始
                    nodeBase.OnClickNode();
                    break;

                //  デフォルトボタン押し
                case State.DefaultOnClickNoSe:
                    //  SE停止
                    sePath = "";
                    //  オブジェクト再生開始
                    nodeBase.OnClickNode();
                    break;

                //  戻るボタン
                case State.Back:
                    // Deactivating the parent also hides this button, because the button is a
                    // child of that object.
                    transform.parent.gameObject.SetActive(false);
                    break;

                //  部屋選択確定
                case State.NodeRoom:
                    // NodeRoom and NodeAvatar are read from this button's own GameObject, not from
                    // nodeBase.
                    GetComponent<NodeRoom>().OnSelectCell();
                    break;

                //  アバター確定
                case State.NodeAvatar:
                    GetComponent<NodeAvatar>().OnSelectCell();
                    break;

                //-------------------------
                //  その他の情報
                //-------------------------
                //  利用規約
                case State.TermsOfService:
                    // Each information state opens a full-screen webview on the matching URL
                    // property of the WebviewControl singleton.
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.TermsOfServiceURL);
                    break;
                //  プライバシーポリシー
                case State.PrivacyPlicy:
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.PrivacyPlicyURL);
                    break;
              //  特定商取引法に基づく表記
                case State.TransactionAct:
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.TransactionActURL);
                    break;
                //  ライセンス
                case State.Licence:
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.LicenceURL);
                    break;

                //  効果音提供元
                case State.SoundLicence:
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.SoundLicenceURL);
                    break;
				// Financial opens FinancialURL in the same way.
				case State.Financial:
                    Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(Core.Utility.SingletonMonoBehaviour<Webview.WebviewControl>.Instance.FinancialURL);
                    break;

                //  ロビーに戻る
                case State.GoLobby:
                    // Returning to the lobby is handed to MainScene.DefaultInitialize.
                    Core.Utility.SingletonMonoBehaviour<MainScene>.Instance.DefaultInitialize();
                    break;
                //  独自アクション
                case State.CustomAction:
                    if (callback_ != null)
                    {
                        // When callback_ is null, CustomAction does nothing.
                        callback_(this);
                    }
                    break;

                //  アバターチェンジ
                case State.AvatarChange:
                //  カメラXの反転置換
                case State.CameraXReverse:
                //  カメラYの反転置換
                case State.CameraYReverse:
                //  メニュー移動タイプ
                case State.MenuMove:
                //  ソフトウェアライセンス
                case State.SoftwareLicence:
                //  会社名
                case State.Company:
                //  エフェクト機能
                case State.TipEffect:
                //  インベントリ確定
                case State.NodeInventory:
                    // These states do nothing in this method.
                    break;

                //  設定なし
                case State.None:
                    // Only None logs a warning, and the warning includes the object name.
                    Debug.LogWarning("Not Set Button State : " + this.name);
                    break;
            }
        }
    }
}
