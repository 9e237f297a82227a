/*
 * Describes one Animator parameter by its hashed name, its kind and whether it is sent to other
 * players, and maps Unity's parameter types onto its own enum. Equality covers all three fields,
 * so instances can serve as dictionary keys.
 */
using System;
using UnityEngine;

namespace Delta.Avatar.Animation
{
    /// <summary>
	/// 角色動畫參數類別 (Bool, Float,  Int,  Trigger)
	/// 內容: 參數索引 (參數名稱的雜湊)、參數類別、是否要向其他玩家同步動畫數值參數
	/// </summary>
    [Serializable]
    public class AnimationParameter
    {
        /// <summary>
        /// 角色動畫參數類別
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// None is 0, so a field never set reads as None; the rest number 1 to 4 in order, so
            /// reordering them changes values already serialized as numbers.
            /// </summary>
            None = 0,
            Float,
            Int,
            Bool,
            Trigger
        }

        public int Index;                   //參數索引 (Animator.StringToHash 轉換過)
        public Type ParamType;              //是什麼動畫參數類別
        public bool Sync = true;            //是否向其他玩家同步動畫參數

        public AnimationParameter()
        {
            Index = -1;
            ParamType = Type.None;
            Sync = true;
        }

        public AnimationParameter(int index, Type type, bool sync)
        {
            Index = index;
            ParamType = type;
            Sync = sync;
        }

        public AnimationParameter(AnimationParameter other)
        {
            Index = other.Index;
            ParamType = other.ParamType;
            Sync = other.Sync;
        }

        /// <summary>
        /// Any Unity parameter type not listed below maps to None.
        /// </summary>
        public static Type ConvertType(AnimatorControllerParameterType type)
        {
            switch (type)
            {
                case AnimatorControllerParameterType.Bool:
                    return Type.Bool;
                case AnimatorControllerParameterType.Float:
                    return Type.Float;
                case AnimatorControllerParameterType.Int:
                    return Type.Int;
                case AnimatorControllerParameterType.Trigger:
                    return Type.Trigger;
                default:
                    return Type.None;
            }
        }

        /// <summary>
        /// Sync is left out of the hash but kept in Equals, so parameters that differ only in Sync
        /// hash alike yet stay separate keys.
        /// </summary>
        public override int GetHashCode()
        {
            return Index.GetHashCode() ^ ParamType.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            AnimationParameter other = obj as AnimationParameter;
            if (other == null)
                return false;

            return (other.Index == this.Index) && (other.ParamType == this.ParamType) && (other.Sync == this.Sync);
        }
    }
}
