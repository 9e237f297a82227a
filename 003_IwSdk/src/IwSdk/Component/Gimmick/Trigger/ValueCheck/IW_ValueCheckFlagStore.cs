/*
 * Holds named int, float and string flags, tracks which ones changed, and decides which rule
 * target ids should run. Values change either through the SetImmidiate setters or by unpacking a
 * buffer in StoreValue, and both paths mark flags dirty. PollingCheck reports whether anything is
 * dirty. SearchExecute evaluates the rules that read a dirty flag, or every rule after
 * ExecuteSwitch, and then clears all marks. A separate scratch buffer is filled by
 * LoadValueToTemporary and edited in place by the SetTemporary methods in the same layout
 * StoreValue reads. Initialize must run before any setter, because the dirty lists it builds are
 * indexed by flag position.
 */
using System.Collections.Generic;
using System.Text;
using System;

using UnityEngine;
using IwSdk.Common;

namespace IwSdk.Component.Gimmick.Trigger.ValueCheck
{
    /// <summary>
    /// Holds named int, float and string flags, checks rules against them, and packs them into a
    /// byte buffer: all ints, then all floats, then each string as a 2-byte length followed by its
    /// UTF-8 bytes.
    /// </summary>
    public class IW_ValueCheckFlagStore : IW_ValueCheckBase
    {
        /// <summary>
        /// Only the field initializer uses this; Initialize replaces the buffer with one of
        /// totalByte_ bytes.
        /// </summary>
        public const int MAX_BYTE = 128;
        /// <summary>
        /// Width of each string's length prefix, which is written and read as a ushort.
        /// </summary>
        public const int STRING_SIZE_SIZE = 2;

        [Serializable]
        public class FlagIntValue
        {
            [SerializeField] public int flag_;
            [SerializeField] public string flagName_ = "";
        }
        [Serializable]
        public class FlagFloatValue
        {
            [SerializeField] public float flag_;
            [SerializeField] public string flagName_ = "";
        }
        [Serializable]
        public class FlagStringValue
        {
            /// <summary>
            /// Upper bound in UTF-8 bytes, not characters, and the space reserved for this string
            /// in the buffer.
            /// </summary>
            [SerializeField] public int maxLength_ = 0;
            /// <summary>
            /// Current value; StoreValue does not check it against maxLength_, but the SetImmidiate
            /// setters do.
            /// </summary>
            [SerializeField] public string flag_ = "";
            [SerializeField] public string flagName_ = "";
        }

        [Serializable]
        public class ExecuteFlag : Execute
        {
            /// <summary>
            /// Each condition picks its flag through checkTarget_ and checkFlagAssign_, an index
            /// into the matching list. The compare value comes from compareInt_, compareFloat_ or
            /// compareString_, chosen by the flag's type.
            /// </summary>
            [SerializeField]    public List<CompareData>             condition_ = new List<CompareData>();
        }


        /// <summary>
        /// A flag's position in its list is its assign index and fixes its place in the buffer, so
        /// reordering the list changes the layout.
        /// </summary>
        [SerializeField] private List<FlagIntValue> intFlag_ = new List<FlagIntValue>();
        [SerializeField] private List<FlagFloatValue> floatFlag_ = new List<FlagFloatValue>();
        [SerializeField] private List<FlagStringValue> stringFlag_ = new List<FlagStringValue>();

        [SerializeField]    public List<ExecuteFlag>    execute_ = new List<ExecuteFlag>();

        /// <summary>
        /// Buffer size set by CalcTotalByte; Initialize allocates exactly this many bytes.
        /// </summary>
        [SerializeField]    private int                 totalByte_;
        /// <summary>
        /// When set, value changes never trigger polling or rule checks; only always_ or
        /// ExecuteSwitch do.
        /// </summary>
        [SerializeField]    private bool                noDirty_;

        /// <summary>
        /// Replaced in Initialize by an array of totalByte_ bytes; packing and the SetTemporary
        /// methods write into it.
        /// </summary>
        private byte[]                                  temporaryArray_ = new byte[ MAX_BYTE ];

        /// <summary>
        /// These lists run parallel to the flag lists and are filled once in Initialize. Setters,
        /// StoreValue and DirtyCheck index them by assign.
        /// </summary>
        private List<bool>                              dirtyInt_ = new List<bool>();
        private List<bool>                              dirtyFloat_ = new List<bool>();
        private List<bool>                              dirtyString_ = new List<bool>();

