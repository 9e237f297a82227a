/*
 * Fixed-capacity value store that keeps ints, ulongs, floats and doubles in four serialized lists
 * and mirrors them in a 512-byte scratch buffer. Both directions use one packed layout: all ints
 * at 4 bytes each, then ulongs at 8, floats at 4 and doubles at 8, in BitConverter's machine byte
 * order. LoadValueToTemporary fills the buffer from the lists, and the Set methods patch single
 * slots in the buffer. StoreValue reads bytes back into the lists, which the Get methods read.
 */
using IwSdk.Common.Constant;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_ValueStore : IW_GimmickActionCluster
    {
        public const int MAX_BYTE = 512;

        IW_GimmickAction_ValueStore()
        {
            NeedHolder = true;
        }

        [SerializeField]
        List<int> intValues_ = new List<int>();
        [SerializeField]
        List<ulong> ulongValues_ = new List<ulong>();
        [SerializeField]
        List<float> floatValues_ = new List<float>();
        [SerializeField]
        List<double> doubleValues_ = new List<double>();

        /// <summary>
        /// Not serialized. Slot changes made by the Set methods stay here until StoreValue is given
        /// these bytes, so a Get right after a Set still returns the old list value.
        /// </summary>
        byte[] temporaryArray_ = new byte[MAX_BYTE];
        public byte[] TemporaryArray => temporaryArray_;

        protected override void OnReset()
        {
            base.OnReset();
            AddReceiver(gameObject);
        }

        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.ValueStore;
        }

        public override void ErrorCheck(List<string> errorList)
        {
            base.ErrorCheck(errorList);
            // Sizes follow the layout. For example, 100 ints, 20 ulongs, 10 floats and 5 doubles
            // need 400 + 160 + 40 + 40 = 640 bytes, which exceeds 512 and is reported; exactly 512
            // passes.
            int use = intValues_.Count * 4;
            use += ulongValues_.Count * 8;
            use += floatValues_.Count * 4;
            use += doubleValues_.Count * 8;
            if (use > MAX_BYTE)
            {
                errorList.Add("バイト数がキャパシティ " + MAX_BYTE + " byteを上回っています " + use);
            }
        }
        /// <summary>
        /// Overwrites every existing list entry in layout order without changing any list length.
        /// With 2 ints and 1 double, the ints come from offsets 0 and 4 and the double from bytes 8
        /// to 15. The source must hold at least the used byte count, or BitConverter throws.
        /// </summary>
        public void StoreValue(byte[] byteMax512)
        {
            int idx = 0;
            for (int i = 0; i < intValues_.Count; i++)
            {
                intValues_[i] = System.BitConverter.ToInt32(byteMax512, idx);
                idx += 4;
            }
            for (int i = 0; i < ulongValues_.Count; i++)
            {
                ulongValues_[i] = System.BitConverter.ToUInt64(byteMax512, idx);
                idx += 8;
            }
            for (int i = 0; i < floatValues_.Count; i++)
            {
                floatValues_[i] = System.BitConverter.ToSingle(byteMax512, idx);
                idx += 4;
            }
            for (int i = 0; i < doubleValues_.Count; i++)
            {
                doubleValues_[i] = System.BitConverter.ToDouble(byteMax512, idx);
                idx += 8;
            }
        }
        /// <summary>
        /// The buffer is not cleared, so bytes past the used count keep whatever they held before.
        /// A layout over 512 bytes would index past the array's end, which is the case ErrorCheck
        /// reports.
        /// </summary>
        public void LoadValueToTemporary()
        {
            int idx = 0;

            for (int ii = 0; ii < intValues_.Count; ii++)
            {
                foreach (var b in System.BitConverter.GetBytes(intValues_[ii]))
                {
                    temporaryArray_[idx] = b;
                    idx++;
                }
            }
            for (int ii = 0; ii < ulongValues_.Count; ii++)
            {
                foreach (var b in System.BitConverter.GetBytes(ulongValues_[ii]))
                {
                    temporaryArray_[idx] = b;
                    idx++;
                }
            }
            for (int ii = 0; ii < floatValues_.Count; ii++)
            {
                foreach (var b in System.BitConverter.GetBytes(floatValues_[ii]))
                {
                    temporaryArray_[idx] = b;
                    idx++;
                }
            }
            for (int ii = 0; ii < doubleValues_.Count; ii++)
            {
                foreach (var b in System.BitConverter.GetBytes(doubleValues_[ii]))
                {
                    temporaryArray_[idx] = b;
                    idx++;
                }
            }
        }

        /// <summary>
        /// Each getter reads its list, not the buffer. It returns false with zero when assign is
        /// negative or not below that list's count.
        /// </summary>
        public bool GetInt(out int val, int assign)
        {
            val = 0;
            bool ok = false;

            if (0 <= assign && assign < intValues_.Count)
            {
                val = intValues_[assign];
                ok = true;
            }

            return ok;
        }
        public bool GetULong(out ulong val, int assign)
        {
            val = 0U;
            bool ok = false;

            if (0 <= assign && assign < ulongValues_.Count)
            {
                val = ulongValues_[assign];
                ok = true;
            }

            return ok;
        }
        public bool GetFloat(out float val, int assign)
        {
            val = 0;
            bool ok = false;

            if (0 <= assign && assign < floatValues_.Count)
            {
                val = floatValues_[assign];
                ok = true;
            }

            return ok;
        }
        public bool GetDouble(out double val, int assign)
        {
            val = 0;
            bool ok = false;

            if (0 <= assign && assign < doubleValues_.Count)
            {
                val = doubleValues_[assign];
                ok = true;
            }

            return ok;
        }

        /// <summary>
        /// Each setter writes into the buffer at the start of its type's section plus assign times
        /// the type size. With 3 ints and 2 ulongs, SetFloat at assign 1 writes at 12 + 16 + 4 =
        /// 32. When assign is out of range, it writes nothing and returns false.
        /// </summary>
        public bool SetInt(int val, int assign)
        {
            bool ok = false;

            if (0 <= assign && assign < intValues_.Count)
            {
                System.Array.Copy(System.BitConverter.GetBytes(val), 0, temporaryArray_, (assign * 4), 4);
                ok = true;
            }

            return ok;
        }
        public bool SetULong(ulong val, int assign)
        {
            bool ok = false;
            var idx = intValues_.Count * 4;

            if (0 <= assign && assign < ulongValues_.Count)
            {
                System.Array.Copy(System.BitConverter.GetBytes(val), 0, temporaryArray_, (assign * 8) + idx, 8);
                ok = true;
            }

            return ok;
        }
        public bool SetFloat(float val, int assign)
        {
            bool ok = false;
            var idx = intValues_.Count * 4;
            idx += ulongValues_.Count * 8;

            if (0 <= assign && assign < floatValues_.Count)
            {
                System.Array.Copy(System.BitConverter.GetBytes(val), 0, temporaryArray_, (assign * 4) + idx, 4);
                ok = true;
            }

            return ok;
        }
        public bool SetDouble(double val, int assign)
        {
            bool ok = false;
            var idx = intValues_.Count * 4;
            idx += ulongValues_.Count * 8;
            idx += floatValues_.Count * 4;

            if (0 <= assign && assign < doubleValues_.Count)
            {
                System.Array.Copy(System.BitConverter.GetBytes(val), 0, temporaryArray_, (assign * 8) + idx, 8);
                ok = true;
            }

            return ok;
        }
    }
}
