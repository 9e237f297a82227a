// Stands in for Firebase Storage (plain: what is put is kept in this process, under its bucket URL and path).
using System.Collections.Concurrent;

namespace Firebase.Storage
{
    public sealed class FirebaseStorage
    {
        public static FirebaseStorage DefaultInstance { get; } = new FirebaseStorage();

        /// <summary>The objects put so far, by their full gs:// URL.</summary>
        public ConcurrentDictionary<string, byte[]> Objects { get; } = new ConcurrentDictionary<string, byte[]>();

        public StorageReference GetReferenceFromUrl(string fullUrl)
        {
            return new StorageReference(this, fullUrl.TrimEnd('/'));
        }
    }
}
