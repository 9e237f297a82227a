/*
 * Loads a file into a byte array or writes one out on a background thread, while the Unity main
 * thread polls progress. StartLoad and StartSave record the request and its first callback, start
 * the thread if none exists, and then publish READCHECK or WRITECHECK into mStep. ThreadWork
 * checks mStep about once a millisecond, moves the data in chunks of up to 1 MiB and stops at
 * LOADOK, SAVEOK or FAIL, with a Reason set on failure. The main thread reads GetStep and
 * GetReason, takes loaded bytes with GetResultAndClear and gets stored callbacks, ids and contexts
 * by index; IncRequestCount adds requesters to the current request, and StopTask ends the thread
 * and resets the step to NONE.
 */
using System.IO;
using System.Threading;
using UnityEngine;
using System.Collections.Generic;

namespace IwSdk.Common
{
    /// <summary>
    /// ファイルの読み書き。IOスレッドで動作しUnity内蔵メソッドは使用しない。
    /// </summary>
    public class ThreadFileLoader : MonoBehaviour
    {

        /// <summary>
        /// Steps are stored as long in mStep so both threads can use Interlocked on them. Only
        /// NONE, LOADOK and FAIL accept a new request, so after SAVEOK a StopTask is needed to get
        /// back to NONE before the next start.
        /// </summary>
        public enum LOAD_Step : long
        {
            /// <summary>
            /// 処理なし
            /// </summary>
            NONE = 0,
            /// <summary>
            /// 存在確認
            /// </summary>
            READCHECK,
            /// <summary>
            /// ロード中
            /// </summary>
            LOAD,
            /// <summary>
            /// ロード成功
            /// </summary>
            LOADOK,
            /// <summary>
            /// ライト作成
            /// </summary>
            WRITECHECK,
            /// <summary>
            /// セーブ
            /// </summary>
            SAVE,
            /// <summary>
            /// セーブ完了
            /// </summary>
            SAVEOK,
            /// <summary>
            /// キャンセルされた。
            /// </summary>
            CANCEL,
            /// <summary>
            /// 失敗したので再トライしてもムダ（自動で再トライしてほしくない場合に使用）
            /// </summary>
            FAIL
        };

        public enum Reason
        {
            NONE = 0,
            NOTFOUND,
            CANCEL,
            OUTOFMEMORY,
            UNKNOWN,
            /// <summary>
            /// すでに リクエスト中です。
            /// </summary>
            DOUBLE_REQUEST,
            /// <summary>
            /// 使用中。
            /// </summary>
            USING,
            // The same values under the names the app uses.
            Success = NONE, SUCCESS = NONE, Complete = NONE, NotFound = NOTFOUND, NotExist = NOTFOUND, Failed = NOTFOUND,
        }

        /// <summary>
        /// Signature of the per-requester callbacks. This class only stores them and returns them
        /// through GetDelegate; it never calls them itself.
        /// </summary>
        public delegate void DoneDelegate(string fileName, string filePath, byte[] result, Reason reason, ulong seqId, CallbackContext context);

        string mFileName = "";
        string mFilePath = "";
        Thread mThread;

        /// <summary>
        /// Loop flag for ThreadWork. StopTask sets it to 0 and then back to 1 once the thread has
        /// joined.
        /// </summary>
        long mRunning = 1; // 0で終了要請
        FileStream mFileStream;

        /// <summary>
        /// Both threads write the step only through Interlocked: StartLoad, StartSave and StopTask
        /// on the caller's side, ThreadWork on the worker side.
        /// </summary>
        long mStep;   // 現在の動作ステップ
        Reason mReason_;
        /// <summary>
        /// The load target or the save source; for a load it may be a caller-supplied buffer longer
        /// than the file.
        /// </summary>
        byte[] mBinary;
        int mRemain;  // 残り読み込みバイト数
        /// <summary>
        /// mBufPos plus mRemain always equals the bytes being moved: after one chunk of a 3 MiB
        /// file, mBufPos is 1 MiB and mRemain is 2 MiB.
        /// </summary>
        int mBufPos;  // メインループから見ての読み込みスレッドの完了した場所
        /// <summary>
        /// Set only when a load passes READCHECK; a save leaves the previous value in place.
        /// </summary>
        int length_;  // もとのファイルサイズ。
        public byte[] Binary
        {
            get { return mBinary; }
        }

        /// <summary>
        /// Counts the requester given to StartLoad or StartSave plus each IncRequestCount call.
        /// After StartLoad and two IncRequestCount calls it is 3, and indexes 0 to 2 are valid in
        /// the lists below.
        /// </summary>
        private int callCount_ = 1;
        /// <summary>
        /// Parallel lists: the same index in all three belongs to one requester.
        /// </summary>
        List<DoneDelegate> resultDelegate_ = new List<DoneDelegate>();
        List<CallbackContext> resultContext_ = new List<CallbackContext>();
        List<ulong> receiveSequenceId_ = new List<ulong>();

