/*
 * Holds settings for copying client-side values into a flag store: a target store, whether to run
 * while inactive, and a list of assignments. Each assignment names a value and gives its type, a
 * command and a flag position. AssignedValueList is set from outside with the values, and no
 * processing happens in this class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Common;
using IwSdk.Component.StoredInfo;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;

// カスタムの値をフラグに持たせるクラス

namespace IwSdk.Component.Utility.ClientValue
{
    public class IW_ClientValue_ToFlagStore : MonoBehaviour
    {
        [SerializeField] private IW_ValueCheckFlagStore targetFlag_;               // ターゲットにする
        [SerializeField] private bool execNoActive_;				// 非アクティブ時に実行を行うか

        [SerializeField] private List<Assigns> assigns_ = new List<Assigns>();		// 処理命令

        public List<AssignedValue> AssignedValueList { get; set; }			// これでアサインする
        public List<Assigns> AssignList { get { return assigns_; } }
        public IW_ValueCheckFlagStore TargetFlag { get { return targetFlag_; } }
        public bool ExecNoActive { get { return execNoActive_; } }

        public enum TargetType {
            Int,Float,String
        }

        [System.Serializable]
        public class Assigns
        {
            [SerializeField] public TargetType targetType_;     // 反映先の型
            [SerializeField] public string command_ = "";		// 反映時に行う処理命令
            [SerializeField] public string targetName_ = "";	// 値の名前
            /// <summary>
            /// -1 marks the flag position as not set.
            /// </summary>
            [SerializeField] public int targetAssign_ = -1;	// Flag値の位置 -1で未設定とする
        }

        /// <summary>
        /// Holds one value in int, float and string fields; the string starts empty rather than
        /// null.
        /// </summary>
        public class AssignedValue
        {
            public int intValue_;			// 整数値
            public float floatValue_;		// 浮動小数値
            public string strValue_ = "";	// 文字列
        }
    }
}
