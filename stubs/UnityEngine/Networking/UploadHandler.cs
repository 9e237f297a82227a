// Stand-in for UnityEngine.Networking.UploadHandler / UploadHandlerRaw: the request body.
using System;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Always 0 here, where Unity reports how much of the body has been sent.
        /// </summary>
        public float progress { get { return 0f; } }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public sealed class UploadHandlerFile : UploadHandler
    {
        public UploadHandlerFile(string filePath) { data = System.IO.File.ReadAllBytes(filePath); }
    }

    public abstract class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return false; }
        public virtual void Dispose() { }
    }
}
