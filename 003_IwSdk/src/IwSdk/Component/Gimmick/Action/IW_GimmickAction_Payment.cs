/*
 * Action that reports the Payment type and holds purchase settings, all serialized and exposed
 * read-only: gimmick name, payment type, product id, flavor text, price, display point and URL.
 * The static ErrorCheckOverAll checks every Payment action under the given roots for empty or
 * repeated names and appends messages to the caller's list. GetSpawnPoint picks where the payment
 * display goes and falls back to the component's own transform.
 */
using IwSdk.Common.Constant;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_Payment : IW_GimmickActionCluster
    {
        /// <summary> ギミック名 </summary>
        [SerializeField] private string gimmickName_ = "";

        /// <summary> 支払い方法 </summary>
        [SerializeField] private IW_PaymentType payType_ = IW_PaymentType.Store;

        /// <summary> 商品ID </summary>
        [SerializeField] private string productId_ = "";

        /// <summary> 商品名 </summary>
        [SerializeField] private string flavorText_ = "";

        /// <summary> 商品価格 </summary>
        [SerializeField] private int price_ = 0;

        /// <summary> 表示位置オブジェクト </summary>
        [SerializeField] private Transform spawnPoint_ = null;

        /// <summary> テスト用URL </summary>
        [SerializeField] private string url_ = "";

        public override IW_GimmickActionType GetActionType() => IW_GimmickActionType.Payment;

        //名前の未入力や重複がある場合はエラーリストに追加する
        public static void ErrorCheckOverAll(List<string> errorList, GameObject[] rootObjects)
        {
            // One list is shared across all roots, so a name used under two different roots still
            // counts as a duplicate.
            List<string> names = new List<string>();
            foreach (GameObject root in rootObjects)
            {
                // Passing true includes inactive children, so disabled Payment actions are
                // validated too.
                IW_GimmickAction_Payment[] asys = root.GetComponentsInChildren<IW_GimmickAction_Payment>(true);
                foreach (var ay in asys)
                {
                    if (ay.gimmickName_ == "")
                    {
                        //ギミック名未入力
                        errorList.Add("名前が入力されていないIW_GimmickAction_Paymentが存在します " + root.name);
                        continue;
                    }
                    // Only the first holder of a name is recorded, and each later holder adds one
                    // error. For example, three actions named A yield two duplicate messages.
                    // Names that fail either check are never added to the list.
                    if (names.Contains(ay.gimmickName_))
                    {
                        //被りあり
                        errorList.Add("IW_GimmickAction_Paymentの名前が被っています " + ay.gimmickName_ + " " + root.name);
                        continue;
                    }
                    names.Add(ay.gimmickName_);
                }
            }
        }

        // 公開プロパティ

        public string GimmickName { get => gimmickName_;}
        public string ProductID { get => productId_;}
        public string FlavorText { get => flavorText_; }
        public int Price { get => price_; }
        public IW_PaymentType PayType { get => payType_; }
        
        public string URL { get => url_; }

        // 座標を取得
        public Transform GetSpawnPoint()
        {
            if (spawnPoint_ == null)
            {
                // Unity's null comparison treats an unassigned or destroyed spawnPoint_ as null,
                // so both cases return this component's own transform.
                return transform;
            }
            return spawnPoint_;
        }

        //リセット系

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