        public int GetRequestedCount()
        {
            return callCount_;
        }

        /// <summary>
        /// Adds a requester to the current request without touching the thread or the step. The
        /// next StartLoad or StartSave clears these entries.
        /// </summary>
        public void IncRequestCount(ulong sequenceId, DoneDelegate delg, CallbackContext context = null)
        {
            resultDelegate_.Add(delg);
            resultContext_.Add(context);
            receiveSequenceId_.Add(sequenceId);

            callCount_++;
        }

        /// <summary>
        /// A 2.5 MiB file therefore takes three passes of 1 MiB, 1 MiB and 0.5 MiB, each followed
        /// by the sleep.
        /// </summary>
        const int READSIZE = 1048576;  // 1度に読み込みを進める容量
        const int SLEEPTIME = 1; // 読み込みスレッドが休止時間： 1msec


        /// <summary>
        /// 読み込んだファイル名を返す
        /// </summary>
        public string FileName
        {
            get { return mFileName; }
        }


        /// <summary>
        /// 求めたファイルのまだ読んでないサイズ。 0なら完部読んだ
        /// </summary>
        public int Remain
        {
            get { return mRemain; }
        }


        /// <summary>
        /// 求めたファイルのイメージサイズ。 
        /// Loadが終了しないと正しかった確証はない。
        /// </summary>
        public int FileLength
        {
            get { return length_; }
        }

        void OnDestroy()
        {
            // StopTask joins the thread before the buffer is dropped, so the worker cannot still
            // be filling or writing mBinary.
            StopTask();
            mBinary = null;
        }

