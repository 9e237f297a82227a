/*
 * Pools zero-filled byte arrays whose lengths are multiples of 1024 so callers can reuse them
 * instead of allocating. New rounds a requested size up to the next multiple and hands out a
 * pooled array of that length, or a fresh one when that pool is empty. Delete clears a returned
 * array and queues it under its exact length. The 1024 and 2048 pools have dedicated queues, and
 * Initialize also registers them in the length-keyed dictionary that holds every other size.
 */
using System;
using System.Collections.Generic;

namespace mrs
{
    /// <summary>
    /// 各種汎用バッファMANAGER(string用除く)
    /// </summary>
    public static class BufferManager
    {
        /// <summary>
        /// Pools keyed by exact array length; a length other than 1024 or 2048 gets its queue the
        /// first time Delete sees it.
        /// </summary>
        static Dictionary<uint, Queue<byte[]>> s_dicBuffer;

        static Queue<byte[]> s_queue_byte_1024;
        static Queue<byte[]> s_queue_byte_2048;

        const uint s_AlignLen = 1024;
        /// <summary>
        /// This is only the initial queue capacity; Queue&lt;T&gt; grows past it, so no pool has a
        /// size limit.
        /// </summary>
        const int s_QueueCount = 100;

        /// <summary>
        /// Each dedicated pool starts with one ready buffer.
        /// </summary>
        static BufferManager()
        {
            s_dicBuffer = new Dictionary<uint, Queue<byte[]>>();
            s_queue_byte_1024 = new Queue<byte[]>(s_QueueCount);
            s_queue_byte_1024.Enqueue(new byte[1024]);

            s_queue_byte_2048 = new Queue<byte[]>(s_QueueCount);
            s_queue_byte_2048.Enqueue(new byte[2048]);
        }

        /// <summary>初期化関数</summary>
        public static bool Initialize()
        {
            s_dicBuffer.Add(s_AlignLen, s_queue_byte_1024);
            s_dicBuffer.Add(2048, s_queue_byte_2048);
            return true;
        }

        /// <summary>
        /// Rounds up to the next multiple of 1024, with 0 treated as 1024: 1 and 1024 give 1024,
        /// 1025 gives 2048, and 3000 gives 3072.
        /// </summary>
        public static uint GetAllocSize(uint size)
        {
            if (size == 0)
            {
                return s_AlignLen;
            }
            uint retLen = 0;
            do
            {
                retLen += s_AlignLen;
            }
            while (retLen < size);
            return retLen;
        }
        public static byte[] New()
        {
            return New(0);
        }

        /// <summary>
        /// The array returned may be longer than size but never shorter, so callers must track how
        /// many bytes they actually use.
        /// </summary>
        public static byte[] New(uint size)
        {
            uint allocSize = GetAllocSize(size);
            switch (allocSize)
            {
                case 1024:
                case 0:
                    {
                        if (s_queue_byte_1024.Count == 0)
                        {
                            return new byte[allocSize];
                        }
                        return s_queue_byte_1024.Dequeue();
                    }
                case 2048:
                    {
                        if (s_queue_byte_2048.Count == 0)
                        {
                            return new byte[allocSize];
                        }
                        return s_queue_byte_2048.Dequeue();
                    }
                // Larger sizes draw only from pools that Delete has already created; otherwise a
                // new array is made.
                default:
                    {
                        Queue<byte[]> sub = null;
                        if (s_dicBuffer.TryGetValue(allocSize, out sub))
                        {
                            if (sub == null || sub.Count == 0)
                            {
                                return new byte[allocSize];
                            }
                            return sub.Dequeue();
                        }
                        return new byte[allocSize];
                    }
            }

        }

        /// <summary>
        /// Returns false and leaves the reference untouched for null, empty or non-multiple-of-1024
        /// arrays, since those are never pooled.
        /// </summary>
        public static bool Delete(ref byte[] buffer)
        {
            if (buffer == null)
            {
                return false;
            }
            uint BufferLength = (uint)buffer.Length;
            if (BufferLength == 0)
            {
                return false;
            }

            if (BufferLength % s_AlignLen != 0)
            {
                return false;
            }
            // Clearing here lets New hand out pooled arrays that are as zero-filled as freshly
            // allocated ones.
            Array.Clear(buffer, 0, buffer.Length);

            switch (BufferLength)
            {
                case 1024:
                    {
                        s_queue_byte_1024.Enqueue(buffer);
                        break;
                    }
                case 2048:
                    {
                        s_queue_byte_2048.Enqueue(buffer);
                        break;
                    }
                default:
                    {
                        Queue<byte[]> sub = null;
                        if (s_dicBuffer.TryGetValue(BufferLength, out sub))
                        {
                            sub.Enqueue(buffer);
                        }
                        else
                        {
                            sub = new Queue<byte[]>(s_QueueCount);
                            sub.Enqueue(buffer);
                            s_dicBuffer.Add(BufferLength, sub);
                        }
                        break;
                    }
            }
            // Nulls the caller's variable so it no longer points at an array the pool may give to
            // someone else.
            buffer = null;
            return true;
        }

        /// <summary>
        /// True when size can be a pooled length; 0 also passes.
        /// </summary>
        public static bool EvalBufferSize(uint size)
        {
            if (size % s_AlignLen != 0)
            {
                return false;
            }
            return true;
        }
    }
}
