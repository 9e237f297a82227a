/*
 * Tracks a colour supplied through SetNowColor and reports two things. PollingCheck says whether
 * red, green or blue has moved by more than the tolerance since the last reported colour, and
 * SearchExecute collects the target ids of every valid rule whose colour conditions pass. Awake
 * seeds both the current colour and the last reported colour from initialColor_. Rule conditions
 * go through CompareWithAllowableError, which applies the tolerance to each channel.
 * CheckCompareColor is a separate exact-match test that offers only Always, Equal and NotEqual.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using IwSdk.Common;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
    /// <summary>
    /// Watches a colour and compares it per channel with an integer tolerance on the 0 to 255
    /// scale; alpha is converted but never compared.
    /// </summary>
    public class IW_ValueCheckColor : IW_ValueCheckBase
    {
        [Serializable]
        public class CompareDataColor : CompareData
        {
            /// <summary>
            /// The colour a condition is measured against. The colour checks here read only this
            /// and operate_, not the inherited numeric fields or checkTarget_.
            /// </summary>
            [SerializeField] public Color compareColor_ = Color.black;
        }

        [Serializable]
        public class ExecuteColor : Execute
        {
            [SerializeField] public List<CompareDataColor>   conditionColor_ = new List<CompareDataColor>();

            /// <summary>
            /// Copies the colour list into a new array on each call, so code that works on plain
            /// CompareData can see these conditions; the colour path in this class walks
            /// conditionColor_ directly instead.
            /// </summary>
            public override CompareData[] GetConditions() {
                var conditions = conditionColor_.ToArray();
                return conditions;
            }
        }

        /// <summary>
        /// Rules are checked in list order by SearchExecute, and each one adds its targetId_ at
        /// most once.
        /// </summary>
        [SerializeField]  public List<ExecuteColor> executeColor_ = new List<ExecuteColor>();

        [SerializeField] protected Color initialColor_ = Color.black;
        /// <summary>
        /// The current colour, not serialized; it changes only in Awake and SetNowColor.
        /// </summary>
        protected Color targetColor_ = Color.black;
        /// <summary>
        /// The colour as of the last reported change; PollingCheck measures drift against this.
        /// </summary>
        protected Color oldColor_ = Color.black;

        /// <summary>
        /// Tolerance in 0 to 255 steps; 0 requires exact channel equality after truncation.
        /// </summary>
        [SerializeField] private int allowableError_ = 0;

        /// <summary> 対象に現在の色を指定 </summary>
        /// <param name="col"> 現在の色 </param>
        public void SetNowColor( Color col ) {
            targetColor_ = col;
        }

        private void Awake() {
            // Both start equal so the first poll does not report a change unless SetNowColor moved
            // the colour.
            oldColor_ = targetColor_ = initialColor_;
        }
        /// <summary> ポーリングでのチェック </summary>
        public override bool PollingCheck() {
            bool result = false;

            int newR, newG, newB, newA;
            ToInt( targetColor_, out newR, out newG, out newB, out newA );

            int oldR, oldG, oldB, oldA;
            ToInt( oldColor_, out oldR, out oldG, out oldB, out oldA );

            // Alpha is left out of the differences, so a change in alpha alone never makes polling
            // fire.
            int diffR = newR - oldR;
            int diffG = newG - oldG;
            int diffB = newB - oldB;

            // 誤差が設定以上ならdirtyをtrueにして, 古い色を更新
            if( Mathf.Abs( diffR ) > allowableError_ || Mathf.Abs( diffG ) > allowableError_ || Mathf.Abs( diffB ) > allowableError_ ) {
                // The reference moves only when a change is reported, so small steps add up: with
                // tolerance 2 and old red 100, red 102 does not fire, but red 103 does and becomes
                // the new reference.
                oldColor_ = targetColor_;
                result = true;
            }
            // always_ forces true without moving oldColor_, so a later real change is still
            // measured from the last reported colour.
            return ( result || always_ );
        }
        /// <summary> 実行とチェック </summary>
        public override bool SearchExecute( ref List<int> execId ) {
            // Evaluates the current colour whether or not PollingCheck reported a change.
            return CheckValueColor( targetColor_, ref execId );
        }

        /// <summary> 比較してチェック </summary>
        public bool CheckCompareColor( Color checkValue, CompareDataColor cmp ) {
            // とりあえず色が一致してるか否かでチェック
            int compareResult = 0;
            // Uses the Color == operator rather than the integer tolerance used by the rule path.
            if( cmp.compareColor_ == checkValue ) {
                compareResult = 0;
            }
            else {
                compareResult = 1;
            }

            bool checkResult = false;

            // Only Always, Equal and NotEqual are handled; every other operator gives false here.
            switch( cmp.operate_ ) {
            case Compare.Always:
                checkResult = true;
                break;
            case Compare.Equal:
                if( compareResult == 0 ) {
                    checkResult = true;
                }
                break;
            case Compare.NotEqual:
                if( compareResult != 0 ) {
                    checkResult = true;
                }
                break;
            }
            return checkResult;
        }

        /// <summary> 値チェック条件配列判定 </summary>
        bool CheckConditionColor( Color checkValue, ExecuteColor exec ) {
            // Same and/or rule as the base: an Or list with no match ends false.
            bool checkResult = true;
            foreach( CompareDataColor cmp in exec.conditionColor_ ) {
                // Each condition uses the tolerance comparison and its own operate_;
                // CheckCompareColor is not involved.
                if( !CompareWithAllowableError( cmp.operate_, checkValue, cmp.compareColor_ ) ) {
                    // OR式は1つでもtrueを引かなければ表の全てのtrueを引けない
                    if( exec.andOr_ == AndOr.Or ) {
                        checkResult = false;
                        continue;
                    }
                    checkResult = false;
                    break;
                }
                else {
                    if( exec.andOr_ == AndOr.Or ) {
                        checkResult = true;
                        break;
                    }
                }
            }
            return checkResult;
        }
        /// <summary> 実行とチェック </summary>
        bool CheckValueColor( Color checkValue, ref List<int> execId ) {
            bool searchResult = false;
            for( int i = 0; i < executeColor_.Count; ++i ) {
                // Rules with no conditions are skipped entirely rather than passing as an empty
                // And.
                if( executeColor_[ i ].isValid_ && executeColor_[ i ].conditionColor_.Count > 0 ) {
                    if( CheckConditionColor( checkValue, executeColor_[ i ] ) ) {
                        if( !execId.Contains( executeColor_[ i ].targetId_ ) ) {
                            execId.Add( executeColor_[ i ].targetId_ );
                            searchResult = true;
                        }
                    }
                }
            }
            return searchResult;
        }

        /// <summary>
        /// Truncates rather than rounds: 0.5 gives 127, not 128; channels outside 0 to 1 are not
        /// clamped.
        /// </summary>
        public static void ToByte( Color col, out byte r, out byte g, out byte b, out byte a ) {
            r = (byte)( col.r * 255 );
            g = (byte)( col.g * 255 );
            b = (byte)( col.b * 255 );
            a = (byte)( col.a * 255 );
        }
        /// <summary>
        /// Same truncation as ToByte but into int, so values outside 0 to 1 keep their size and
        /// sign: a channel of 2.0 gives 510.
        /// </summary>
        public static void ToInt( Color col, out int r, out int g, out int b, out int a ) {
            r = (int)( col.r * 255 );
            g = (int)( col.g * 255 );
            b = (int)( col.b * 255 );
            a = (int)( col.a * 255 );
        }

        // 各要素に対して、誤差を許容して必要な比較操作を実行する関数
        private bool CompareWithAllowableError( Compare operation, Color inputColor, Color checkColor ) {
            bool checkResult = false;

            int inputR, inputG, inputB, inputA;
            ToInt( inputColor, out inputR, out inputG, out inputB, out inputA );

            int checkR, checkG, checkB, checkA;
            ToInt( checkColor, out checkR, out checkG, out checkB, out checkA );

            // Each difference is input minus reference, so a positive value means the input
            // channel is higher.
            int diffR = inputR - checkR;
            int diffG = inputG - checkG;
            int diffB = inputB - checkB;

            // None, Flag and NotFlag match no case and give false.
            switch( operation ) {
            case Compare.Equal:
                // 誤差の範囲内で等しいかどうかをチェック
                if( Mathf.Abs( diffR ) <= allowableError_ &&
                    Mathf.Abs( diffG ) <= allowableError_ &&
                    Mathf.Abs( diffB ) <= allowableError_ ) {
                    checkResult = true;
                }
                break;
            case Compare.NotEqual:
                // 誤差の範囲内で等しくないかどうかをチェック
                if( Mathf.Abs( diffR ) > allowableError_ ||
                    Mathf.Abs( diffG ) > allowableError_ ||
                    Mathf.Abs( diffB ) > allowableError_ ) {
                    checkResult = true;
                }
                break;
            // The tolerance loosens strict ordering. With tolerance 3, input red 98 against 100
            // gives a difference of -2, which is above -3 and so counts as greater. Only with
            // tolerance 0 must every channel be strictly larger.
            case Compare.Greater:
                // 誤差を考慮して、inputColorの各要素がcheckColorの各要素より大きいかどうかをチェック
                if( diffR > -allowableError_ && diffG > -allowableError_ && diffB > -allowableError_ ) {
                    checkResult = true;
                }
                break;
            case Compare.GreaterEqual:
                // 誤差を考慮して、inputColorの各要素がcheckColorの各要素以上であるかどうかをチェック
                if( diffR >= -allowableError_ && diffG >= -allowableError_ && diffB >= -allowableError_ ) {
                    checkResult = true;
                }
                break;
            // Mirror of Greater: with tolerance 3, a channel 2 above the reference still counts as
            // lesser.
            case Compare.Lesser:
                // 誤差を考慮して、inputColorの各要素がcheckColorの各要素より小さいかどうかをチェック
                if( diffR < allowableError_ && diffG < allowableError_ && diffB < allowableError_ ) {
                    checkResult = true;
                }
                break;
            case Compare.LesserEqual:
                // 誤差を考慮して、inputColorの各要素がcheckColorの各要素以下であるかどうかをチェック
                if( diffR <= allowableError_ && diffG <= allowableError_ && diffB <= allowableError_ ) {
                    checkResult = true;
                }
                break;
            case Compare.Always:
                checkResult = true;
                break;
            }
            return checkResult;
        }
    }
}
