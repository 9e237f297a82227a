/*
 * Tracks one named binary through a simple step machine while it is decrypted and loaded as an
 * asset bundle. A caller creates the store with the raw bytes, callback context, category and
 * downloadOnly flag. It then moves the store along with StartCrypt (Prepare), StartAsyncBundle
 * (Exec) and End (End), and polls IsIdle and IsEnd to see where it stands. Adjusted carries
 * modified bytes once some step sets them. Format and FemaleMotion are plain settable tags.
 */
using IwSdk.Common;

namespace Delta.Network.WebRequest
{
    public class AsyncBinaryStore
    {
        public enum FormatType
        {
            AssetBundle,
        }

        /// <summary>
        /// Only None and End have read-back properties, so Prepare and Exec both report false for
        /// IsIdle and IsEnd.
        /// </summary>
        private enum Step
        {
            None,       // 開始されていない
            Prepare,    // 準備中
            Exec,       // 準備完了。
            End,        // 終了。
        }

        public IwSdk.Common.Constant.CategoryId category { get { return category_; } }
        public bool downloadOnly { get { return downloadOnly_; } }

        /// <summary>
        /// The constructor does not set this, so a new store starts at None, the enum's default,
        /// and IsIdle is true.
        /// </summary>
        private Step step_;
        private string reqName_ = "";
        private byte[] binary_;
        private byte[] adjust_;
        private FormatType fileType_;
        private bool isFemaleMotion_;
        private CallbackContext context_;
        private bool success_;

        private IwSdk.Common.Constant.CategoryId category_;
        private bool downloadOnly_;

        public AsyncBinaryStore(string reqname, byte[] binary, CallbackContext context, 
            IwSdk.Common.Constant.CategoryId category, bool downloadOnly)
        {
            reqName_ = reqname;
            binary_ = binary;
            // Adjusted reads null until a caller assigns it, while Binary keeps the bytes passed
            // in.
            adjust_ = null;
            context_ = context;

            category_ = category;
            downloadOnly_ = downloadOnly;
        }

        /// <summary>
        /// 複合化開始
        /// </summary>
        public  void StartCrypt()
        {
            // Each transition just overwrites step_. Nothing checks the current step, so calls
            // made out of order, or after End, still move the state.
            step_ = Step.Prepare;
        }
        /// <summary>
        /// AssetBundle リクエスト開始
        /// </summary>
        public void StartAsyncBundle()
        {
            step_ = Step.Exec;
        }

        
        
        

        /// <summary>
        /// 終了要求
        /// </summary>
        /// <param name="success"></param>
        public void End(bool success)
        {
            // success_ is false until End runs, so IsSuccess only has meaning once IsEnd is true.
            // End(false) ends the store with IsSuccess false.
            success_ = success;
            step_ = Step.End;
        }

        /// <summary>
        /// 終了しているか
        /// </summary>
        public bool IsEnd
        {
            get
            {
                return step_ == Step.End;
            }
        }
        /// <summary>
        /// 開始されていないか
        /// </summary>
        public bool IsIdle
        {
            get
            {
                return step_ == Step.None;
            }
        }
        /// <summary>
        /// 成功しているか
        /// </summary>
        public bool IsSuccess
        {
            get { return success_; }
        }
        /// <summary>
        /// モデル名
        /// </summary>
        public string Name
        {
            get { return reqName_; }
        }
        /// <summary>
        /// バイナリ
        /// </summary>
        public byte[] Binary
        {
            get { return binary_; }
        }
        /// <summary>
        /// 修正後のバイナリ
        /// </summary>
        public byte[] Adjusted
        {
            get { return adjust_; }
            set { adjust_ = value; }
        }




        /// <summary>
        /// フォーマット
        /// </summary>
        public FormatType Format
        {
            get { return fileType_; }
            set { fileType_ = value; }
        }
        /// <summary>
        /// 女性のモーション
        /// </summary>
        public bool FemaleMotion
        {
            get { return isFemaleMotion_; }
            set { isFemaleMotion_ = value; }
        }

        /// <summary>
        /// CallbackContext アクセス用
        /// </summary>
        public CallbackContext Context { get { return context_; } }

    }
}