        void ThreadWork()
        {
            try
            {
                // Runs until StopTask clears mRunning. In NONE, LOADOK, SAVEOK or FAIL no case
                // matches and the thread only sleeps, waiting for the next request.
                while (Interlocked.Read(ref mRunning) != 0)
                {
                    // The step is read once per pass so the whole case runs for one consistent
                    // value.
                    long step = Interlocked.Read(ref mStep);
                    switch (step)
                    {
                        case (long)LOAD_Step.READCHECK:
                            try
                            {
                                if (File.Exists(mFilePath))
                                {
                                    mFileStream = new FileStream(mFilePath, FileMode.Open, FileAccess.Read);
                                    // A preReserved buffer from StartLoad is reused. Only when
                                    // none was given is one allocated at exactly the file size.
                                    if(mBinary == null)
                                    {
                                        mBinary = new byte[(int)mFileStream.Length];
                                    }
                                    if (mBinary == null)
                                    {
                                        mReason_ = Reason.OUTOFMEMORY;
                                        IWLog.Error("Fail new byte: bytesize " + mFileStream.Length + " " + mFilePath, 1UL);
                                        Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                                    }
                                    else if ((int)mFileStream.Length > mBinary.Length)
                                    {
                                        // A preReserved buffer shorter than the file fails with
                                        // OUTOFMEMORY. A longer one is accepted, and its bytes
                                        // past FileLength keep whatever they held before.
                                        mReason_ = Reason.OUTOFMEMORY;
                                        IWLog.Error("Lack prereserved memory: Filesize " + mFileStream.Length + " ReserveSize "+ mBinary.Length+ " " + mFilePath, 1UL);
                                        Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                                    }
                                    else
                                    {
                                        mBufPos = 0;
                                        // length_ records the real file size, which can be smaller
                                        // than mBinary.Length when a larger buffer was reserved;
                                        // for example, 3 MiB of data can sit in a 4 MiB buffer, so
                                        // consumers go by FileLength.
                                        mRemain = length_ = (int)mFileStream.Length;
                                        // LOAD is published last so the stream and counters are
                                        // ready before the next pass reads them.
                                        Interlocked.Exchange(ref mStep, (long)LOAD_Step.LOAD);
                                    }

                                }
                                else
                                {
                                    // A missing file is only logged at Log level and is reported
                                    // as NOTFOUND.
                                    mReason_ = Reason.NOTFOUND;
                                    IWLog.Log("File not found : " + mFilePath, 1UL);
                                    Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                IWLog.Warning("Exception in READCHECK " + ex.ToString(), 2UL);
                                mReason_ = Reason.UNKNOWN;
                                Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                            }
                            break;
                        case (long)LOAD_Step.LOAD:
                            try
                            {
                                // Read may return fewer bytes than asked. The counters advance by
                                // what was actually read, and the next pass continues from
                                // mBufPos.
                                int readSize = mFileStream.Read(mBinary, mBufPos, System.Math.Min(READSIZE, mRemain));
                                mBufPos += readSize;
                                mRemain -= readSize;
                                if (mRemain <= 0)
                                {
                                    // The stream is closed before LOADOK is published, so once the
                                    // main thread sees LOADOK no file handle is left open.
                                    mFileStream.Close();
                                    mFileStream = null;
                                    Interlocked.Exchange(ref mStep, (long)LOAD_Step.LOADOK);
                                    IWLog.Log("file " + mFileName + " load complete" + length_, 2UL);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                IWLog.Warning("Exception in LOAD " + ex.ToString(), (ulong)IWLog.Access.FILE);
                                // The stream is closed and nulled here so the finally block and
                                // StopTask find nothing left to close.
                                if (mFileStream != null)
                                {
                                    mFileStream.Close();
                                    mFileStream = null;
                                }
                                mReason_ = Reason.UNKNOWN;
                                Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                            }
                            break;
                        case (long)LOAD_Step.WRITECHECK:
                            try
                            {
                                // An empty or null buffer is refused rather than creating an empty
                                // file.
                                if (mBinary != null && mBinary.Length > 0)
                                {
                                    // FileMode.Create truncates an existing file, so its old
                                    // contents are gone as soon as WRITECHECK succeeds.
                                    mFileStream = new FileStream(mFilePath, FileMode.Create, FileAccess.Write);
                                    mBufPos = 0;
                                    mRemain = mBinary.Length;
                                    Interlocked.Exchange(ref mStep, (long)LOAD_Step.SAVE);
                                }
                                else
                                {
                                    IWLog.Warning("Save file length == 0 : " + mFilePath, 2UL);
                                    mReason_ = Reason.UNKNOWN;
                                    Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                IWLog.Warning("Exception in WRITECHECK " + ex.ToString(), 2UL);
                                mReason_ = Reason.UNKNOWN;
                                Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                            }
                            break;
                        case (long)LOAD_Step.SAVE: // 書き込みスレッド
                            try
                            {
                                // Writes at most 1 MiB per pass; the last pass writes only the
                                // remainder.
                                int size = System.Math.Min(READSIZE, mRemain);
                                mFileStream.Write(mBinary, mBufPos, size);
                                mBufPos += size;
                                mRemain -= size;
                                if (mRemain <= 0)
                                {
                                    mFileStream.Close();
                                    mFileStream = null;
                                    // The data reference is dropped once it has been written, so
                                    // Binary returns null after SAVEOK.
                                    mBinary = null;
                                    IWLog.Log("file " + mFileName + " write complete. size = " + mBufPos, 2UL);
                                    Interlocked.Exchange(ref mStep, (long)LOAD_Step.SAVEOK);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                IWLog.Warning(ex.ToString(), 2UL);
                                mReason_ = Reason.UNKNOWN;
                                Interlocked.Exchange(ref mStep, (long)LOAD_Step.FAIL);
                            }
                            break;
                    }
                    // The 1 ms sleep after every pass, idle passes included, keeps the polling
                    // loop from spinning.
                    Thread.Sleep(SLEEPTIME);
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch
            {
                // 例外は関知しない。
                return;
            }
            finally
            {
                // If the loop ends with a stream still open and the step is SAVE, the remaining
                // bytes are written in one go before closing, so stopping mid-save still leaves
                // the whole file. A load in progress is simply closed.
                if (mFileStream != null)
                {
                    if (Interlocked.Read(ref mStep) == (long)LOAD_Step.SAVE)
                    {
                        mFileStream.Write(mBinary, mBufPos, mRemain);
                    }
                    mFileStream.Close();
                    mFileStream = null;
                }
            }
        }

        /// <summary>
        /// メインスレッドから現在のステップ状況を見る。
        /// </summary>
        public LOAD_Step GetStep()
        {
            // Reads through Interlocked so the main thread gets the step the worker last
            // published.
            return (LOAD_Step)Interlocked.Read(ref mStep);
        }

        public Reason GetReason()
        {
            // mReason_ is a plain field that is assigned before FAIL is published, so read it
            // after GetStep returns FAIL.
            return mReason_;
        }

        public void StopTask()
        {
            Interlocked.Exchange(ref mRunning, 0);

            // スレッド切る
            if (mThread != null)
            {
                // Join blocks the caller until the worker finishes its current pass and its
                // finally block. The next StartLoad or StartSave creates a new thread.
                mThread.Join();
                mThread = null;
            }
            // mRunning goes back to 1 only after the join, so a thread started later does not exit
            // at once.
            Interlocked.Exchange(ref mRunning, 1);
            Interlocked.Exchange(ref mStep, (long)LOAD_Step.NONE);
            if (mFileStream != null)
            {
                mFileStream.Close();
                mFileStream = null;
            }
        }

        /// <summary>
        /// ロードを開始する。進行状況はGetStepで得るものとする
        /// </summary>
        /// <param name="fileName">ロードしたいファイル名</param>
        /// <param name="path">ディレクトリ名。末尾のスラッシュを含まない</param>
        /// <param name="preReserved">サイズは予めファイルサイズを計測して確保する。nullでもいい</param>
        /// <returns>成功=true, 失敗=false</returns>
        public bool StartLoad(string fileName, string path, ulong sequenceid, DoneDelegate doneDelegate, CallbackContext context = null, byte[] preReserved = null)
        {
            // The step is read once for the whole check. A request in READCHECK, LOAD, WRITECHECK
            // or SAVE, or one in SAVEOK, is refused with false.
            long mstep = Interlocked.Read(ref mStep);
            if (mstep == (long)LOAD_Step.NONE || mstep == (long)LOAD_Step.LOADOK ||
                mstep == (long)LOAD_Step.FAIL)
            {
                // Callbacks of the previous request are cleared here, so index 0 is this request.
                resultDelegate_.Clear();
                resultContext_.Clear();
                receiveSequenceId_.Clear();
                callCount_ = 1;
                resultDelegate_.Add(doneDelegate);
                resultContext_.Add(context);
                receiveSequenceId_.Add(sequenceid);

                mFileName = fileName;
                mFilePath = path;
                // preReserved may be null. A non-null buffer must be at least the file size, or
                // the load fails in READCHECK.
                mBinary = preReserved;

                if (mThread == null)
                {
                    mThread = new Thread(ThreadWork);
                    mThread.Start();
                }
                // The step is set after every field so the worker never starts on half-set data.
                Interlocked.Exchange(ref mStep, (long)LOAD_Step.READCHECK);
                return true;
            }

            return false;
        }

        /// <summary>
        /// セーブを開始する。進行状況はGetStepで得るものとする
        /// </summary>
        /// <param name="fileName">セーブしたいファイル名</param>
        /// <param name="path">ディレクトリ名。末尾にスラッシュを含まないこと</param>
        /// <param name="write">書き込みたいデータ</param>
        /// <returns>成功=true, 失敗=false</returns>
        public bool StartSave(string fileName, string path, byte[] write, ulong sequenceId, DoneDelegate doneDelegate = null, CallbackContext context = null)
        {
            // Same admission rule and callback reset as StartLoad. doneDelegate may be null and is
            // still stored as entry 0.
            long mstep = Interlocked.Read(ref mStep);
            if (mstep == (long)LOAD_Step.NONE || mstep == (long)LOAD_Step.LOADOK ||
                mstep == (long)LOAD_Step.FAIL)
            {
                resultDelegate_.Clear();
                resultContext_.Clear();
                receiveSequenceId_.Clear();
                callCount_ = 1;
                resultDelegate_.Add(doneDelegate);
                resultContext_.Add(context);
                receiveSequenceId_.Add(sequenceId);

                mFileName = fileName;
                mFilePath = path;
                // The caller's array is kept by reference, so its contents are what gets written
                // if it changes before SAVEOK or FAIL.
                mBinary = write;

                if (mThread == null)
                {
                    mThread = new Thread(ThreadWork);
                    mThread.Start();
                }
                Interlocked.Exchange(ref mStep, (long)LOAD_Step.WRITECHECK);
                return true;
            }

            return false;
        }

        public string GetFileName()
        {
            return mFileName;
        }

        public string GetFullPath()
        {
            return mFilePath;
        }

        public DoneDelegate GetDelegate(int index)
        {
            // An out-of-range index gives null rather than throwing.
            if (index >= 0 && index < resultDelegate_.Count)
            {
                return resultDelegate_[index];
            }

            return null;
        }

        public ulong GetSequenceId(int index)
        {
            // An index outside the list gives 0.
            if (index >= 0 && index < receiveSequenceId_.Count)
            {
                return receiveSequenceId_[index];
            }

            return 0;
        }

        public CallbackContext GetContext(int index)
        {
            // An index at or past the end of the list gives null.
            if (index < resultContext_.Count)
            {
                return resultContext_[index];
            }

            return null;
        }
        /// <summary>
        /// ロードの場合のみ、Loadが終了したバイナリデータをとりだす。とたんに内蔵のバイナリデータはNULLになる。
        /// swap的に使ってね。
        /// </summary>
        public byte[] GetResultAndClear()
        {
            // Hands over the buffer only in LOADOK. A second call returns null because the
            // reference has been cleared, while the step stays LOADOK.
            if (Interlocked.Read(ref mStep) == (long)LOAD_Step.LOADOK)
            {
                byte[] ret = mBinary;
                mBinary = null;
                return ret;
            }
            return null;
        }

    }
}
