/*
 * Wraps the Mrs logging calls: each method formats a composite format string with its arguments
 * through String.Format and hands the finished text to the call of the same severity, so callers
 * get printf-style logging on top of entry points that take a single string. MRSEXT_ASSERT logs at
 * the emergency level only when its condition is false and returns the condition. The
 * MRSEXT_LOG_DUMP overloads write one header line, then one debug line per array element.
 */
using static Mrs;
using System;
using UnityEngine;

namespace Theater
{
    class Logger
    {
        /// <summary>
        /// Prepended to the format string before String.Format runs, so any braces it held would be
        /// parsed as placeholders; MRSEXT_OUTPUT_LOG does not use it.
        /// </summary>
        private const string Prefix = "";

        /// <summary>
        /// The format must be a valid composite format for args: an unmatched brace or an index
        /// past args.Length makes String.Format throw FormatException before anything is logged.
        /// This rule holds for every wrapper here.
        /// </summary>
        public static void MRSEXT_LOG_EMERG(String format, params object[] args)
        {
            Mrs.MRS_LOG_EMERG(String.Format(Prefix + format, args));
        }
        public static void MRSEXT_LOG_ALERT(String format, params object[] args)
        {
            Mrs.MRS_LOG_ALERT(String.Format(Prefix + format, args));
        }

        public static void MRSEXT_LOG_CRIT(String format, params object[] args)
        {
            Mrs.MRS_LOG_CRIT(String.Format(Prefix + format, args) );
        }
        public static void MRSEXT_LOG_ERR(String format, params object[] args)
        {
            Mrs.MRS_LOG_ERR(String.Format(Prefix + format, args) );
        }
        public static void MRSEXT_LOG_WARNING(String format, params object[] args)
        {
            Mrs.MRS_LOG_WARNING(String.Format(Prefix + format, args));
        }
        public static void MRSEXT_LOG_NOTICE(String format, params object[] args)
        {
            Mrs.MRS_LOG_NOTICE(String.Format(Prefix + format, args));
        }
        public static void MRSEXT_LOG_INFO(String format, params object[] args)
        {
            Mrs.MRS_LOG_INFO(String.Format(Prefix + format, args));
        }
        public static void MRSEXT_LOG_DEBUG(String format, params object[] args)
        {
            Mrs.MRS_LOG_DEBUG(String.Format(Prefix + format, args));
        }

        /// <summary>
        /// Unlike the fixed-severity wrappers, the caller picks the level at run time.
        /// </summary>
        public static void MRSEXT_OUTPUT_LOG(MrsLogLevel level, String format, params object[] args)
        {
            string prefix = "";
            // The local prefix is joined after formatting, so its text is never parsed as a
            // format, unlike Prefix.
            Mrs.mrs_output_log(level, $"{prefix}" + String.Format(format, args));
        }

        /// <summary>
        /// Returns result unchanged so the call can guard a branch, as in if (!MRSEXT_ASSERT(n &gt;
        /// 0, "bad n {0}", n)) return;. The message is formatted and logged only on failure, so a
        /// passing assert does no formatting.
        /// </summary>
        public static Boolean MRSEXT_ASSERT(Boolean result, String format, params object[] args)
        {
            
            if (result == false)
            {
                Mrs.MRS_LOG_EMERG(String.Format(Prefix + format, args));
            }
            return result;
        }
        /// <summary>
        /// Logs the formatted header, then one debug line per byte with a three-digit zero-padded
        /// index, the decimal value and two-digit upper-case hex: byte 255 at index 7 prints "
        /// [007] 255 0xFF". bytes must not be null, and an empty array logs only the header.
        /// </summary>
        public static void MRSEXT_LOG_DUMP(Byte[] bytes, String format, params object[] args)
        {
            Mrs.MRS_LOG_DEBUG(String.Format(Prefix + format, args));
            for( int i = 0; i < bytes.Length; ++i )
            {
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1} 0x{2:X2}", i, bytes[i], bytes[i]);
            }
        }

        /// <summary>
        /// Same per-byte layout, with a header that gives the array length in place of a caller
        /// message.
        /// </summary>
        public static void MRSEXT_LOG_DUMP(Byte[] bytes)
        {
            Mrs.MRS_LOG_DEBUG(String.Format(Prefix + "Dump: Length={0}", bytes.Length));
            for (int i = 0; i < bytes.Length; ++i)
            {
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1} 0x{2:X2}", i, bytes[i], bytes[i]);
            }
        }

        /// <summary>
        /// Prints each element's string form after the same three-digit index, one debug line per
        /// element; objects must not be null.
        /// </summary>
        public static void MRSEXT_LOG_DUMP(object[] objects, String format, params object[] args)
        {
            Mrs.MRS_LOG_DEBUG(String.Format(Prefix + format, args));
            for (int i = 0; i < objects.Length; ++i)
            {
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1}", i, objects[i]);
            }
        }

        /// <summary>
        /// Header carries the element count, e.g. "Dump: Length=3" followed by lines [000] to
        /// [002].
        /// </summary>
        public static void MRSEXT_LOG_DUMP(object[] objects)
        {
            Mrs.MRS_LOG_DEBUG(String.Format(Prefix + "Dump: Length={0}", objects.Length));
            for (int i = 0; i < objects.Length; ++i)
            {
                Mrs.MRS_LOG_DEBUG("  [{0:000}] {1}", i, objects[i]);
            }
        }

    }

    /// <summary>
    /// RPC用属性クラス
    /// </summary>
    public class MrsRPC : System.Attribute
    {
    }

    /// <summary>
    /// 操作可能RPC用属性クラス
    /// </summary>
    public class MrsOperatableRPC : System.Attribute
    {
    }
}
