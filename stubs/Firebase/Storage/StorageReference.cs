// Stands in for Firebase Storage's StorageReference: a path in a bucket of the plain FirebaseStorage.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase.Storage
{
    public sealed class StorageReference
    {
        private readonly FirebaseStorage storage;

        internal StorageReference(FirebaseStorage storage, string url)
        {
            this.storage = storage;
            Url = url;
        }

        public string Url { get; }

        public StorageReference Child(string pathString)
        {
            return new StorageReference(storage, Url + "/" + pathString.Trim('/'));
        }

        /// <summary>Puts the file at filePath (a path or a file:// URL) under this reference.</summary>
        public Task PutFileAsync(string filePath)
        {
            return Task.Run(() =>
            {
                string path = filePath.StartsWith(Uri.UriSchemeFile + "://") ? filePath.Substring(Uri.UriSchemeFile.Length + 3) : filePath;
                storage.Objects[Url] = File.ReadAllBytes(path);
            });
        }
    }
}