        /// <summary>
        /// Values the flags held when Initialize ran; SetTemporaryInitializeValue writes them back
        /// into the buffer.
        /// </summary>
        private List<int>                               initInt_ = new List<int>();
        private List<float>                             initFloat_ = new List<float>();
        private List<string>                            initString_ = new List<string>();

        /// <summary>
        /// When set, the next SearchExecute checks every valid rule regardless of dirty marks;
        /// ClearDirty resets it.
        /// </summary>
        private bool                                    executeSwitch_ = false;
        /// <summary>
        /// Starts false; FirstDirty sets it true and nothing here sets it back.
        /// </summary>
        private bool                                    isDataValid = false;

        private bool                                    initialized_ = false;

        public int TotalByte {
            get { return totalByte_; }
        }
        /// <summary>
        /// Sizes the buffer for the worst case: 2 ints, 1 float and strings of max 8 and 4 give 8 +
        /// 4 + (2+8) + (2+4) = 28 bytes.
        /// </summary>
        public void CalcTotalByte() {
            // Four bytes for each int and each float, matching the sizes BitConverter produces for
            // them.
            totalByte_ = intFlag_.Count * 4 + floatFlag_.Count * 4;
            for( int i = 0; i < stringFlag_.Count; ++i ) {
                totalByte_ += STRING_SIZE_SIZE;
                totalByte_ += stringFlag_[ i ].maxLength_;
            }
        }
        public bool GetIntFlagName( int assign, out string flagName ) {
            flagName = "";
            // An out-of-range assign returns false with an empty name.
            if( 0 <= assign && assign < intFlag_.Count ) {
                flagName = intFlag_[ assign ].flagName_;
                return true;
            }
            return false;
        }
        public bool GetFloatFlagName( int assign, out string flagName ) {
            flagName = "";
            if( 0 <= assign && assign < floatFlag_.Count ) {
                flagName = floatFlag_[ assign ].flagName_;
                return true;
            }
            return false;
        }
        public bool GetStringFlagName( int assign, out string flagName ) {
            flagName = "";
            if( 0 <= assign && assign < stringFlag_.Count ) {
                flagName = stringFlag_[ assign ].flagName_;
                return true;
            }
            return false;
        }

        public int GetIntFlagAssignByName( string flagName, bool ignoreCase = false ) {
            for( int index = 0; index < intFlag_.Count; ++ index ) {
                // A result of 0 means the names match. The first matching index is returned, and
                // -1 when there is no match.
                if( string.Compare( intFlag_[ index ].flagName_, flagName, ignoreCase ) == 0 ) {
                    return index;
                }
            }
            return -1;
        }
        public int GetFloatFlagAssignByName( string flagName, bool ignoreCase = false ) {
            for( int index = 0; index < floatFlag_.Count; ++index ) {
                if( string.Compare( floatFlag_[ index ].flagName_, flagName, ignoreCase ) == 0 ) {
                    return index;
                }
            }
            return -1;
        }
        public int GetStringFlagAssignByName( string flagName, bool ignoreCase = false ) {
            for( int index = 0; index < stringFlag_.Count; ++index ) {
                if( string.Compare( stringFlag_[ index ].flagName_, flagName, ignoreCase ) == 0 ) {
                    return index;
                }
            }
            return -1;
        }

        public byte[]   TemporaryArray {
            // Returns the live buffer itself, so callers see, and can change, what the
            // SetTemporary methods write.
            get { return temporaryArray_; }
        }

        private void Awake() {
            Initialize();
        }
        public void Initialize() {
            // Guarded so calling it before Awake and again from Awake does not double the dirty
            // and initial lists.
            if( initialized_ ) { return; }

            for( int i = 0; i < intFlag_.Count; ++i ) {
                dirtyInt_.Add( false );
            }
            for( int i = 0; i < floatFlag_.Count; ++i ) {
                dirtyFloat_.Add( false );
            }
            for( int i = 0; i < stringFlag_.Count; ++i ) {
                dirtyString_.Add( false );
            }
            for( int i = 0; i < intFlag_.Count; ++i ) {
                initInt_.Add( intFlag_[ i ].flag_ );
            }
            for( int i = 0; i < floatFlag_.Count; ++i ) {
                initFloat_.Add( floatFlag_[ i ].flag_ );
            }
            for( int i = 0; i < stringFlag_.Count; ++i ) {
                initString_.Add( stringFlag_[ i ].flag_ );
            }


            // Sized from the serialized totalByte_, so CalcTotalByte must have run after the flag
            // lists last changed, or packing can run past the end.
            temporaryArray_ = new byte[ totalByte_ ];

            initialized_ = true;
        }

