/*
 * Checks a value against lists of comparison conditions set in the inspector and collects the
 * target ids of the lists that match. A subclass supplies the value and its Execute lists, then
 * passes them to CheckValue. CheckValue sends each valid, non-empty Execute to CheckCondition.
 * CheckCondition combines the CheckCompare result of each condition by And or Or. CheckCompare
 * turns the sign from CompareType into a true or false result for the chosen operator. Here
 * PollingCheck only returns always_, and SearchExecute finds nothing.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;

using UnityEngine;
using IwSdk;
using IwSdk.Common;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
    [AddComponentMenu("")]
    public class IW_ValueCheckBase : MonoBehaviour
    {

        [SerializeField] private string mark_ = "";

        /// <summary>
        /// PollingCheck reports true whenever this is set: the base returns it directly, and
        /// IW_ValueCheckInteger ORs it with its change test.
        /// </summary>
        [SerializeField] protected bool always_;

        public string Mark {
            get { return mark_; }
        }

        public virtual bool PollingCheck( ) {
            return always_;
        }
        /// <summary>
        /// The base leaves execId untouched and returns false; subclasses override it to feed their
        /// own value into CheckValue.
        /// </summary>
        public virtual bool SearchExecute( ref List<int> execId ) {
            return false;
        }

        /// <summary> 比較関係 </summary>
        public enum Compare
        {
            None,
            Always,         //!< 必ずTRUE
            Equal,          //!< 等しい
            NotEqual,       //!< 等しくない
            Greater,        //!< より大きい
            GreaterEqual,   //!< 以上（より大きいか等しい）
            Lesser,         //!< より小さい
            LesserEqual,    //!< 以下（より小さいか等しい）
            Flag,           //!< ビット列として比較真
            NotFlag,        //!< ビット列として比較真以外
        };

        /// <summary> 条件の結合方法 </summary>
        public enum AndOr
        {
            And,
            Or,
        };

        [Serializable]
        public class CompareData
        {
            [SerializeField] public int         compareInt_;
            [SerializeField] public ulong       compareUlong_;
            [SerializeField] public string      compareString_ = "";
            [SerializeField] public float       compareFloat_;
            [SerializeField] public double      compareDouble_;

            [SerializeField] public CheckTarget checkTarget_;
            [SerializeField] public int checkFlagAssign_;
            [SerializeField] public Compare     operate_;

            /// <summary> いろいろな型の比較を行う </summary>
            public int CompareType<T>( T val, System.Type type ) where T : System.IComparable {

                // The comparand is chosen by the passed type, not by checkTarget_, so only the
                // field for that type is read. With val 5 and compareInt_ 3 the result is
                // positive. Any type not listed returns 0, which Equal, GreaterEqual and
                // LesserEqual then count as a match.
                if( type == typeof( int ) ) {
                    return val.CompareTo( compareInt_ );
                }

                if( type == typeof( ulong ) ) {
                    return val.CompareTo( compareUlong_ );
                }

                if( type == typeof( float ) ) {
                    return val.CompareTo( compareFloat_ );
                }

                if( type == typeof( double ) ) {
                    return val.CompareTo( compareDouble_ );
                }

                if( type == typeof( string ) ) {
                    return val.CompareTo( compareString_ );
                }
                return 0;

            }
            /// <summary>
            /// Returns the bits shared with compareInt_: for 6 &amp; 3 it returns 2, and zero means
            /// no bit is shared.
            /// </summary>
            public int FlagCheck( int val ) {
                return ( val & compareInt_ );
            }
        }

        [Serializable]
        public class Execute
        {
            [SerializeField]    public AndOr                andOr_;
            public virtual CompareData[] GetConditions() {
                // The base returns an empty array, so CheckValue skips an Execute that is not
                // overridden.
                return new CompareData[ 0 ];
            }
            [SerializeField] public bool                    isValid_ = true;
            /// <summary>
            /// CheckValue appends this id to execId when the conditions match; the default is -1.
            /// </summary>
            [SerializeField] public int targetId_ = -1;
        }
        /// <summary> 測定対象 </summary>
        public enum CheckTarget
        {
            None,
            Int,
            Float,
            String,
        }

        /// <summary> 比較してチェック </summary>
        public bool CheckCompare<T>( T checkValue, CompareData cmp ) where T : System.IComparable {
            // The sign is computed before the operator is read, even for Always and the flag
            // cases. None, and any operator not listed, leave the result false.
            int compareResult = cmp.CompareType<T>( checkValue, typeof( T ) );
            bool checkResult = false;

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
            case Compare.Greater:
                if( compareResult > 0 ) {
                    checkResult = true;
                }
                break;
            case Compare.GreaterEqual:
                if( compareResult >= 0 ) {
                    checkResult = true;
                }
                break;
            case Compare.Lesser:
                if( compareResult < 0 ) {
                    checkResult = true;
                }
                break;
            case Compare.LesserEqual:
                if( compareResult <= 0 ) {
                    checkResult = true;
                }
                break;

            case Compare.Flag:
                // 型がintだけ
                if( ( typeof( T ) == typeof( int ) ) && ( Convert.ToInt32( checkValue ) & cmp.compareInt_ ) != 0 ) {
                    checkResult = true;
                }
                break;
            case Compare.NotFlag:
                // 型がintだけ
                if( typeof( T ) == typeof( int ) && ( Convert.ToInt32( checkValue ) & cmp.compareInt_ ) == 0 ) {
                    checkResult = true;
                }
                break;
            }
            return checkResult;
        }

        /// <summary> 値チェック条件配列判定 </summary>
        public bool CheckCondition<T>( T checkValue, Execute exec ) where T : System.IComparable {
            // Starts true so an empty condition list passes for And; for Or, each miss clears
            // this, so the result is true only when some condition matches.
            bool checkResult = true;
            // And stops at the first miss: [hit, miss] ends false. Or stops at the first hit:
            // [miss, hit] sets false, then true, and breaks.
            foreach( CompareData cmp in exec.GetConditions() ) {
                if( !CheckCompare( checkValue, cmp ) ) {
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
        public bool CheckValue<T>( T checkValue, Execute[] checkList, ref List<int> execId ) where T : System.IComparable {
            bool searchResult = false;

            // Entries are tested in list order, and each valid entry with conditions is checked.
            for( int i = 0; i< checkList.Length; ++ i ) {
                if( checkList[ i ].isValid_ && checkList[ i ].GetConditions().Length > 0 ) {
                    if( CheckCondition( checkValue, checkList[ i ] ) ) {
                        // Several entries with the same targetId_ add it only once. searchResult
                        // turns true only when a new id is added, so a match on an id already in
                        // execId leaves it false.
                        if( !execId.Contains( checkList[ i ].targetId_ ) ) {
                            execId.Add( checkList[ i ].targetId_ );
                            searchResult = true;
                        }
                    }
                }
            }
            return searchResult;
        }
    }
}
