/*
 * Carries the data for one asynchronous bundle load: the delegate to call, model binary key, file
 * name, request URL, category, version and file type. It derives from the empty CallbackContext,
 * so it can be stored in an AsyncBinaryStore and read back through its Context property by
 * casting. Values are public fields or pass-through get/set properties with no validation.
 */
namespace IwSdk.Common
{
    using UnityEngine;
    using IwSdk.Common.Constant;
    using IwSdk.Common;

    public class AsyncBundleCallbackContext : CallbackContext
    {
        public AsyncBundleCallbackContext()
        {
        }

        /// <summary>
        /// Public field that stays null until a caller assigns it.
        /// </summary>
        public IW_AsyncBundleLoader.AsyncDelegate asyncDelegate;
        /// <summary>
        /// モデルバイナリキー
        /// </summary>
        public string modelBinaryID = "";
        /// <summary>
        /// ファイル名
        /// </summary>
        private string modelFileName = "";
        /// <summary>
        /// 所属カテゴリ値
        /// </summary>
        private CategoryId categoryId_;
        /// <summary>
        /// モデルのバージョン
        /// </summary>
        private int versionId_ = -1;
        /// <summary>
        /// リクエストURL
        /// </summary>
        private string requestURL = "";
        /// <summary>
        /// ファイル形式
        /// </summary>
        private FileType fileType_;

        public string FileName
        {
            get
            {
                return modelFileName;
            }
            set
            {
                modelFileName = value;
            }
        }
        public string URL
        {
            get
            {
                return requestURL;
            }
            set
            {
                requestURL = value;
            }
        }

        public CategoryId Category { get { return categoryId_; } set { categoryId_ = value; } }

        /// <summary>
        /// Holds -1 until a version is assigned.
        /// </summary>
        public int VersionId { get { return versionId_; } set { versionId_ = value; } }

        /// <summary>
        /// ファイル形式
        /// </summary>
        public FileType FileType { get { return fileType_; } set { fileType_ = value; } }
    }
}