        /// <summary>
        /// Resets every dirty mark and the switch; SearchExecute calls it at the end of each pass.
        /// </summary>
        void ClearDirty() {
            for( int i = 0; i < intFlag_.Count; ++i ) {
                dirtyInt_[ i ] = false;
            }
            for( int i = 0; i < floatFlag_.Count; ++i ) {
                dirtyFloat_[ i ] = false;
            }
            for( int i = 0; i < stringFlag_.Count; ++i ) {
                dirtyString_[ i ] = false;
            }
            executeSwitch_ = false;
        }

        /// <summary> 即時実行用にチェックを通す </summary>
        public void ExecuteSwitch() {
            executeSwitch_ = true;
        }

        /// <summary> ポーリングでのチェック </summary>
        public override bool PollingCheck() {
            // The order matters: always_ and a pending ExecuteSwitch win over noDirty_.
            if( always_ ) { return true; }
            if( executeSwitch_ ) { return true; }
            if( noDirty_ ) { return false; }
            for( int i = 0; i < dirtyInt_.Count; ++i ) {
                if( dirtyInt_[ i ] ) { return true; }
            }
            for( int i = 0; i < dirtyFloat_.Count; ++i ) {
                if( dirtyFloat_[ i ] ) { return true; }
            }
            for( int i = 0; i < dirtyString_.Count; ++i ) {
                if( dirtyString_[ i ] ) { return true; }
            }
            return false;
        }

        /// <summary>
        /// True when any flag this rule reads has changed since the last search; assign must be a
        /// valid index for its list or this throws.
        /// </summary>
        private bool DirtyCheck( ExecuteFlag exec ) {
            // With noDirty_ set, no rule passes this test, so SearchExecute evaluates rules only
            // while executeSwitch_ is set.
            if( noDirty_ ) { return false; }

            bool result = false;
            foreach( CompareData cmp in exec.condition_ ) {
                CheckTarget target = cmp.checkTarget_;
                int assign = cmp.checkFlagAssign_;
                switch( target ) {
                case CheckTarget.Int:
                    if( dirtyInt_[ assign ] ) {
                        result = true;
                    }
                    break;
                case CheckTarget.Float:
                    if( dirtyFloat_[ assign ] ) {
                        result = true;
                    }
                    break;
                case CheckTarget.String:
                    if( dirtyString_[ assign ] ) {
                        result = true;
                    }
                    break;
                }
                // Stops at the first dirty flag it finds; conditions whose target is None never
                // count as dirty.
                if( result ) { break; }
            }
            return result;
        }

        /// <summary> 実行とチェック </summary>
        public override bool SearchExecute( ref List<int> execId ) {
            int matchCount = 0;
            for( int i = 0; i < execute_.Count; ++i ) {
                ExecuteFlag execFlag = execute_[ i ];
                if( execFlag.isValid_ && execFlag.condition_.Count > 0 ) {
                    // The switch short-circuits the check, so DirtyCheck and its index lookups are
                    // skipped while it is set.
                    if( executeSwitch_ || DirtyCheck( execFlag ) ) {
                        // And starts true and Or starts false, so as in the base an Or list with
                        // no match fails here.
                        bool allMatch = ( execFlag.andOr_ == AndOr.Or ) ? false : true;
                        foreach( CompareData cmp in execFlag.condition_ ) {
                            bool cmpMatch = false;

                            CheckTarget target = cmp.checkTarget_;
                            int assign = cmp.checkFlagAssign_;
                            // A condition whose target is None leaves cmpMatch false.
                            switch( target ) {
                            case CheckTarget.Int:
                                // The value is passed with T as int, so CompareType reads
                                // compareInt_ and Flag or NotFlag can match. For a float flag, T
                                // is float, so Flag and NotFlag always fail.
                                cmpMatch = CheckCompare( intFlag_[ assign ].flag_, cmp );
                                break;
                            case CheckTarget.Float:
                                cmpMatch = CheckCompare( floatFlag_[ assign ].flag_, cmp );
                                break;
                            case CheckTarget.String:
                                cmpMatch = CheckCompare( stringFlag_[ assign ].flag_, cmp );
                                break;
                            }
                            if( !cmpMatch ) {
                                // OR式は1つでもtrueを引かなければ表の全てのtrueを引けない
                                if( execFlag.andOr_ == AndOr.Or ) {
                                    // A miss in an Or list leaves allMatch as it was and moves on,
                                    // so an Or rule passes only if a later condition matches.
                                    continue;
                                }
                                allMatch = false;
                                break;
                            }
                            else {
                                if( execFlag.andOr_ == AndOr.Or ) {
                                    allMatch = true;
                                    break;
                                }
                            }
                        }
                        if( allMatch ) {
                            // An id already in execId, from an earlier rule or from the caller, is
                            // not added again and does not count as a match.
                            if( !execId.Contains( execFlag.targetId_ ) ) {
                                execId.Add( execFlag.targetId_ );
                                matchCount ++;
                            }
                        }
                    }
                }
            }
            // Dirty flags and the switch clear after every search, even when nothing matched, so
            // each change is reported once.
            ClearDirty();
            // True only when at least one new id was added.
            return ( matchCount > 0 );
        }

