/*
 * Holds the state of one asynchronous binary request: the request name, the received bytes, an
 * optional adjusted copy, the callback context and the category, plus a step marker. Callers move
 * the step with StartRequestKey, StartCrypt, StartAsyncBundle and End. These setters do not check
 * order, so each call simply overwrites the current step. IsIdle is true only before the first of
 * them is called, and IsEnd is true after End. Format, FileSize and FileHash are plain settable
 * values that callers fill in after construction.
 */
namespace IwSdk.Common
{
    using UnityEngine;
    using IwSdk.Common.Constant;
    using IwSdk.Common;

    //--- AsyncBinaryStore ---

    /// <summary>
    /// 非同期バイナリデータ格納構造体
    /// </summary>
    public class AsyncBinaryStore
    {
        /// <summary>
        /// ファイルタイプ値
        /// </summary>
        public enum FormatType : int
        {
            AssetBundle = 0,
            Vrm,
        }

        /// <summary>
        /// 現在のステップ値
        /// </summary>
        private enum Step : int
        {
            /// <summary>
            /// None is the default value of step_, so a newly built store reports IsIdle until a
            /// Start method or End is called.
            /// </summary>
            None = 0,
            Request,
            Prepare,
            Exec,
            End
        }

        /// <summary>
        /// 現在ステップ
        /// </summary>
        private Step step_;

        /// <summary>
        /// 取得したバイナリ
        /// </summary>
        private byte[] binary_;
        /// <summary>
        /// 調整後のバイナリ
        /// </summary>
        private byte[] adjust_;
        /// <summary>
        /// 要求名
        /// </summary>
        private string reqName_ = "";
        /// <summary>
        /// ファイルタイプ
        /// </summary>
        private FormatType fileType_;
        /// <summary>
        /// ファイルサイズ
        /// </summary>
        private uint fileSize_;
        /// <summary>
        /// ハッシュ値
        /// </summary>
        private string fileHash_ = "";
        private CallbackContext context_;
        /// <summary>
        /// 正規ファイルの取得が成功した
        /// </summary>
        private bool success_;
        private CategoryId category_;

        /// <summary>
        /// Format, FileSize and FileHash are not set here; they keep their field defaults until a
        /// caller assigns them.
        /// </summary>
        public AsyncBinaryStore(string reqname, byte[] binary, CallbackContext context, CategoryId category)
        {
            //--- そのまま代入 ---

            reqName_ = reqname;
            binary_ = binary;
            // Adjusted returns null until a caller assigns an adjusted buffer.
            adjust_ = null;
            context_ = context;
            category_ = category;
        }

        //--- プロパティ ---
        
        /// <summary>
        /// ファイルフォーマット
        /// </summary>
        public FormatType Format { get { return fileType_; } set { fileType_ = value; } }

        /// <summary>
        /// ファイルサイズ
        /// </summary>
        public uint FileSize { get { return fileSize_; } set { fileSize_ = value; } }

        /// <summary>
        /// ファイルのハッシュ値
        /// </summary>
        public string FileHash { get { return fileHash_; } set { fileHash_ = value; } }

        //--- メソッド ---

        public void StartCrypt()
        {
            step_ = Step.Prepare;
        }

        public void StartRequestKey()
        {
            step_ = Step.Request;
        }

        public void StartAsyncBundle()
        {
            step_ = Step.Exec;
        }

        /// <summary>
        /// IsSuccess only means something after this call; before it, success_ keeps its default of
        /// false.
        /// </summary>
        public void End( bool success )
        {
            success_ = success;
            step_ = Step.End;
        }

        //--- プロパティ ---

        /// <summary>
        /// 処理完了しているか判定
        /// </summary>
        public bool IsEnd { get { return step_ == Step.End; } }
        /// <summary>
        /// No method sets the step back to None, so once any Start method or End has run, this
        /// stays false.
        /// </summary>
        public bool IsIdle { get { return step_ == Step.None; } }
        public bool IsSuccess { get { return success_; } }
        /// <summary>
        /// 要求名を取得
        /// </summary>
        public string Name { get { return reqName_; } }
        /// <summary>
        /// 取得したバイナリの取得
        /// </summary>
        public byte[] Binary { get { return binary_ ; } }
        /// <summary>
        /// 調整後のバイナリ取得
        /// </summary>
        public byte[] Adjusted { get { return adjust_ ; } set { adjust_ = value; } }
        public CallbackContext Context { get { return context_; } }
    }//class
}
