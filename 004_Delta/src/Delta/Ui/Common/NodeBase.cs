using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Delta.Ui;
using Delta.Ui.Const;
using Delta.Ui.GameMenu;
using Delta.Device;

namespace Delta.Ui.Common
{
    /// <summary>
    /// メニューノード基底クラス
    /// </summary>
    public class NodeBase : MenuBase
    {
        /// <summary>
        /// 情報をNodeに設定
        /// </summary>
        public virtual void SetInfo() { }

        /// <summary>
        /// NodeをPush時処理
        /// </summary>
        public virtual void OnClickNode() { }
    }
}