        /// <summary> 永続情報を一時保存領域に保存 </summary>
        public void StoreValue( byte[] byteMax512 ) {
            // Reads the layout that LoadValueToTemporary writes. If the array is too short for
            // these offsets, BitConverter throws.
            int index = 0;
            // On the first call every flag is marked dirty so all rules get evaluated once with
            // the restored values.
            FirstDirty();
            for( int i = 0; i < intFlag_.Count; ++i ) {
                int old = intFlag_[ i ].flag_;
                intFlag_[ i ].flag_ = BitConverter.ToInt32( byteMax512, index );
                // A flag is marked only when its value actually differs; on the first call
                // FirstDirty has already marked every flag.
                if( old != intFlag_[ i ].flag_ ) { dirtyInt_[ i ] = true; }
                index += 4;
            }
            for( int i = 0; i < floatFlag_.Count; ++i ) {
                float old = floatFlag_[ i ].flag_;
                floatFlag_[ i ].flag_ = BitConverter.ToSingle( byteMax512, index );
                if( old != floatFlag_[ i ].flag_ ) { dirtyFloat_[ i ] = true; }
                index += 4;
            }
            for( int i = 0; i < stringFlag_.Count; ++i ) {
                string old = stringFlag_[ i ].flag_;

                // Each string is read at its stored length, not at maxLength_, so the offset of
                // the next string depends on the one before.
                ushort size = BitConverter.ToUInt16( byteMax512, index );
                index += STRING_SIZE_SIZE;
                // The extra byte is never read; decoding uses only size bytes.
                byte[] strByte = new byte[ size + 1 ];
                Array.Copy( byteMax512, index, strByte, 0, size );
                // Decodes exactly size bytes. The stored string is not checked against maxLength_
                // here.
                stringFlag_[ i ].flag_ = Encoding.UTF8.GetString( strByte, 0, size );
                if( old != stringFlag_[ i ].flag_ ) { dirtyString_[ i ] = true; }
                index += size;
            }
        }

        /// <summary> 最初だけDirtyさせる </summary>
        public bool FirstDirty() {
            // Takes effect once per instance; later calls return false and change nothing.
            if( !isDataValid ) {
                for( int i = 0; i < dirtyInt_.Count; ++i ) {
                    dirtyInt_[ i ] = true;
                }
                for( int i = 0; i < dirtyFloat_.Count; ++i ) {
                    dirtyFloat_[ i ] = true;
                }
                for( int i = 0; i < dirtyString_.Count; ++i ) {
                    dirtyString_[ i ] = true;
                }
                isDataValid = true;
                return true;
            }
            return false;
        }

        /// <summary> 今保持しているフラグを一時保存領域に保存する </summary>
        public void LoadValueToTemporary() {
            // Writes the current values in the layout StoreValue reads. Strings are packed at
            // their actual byte length, so the total stays within totalByte_ only while each
            // string fits its maxLength_.
            int index = 0;
            for( int i = 0; i < intFlag_.Count; ++i ) {
                foreach( byte data in BitConverter.GetBytes( intFlag_[ i ].flag_ ) ) {
                    temporaryArray_[ index ] = data;
                    index ++;
                }
            }
            for( int i = 0; i < floatFlag_.Count; ++i ) {
                foreach( byte data in BitConverter.GetBytes( floatFlag_[ i ].flag_ ) ) {
                    temporaryArray_[ index ] = data;
                    index ++;
                }
            }
            for( int i = 0; i < stringFlag_.Count; ++i ) {
                byte[] newData = Encoding.UTF8.GetBytes( stringFlag_[ i ].flag_ );

                // 文字列長さ
                foreach( byte data in BitConverter.GetBytes( (ushort)newData.Length ) ) {
                    temporaryArray_[ index ] = data;
                    index ++;
                }
                // 文字列実体
                foreach( byte data in newData ) {
                    temporaryArray_[ index ] = data;
                    index++;
                }
            }
        }

