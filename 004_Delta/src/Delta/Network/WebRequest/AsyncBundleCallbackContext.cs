/*
 * Carries per-request data for an asynchronous asset bundle load. It holds the file name, URL,
 * category, version, file type and decryption key, the completion delegates for the bundle and an
 * avatar object, a load log, and the resulting bundle once loaded.
 */
using System;

using UnityEngine;

using IwSdk.Common;
using IwSdk.Common.Constant;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// 非同期読み込みで利用されるデータ
    /// </summary>
    public class AsyncBundleCallbackContext : CallbackContext
    {
        /// <summary>
        /// The new modifier hides the base class members of the same name. Code holding this object
        /// as a CallbackContext reaches the base values, not these backing fields.
        /// </summary>
        public new string FileName
        {
            get { return modelFileName; }
            set { modelFileName = value; }
        }
        public new string URL
        {
            get { return requestURL; }
            set { requestURL = value; }
        }
        public CategoryId Category
        {
            get { return categoryId_; }
            set { categoryId_ = value; }
        }
        public int VersionId
        {
            get { return versionId_; }
            set { versionId_ = value; }
        }

        public FileType FileType
        {
            get { return fileType_; }
            set { fileType_ = value; }
        }
        public byte[] CryptKey
        {
            get { return cryptKey_; }
            set { cryptKey_ = value; }
        }


        public string modelBinaryID = "";

        /// <summary>
        /// Stays -1 until a caller sets VersionId.
        /// </summary>
        private int versionId_ = -1;

        private string modelFileName = "";
        private string requestURL = "";

        //ロードのランタイムモニタリング用
        public AsyncBundleLoader.AsyncBundleLoadLog loadLog = new AsyncBundleLoader.AsyncBundleLoadLog();

        public AsyncBundleLoader.AsyncDelegate onCompleteLoaadAssetBundleDelegate;

        public Action<GameObject> onCompleteLoadAvatar;


        public AsyncBundleLoader.AsyncDelegate asyncDelegate;

        private CategoryId categoryId_;

        private FileType fileType_;

        /// <summary>
        /// Null until CryptKey is assigned. The setter stores the array reference, not a copy.
        /// </summary>
        private byte[] cryptKey_;

        public UnityEngine.AssetBundle resultBundle_;
    }
}
