// Stand-in for UnityEngine.Rendering.AsyncGPUReadback: reads a texture's pixels at once (no GPU), in the asked
// format's byte layout.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal byte[] bytes;
        public bool done { get { return true; } }
        public bool hasError { get { return bytes == null; } }
        public int width { get; internal set; }
        public int height { get; internal set; }
        public void Update() { }
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            var r = new NativeArray<T>(bytes.Length / Marshal.SizeOf<T>(), Allocator.None);
            MemoryMarshal.Cast<byte, T>(bytes).Slice(0, r.Length).CopyTo(r.items);
            return r;
        }
    }

    public static class AsyncGPUReadback
    {
        private static AsyncGPUReadbackRequest Read(Texture src, TextureFormat format)
        {
            var px = src is Texture2D t2 ? t2.pixels : (src as RenderTexture)?.pixels;
            var req = new AsyncGPUReadbackRequest { width = src != null ? src.width : 0, height = src != null ? src.height : 0 };
            if (px == null) return req;
            var t = new Texture2D(src.width, src.height, format, false);
            t.SetPixels32(px);
            req.bytes = t.GetRawTextureData();
            return req;
        }
        /// <summary>
        /// mipIndex is ignored and the full-size pixels are always read; Unity reads the requested
        /// mip level.
        /// </summary>
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            return Request(src, mipIndex, TextureFormat.RGBA32, callback);
        }
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null)
        {
            var r = Read(src, dstFormat);
            // The callback runs inside Request, before it returns; Unity calls it on a later
            // frame, once the readback is done.
            callback?.Invoke(r);
            return r;
        }
        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null) where T : struct
        {
            var r = Read(src, dstFormat);
            if (r.bytes != null) MemoryMarshal.Cast<byte, T>(r.bytes).Slice(0, Math.Min(output.Length, r.bytes.Length / Marshal.SizeOf<T>())).CopyTo(output.items);
            callback?.Invoke(r);
            return r;
        }
    }
}