        /// <summary> 一時保存領域の所定の場所にセット </summary>
        public bool SetTemporaryInt( int val, int assign ) {
            bool result = false;
            if( 0 <= assign && assign < intFlag_.Count ) {
                // Ints sit at assign * 4, so int 2 takes bytes 8 to 11.
                Array.Copy( BitConverter.GetBytes( val ), 0, temporaryArray_, assign * 4, 4 );
                result = true;
            }
            return result;
        }

        /// <summary> 一時保存領域の所定の場所にセット </summary>
        public bool SetTemporaryFloat( float val, int assign ) {
            bool result = false;
            // Floats follow all ints: with 3 ints, float 1 starts at 12 + 4 = 16.
            int offset = intFlag_.Count * 4;
            if( 0 <= assign && assign < floatFlag_.Count ) {
                Array.Copy( BitConverter.GetBytes( val ), 0, temporaryArray_, assign * 4 + offset, 4 );
                result = true;
            }
            return result;
        }

        /// <summary> 一時保存領域の所定の場所にセット </summary>
        public bool SetTemporaryString( string val, int assign ) {
            bool result = false;
            // Strings begin after all ints and floats: with 2 ints and 1 float, at byte 12.
            int offset = intFlag_.Count * 4;
            offset += floatFlag_.Count * 4;

            if( 0 <= assign && assign < stringFlag_.Count ) {

                byte[] newData = Encoding.UTF8.GetBytes( val );
                // Rejected before writing, so an over-long value leaves the buffer unchanged and
                // returns false.
                if( newData.Length > stringFlag_[ assign ].maxLength_ ) {
                    IWLog.Error( "SetTemporaryString range error " + val + " maxLength=" + stringFlag_[ assign ].maxLength_, 1ul );
                    return result;
                }
                byte[] newDataMark = BitConverter.GetBytes( (ushort)newData.Length );

                // 指定以前のオフセットを算出
                for( int i = 0; i < assign; ++i ) {
                    // Walks the length prefixes of the earlier strings to find where this one
                    // starts, so the buffer must already hold a valid packed layout, such as
                    // LoadValueToTemporary leaves.
                    ushort size = BitConverter.ToUInt16( temporaryArray_, offset );
                    offset += STRING_SIZE_SIZE;
                    offset += size;
                }

                // Move the later strings so they follow the new length
                int oldEnd = offset + STRING_SIZE_SIZE + BitConverter.ToUInt16( temporaryArray_, offset );
                int tailEnd = oldEnd;
                for( int i = assign + 1; i < stringFlag_.Count; ++i ) {
                    // Steps over each later string's prefix and bytes to find the end of the
                    // packed data.
                    tailEnd += STRING_SIZE_SIZE + BitConverter.ToUInt16( temporaryArray_, tailEnd );
                }
                // Array.Copy handles overlapping ranges in one array as if through a temporary
                // copy, so the tail can move either way: replacing a 3-byte string with a 5-byte
                // one moves the tail 2 bytes right.
                Array.Copy( temporaryArray_, oldEnd, temporaryArray_, offset + STRING_SIZE_SIZE + newData.Length, tailEnd - oldEnd );

                // 長さを記録
                Array.Copy( newDataMark, 0, temporaryArray_, offset, STRING_SIZE_SIZE );
                offset += STRING_SIZE_SIZE;

                // 文字列本体を記録
                Array.Copy( newData, 0, temporaryArray_, offset, newData.Length );
                result = true;
            }
            return result;
        }

        /// <summary> 一時保存領域を初期化の値にセット </summary>
        public void SetTemporaryInitializeValue() {
            // Writes the captured initial values into the scratch buffer only; the live flags and
            // dirty marks stay as they are. An initial string longer than its maxLength_ is
            // rejected and logged by SetTemporaryString.
            for( int i = 0; i < initInt_.Count; ++i ) {
                SetTemporaryInt( initInt_[ i ], i );
            }
            for( int i = 0; i < initFloat_.Count; ++i ) {
                SetTemporaryFloat( initFloat_[ i ], i );
            }
            for( int i = 0; i < initString_.Count; ++i ) {
                SetTemporaryString( initString_[ i ], i );
            }
        }

        /// <summary>
        /// Changing a value here marks it dirty, so the next poll and search react to it.
        /// </summary>
        public void SetImmidiateInt( int val, int assign ) {
            // An out-of-range assign is ignored without any report.
            if( 0 <= assign && assign < intFlag_.Count ) {
                intFlag_[ assign ].flag_ = val;
                // The flag is marked dirty even when the new value equals the old one, so its
                // rules are evaluated again.
                dirtyInt_[ assign ] = true;
            }
        }
        /// <summary>
        /// Every flag with this name is set, not only the first.
        /// </summary>
        public void SetImmidiateIntByName( int val, string flagName ) {
            for( int i = 0; i < intFlag_.Count; ++ i ) {
                if( intFlag_[ i ].flagName_ == flagName ) {
                    intFlag_[ i ].flag_ = val;
                    dirtyInt_[ i ] = true;
                }
            }
        }

        public void SetImmidiateFloat( float val, int assign ) {
            if( 0 <= assign && assign < floatFlag_.Count ) {
                floatFlag_[ assign ].flag_ = val;
                dirtyFloat_[ assign ] = true;
            }
        }
        public void SetImmidiateFloatByName( float val, string flagName ) {
            for( int i = 0; i < floatFlag_.Count; ++i ) {
                if( floatFlag_[ i ].flagName_ == flagName ) {
                    floatFlag_[ i ].flag_ = val;
                    dirtyFloat_[ i ] = true;
                }
            }
        }

        public void SetImmidiateString( string val, int assign ) {
            if( 0 <= assign && assign < stringFlag_.Count ) {
                // Length is measured in UTF-8 bytes. A null value skips the check and is stored as
                // null.
                if( val != null && Encoding.UTF8.GetByteCount( val ) > stringFlag_[ assign ].maxLength_ ) {
                    IWLog.Error( "SetImmidiateString range error " + val + " maxLength=" + stringFlag_[ assign ].maxLength_, (ulong)IWLog.Access.DEFAULT );
                    return;
                }
                stringFlag_[ assign ].flag_ = val;
                dirtyString_[ assign ] = true;
            }
        }
        public void SetImmidiateStringByName( string val, string flagName ) {
            for( int i = 0; i < stringFlag_.Count; ++i ) {
                if( stringFlag_[ i ].flagName_ == flagName ) {
                    if( val != null && Encoding.UTF8.GetByteCount( val ) > stringFlag_[ i ].maxLength_ ) {
                        IWLog.Error( "SetImmidiateStringByName range error " + val + " maxLength=" + stringFlag_[ i ].maxLength_, (ulong)IWLog.Access.DEFAULT );
                        // An over-long value skips only this flag; later flags with the same name
                        // are still set.
                        continue;
                    }
                    stringFlag_[ i ].flag_ = val;
                    dirtyString_[ i ] = true;
                }
            }
        }

        public bool GetInt( out int val, int assign ) {
            val = 0;
            bool result = false;
            if( 0 <= assign && assign < intFlag_.Count ) {
                // An out-of-range assign leaves val at 0 and returns false.
                val = intFlag_[ assign ].flag_;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// With duplicate names the last match wins.
        /// </summary>
        public bool GetIntFlagByName( out int val, string flagName ) {
            val = 0;
            bool result = false;
            for( int i = 0; i < intFlag_.Count; ++ i ) {
                if( intFlag_[ i ].flagName_ == flagName ) {
                    val = intFlag_[ i ].flag_;
                    result = true;
                }
            }
            return result;
        }
        public bool GetFloat( out float val, int assign ) {
            val = 0;
            bool result = false;
            if( 0 <= assign && assign < floatFlag_.Count ) {
                val = floatFlag_[ assign ].flag_;
                result = true;
            }
            return result;
        }
        public bool GetString( out string val, int assign ) {
            // val is empty on failure, but a stored null is returned as null.
            val = "";
            bool result = false;
            if( 0 <= assign && assign < stringFlag_.Count ) {
                val = stringFlag_[ assign ].flag_;
                result = true;
            }
            return result;
        }

    }
}
