/*
 * Writes timestamped log lines to a per-run text file through a queue that a background loop
 * drains. Initialize picks a platform folder, trims old log files, hooks Unity's threaded log
 * callback for errors and exceptions, and starts an async loop that empties the queue into a UTF-8
 * StreamWriter every 100 ms. The static Message and DebugLog helpers use the instance registered
 * by Setup, optionally adding the caller location or a stack trace, and Msg/MsgWarning stamp and
 * enqueue each line. On application quit the loop is cancelled and Finish writes out whatever is
 * left and closes the writer. Every enqueue path checks initialized, so lines logged before
 * Initialize completes are dropped.
 */
namespace Delta.Core.Utility
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using UnityEngine;

    /// <summary>
    /// ログクラス
    /// </summary>
    public class ActionLogger : SingletonMonoBehaviour<ActionLogger>
    {
        /// <summary>
        /// Chooses how the static Message helpers decorate text before it is queued; Simple passes
        /// the text through unchanged.
        /// </summary>
        public enum LogFormat
        {
            Simple, // 単純なログのみ
            CallerClass, // ログの前に呼出し元のファイル名・行番号を表示
            StackTrace, // ログの直後に呼出し元のスタックトレースを表示
        };

        /// <summary>
        /// Signature of the hook that receives each queued line just before the write loop writes
        /// it to the file.
        /// </summary>
        public delegate void LogQueueDelegate(string text);

        private bool initialized_ = false;

        private LogFormat logFormat_;
        /// <summary>
        /// Upper bound on files left in the log folder after trimming; the file for the current run
        /// is opened after trimming, so the folder can hold one more than this.
        /// </summary>
        private const int DefaultLogFileMax = 10;
        private int logFileMax_ = DefaultLogFileMax;
        private CancellationTokenSource cts_;
        private string productName_;
        /// <summary>
        /// Points to the "log" subfolder once Initialize has run, while logFile_ holds the full
        /// path of this run's file inside it.
        /// </summary>
        public string logPath_;
        public string logFile_;
        /// <summary>
        /// Static, so it is shared by every instance; only the write loop invokes it, and the final
        /// drain in Finish does not.
        /// </summary>
        public static LogQueueDelegate OnLogQueue;

        /// <summary>
        /// Short level tag written into each line; Msg uses "L", MsgWarning uses "W", and the
        /// threaded callback uses "E" or "Ex".
        /// </summary>
        public readonly Dictionary<int, string> logLevelCase = new Dictionary<int, string>()
        {
            { (int)LogType.Error, "E" },
            { (int)LogType.Assert, "A" },
            { (int)LogType.Warning, "W" },
            { (int)LogType.Log, "L" },
            { (int)LogType.Exception, "Ex" },
        };

        /// <summary>
        /// Wall-clock format used at the start of every line and by GetNow.
        /// </summary>
        public const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss";

        /// <summary>
        /// Set only by Setup; the static helpers do nothing at all while it is null.
        /// </summary>
        private static ActionLogger actionLogger_;

        /// <summary>
        /// Started at the end of Initialize, so the start banner queued just before it shows 0.0000
        /// elapsed seconds.
        /// </summary>
        private Stopwatch stopWatch_ = new Stopwatch();
        /// <summary>
        /// A BlockingCollection over a ConcurrentQueue lets the main thread and the threaded log
        /// callback Add at the same time, while the loop takes lines back out in FIFO order.
        /// </summary>
        private readonly BlockingCollection<string> logQueue = new BlockingCollection<string>(new ConcurrentQueue<string>());
        private StreamWriter streamWriter_ = null;

        public bool initialized
        {
            get { return initialized_; }
            private set { initialized_ = value; }
        }

        public LogFormat logFormat
        {
            get { return logFormat_; }
            private set { logFormat_ = value; }
        }

        /// <summary>
        /// Creates a persistent GameObject, adds the component and records it as actionLogger_;
        /// nothing is written until Initialize is called on that instance.
        /// </summary>
        public static bool Setup(int logFileMax = DefaultLogFileMax)
        {
            var instance = new GameObject("ActionLogger");
            if (instance != null)
            {
                DontDestroyOnLoad(instance);
                actionLogger_ = instance.AddComponent<ActionLogger>();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs once. The empty-product-name and unsupported-platform branches return before
        /// initialized is set, so a later call can try again.
        /// </summary>
        public void Initialize(string productName, LogFormat logFormat = LogFormat.Simple, int logFileMax = DefaultLogFileMax)
        {
            if (!initialized)
            {
                if (string.IsNullOrEmpty(productName))
                {
                    UnityEngine.Debug.LogError("Could not initialize Action Logger because there is no product name.");
                    return;
                }
                productName_ = productName;
                logFormat_ = logFormat;
                logFileMax_ = logFileMax;

                string publicDocumentsPath = null;
                // On Windows the log root is the user's Documents folder plus the product name.
                if (Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer || Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
                {
                    publicDocumentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    publicDocumentsPath = Path.Combine(publicDocumentsPath, productName_);
                }
                else if (Application.platform == UnityEngine.RuntimePlatform.OSXPlayer || Application.platform == UnityEngine.RuntimePlatform.OSXEditor)
                {
                    publicDocumentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + ("/Documents");
                    publicDocumentsPath = publicDocumentsPath.Replace("\\", "/");
                    publicDocumentsPath = Path.Combine(publicDocumentsPath, productName_);
                }
                else if (Application.platform == UnityEngine.RuntimePlatform.Android)
                {
                    publicDocumentsPath = Application.persistentDataPath;
                    logPath_ = publicDocumentsPath;
                }
                else if (Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                {
                    publicDocumentsPath = Application.persistentDataPath;
                    logPath_ = publicDocumentsPath;
                }
                else
                {
                    UnityEngine.Debug.LogError("Could not initialize Action Logger.");
                    return;
                }

                // The name has the form log_yyyyMMdd_HHmmss.txt, so sorting by name gives
                // chronological order, which LimitLogFiles depends on. Two runs started in the
                // same second share one file, and the writer opens it in append mode.
                string fileName = string.Format("log_{0}.txt", System.DateTimeOffset.Now.ToString("yyyyMMdd_HHmmss"));
                logPath_ = Path.Combine(publicDocumentsPath, "log");
                logFile_ = Path.Combine(logPath_, fileName);

                // ログファイルの数を制限
                LimitLogFiles();

                // ログコールバックを登録
                UnityEngine.Application.logMessageReceivedThreaded += OnLogMessageReceivedThreaded;

                cts_ = new CancellationTokenSource();
                // The code in LogWriteLoop before its first await runs synchronously, so the
                // directory exists and the writer is open before initialized becomes true.
                LogWriteLoop(cts_.Token);

                // This must be set before the banner, because Msg drops text while initialized is
                // false.
                initialized = true;

                Msg(string.Format("==================== ActionLogger Start ({0}) ====================", productName_));
                stopWatch_.Start();
            }
        }

        /// <summary>
        /// Cancels first so the loop exits when it next wakes, then Finish drains the queue
        /// synchronously. Both are skipped if Initialize never reached the point where cts_ is
        /// created.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (cts_ != null)
            {
                cts_.Cancel();
                Finish();
            }
        }

        /// <summary>
        /// ログ呼出し元のファイル名と行番号を取得
        /// </summary>
        /// <returns></returns>
        public static string GetCallerClass()
        {
            // Splits the Unity stack trace into lines and treats the third one (index 2) as the
            // caller's frame. Returns "" when there are fewer than three lines.
            string[] stackTrace = UnityEngine.StackTraceUtility.ExtractStackTrace().Split(new string[] { "\n" }, System.StringSplitOptions.None);
            if (stackTrace != null && stackTrace.Length > 2)
            {
                // For a frame such as "NS.Foo:Bar() (at Assets/Foo.cs:42)", splitting on ':' and
                // ')' gives "NS.Foo", "Bar(", " (at Assets/Foo.cs", "42", "", which is rebuilt as
                // "NS.Foo:Bar()(42)". A frame with fewer than four pieces yields "".
                string[] call = stackTrace[2].Split(new string[] { ":", ")" }, System.StringSplitOptions.None);
                if (call != null && call.Length > 3)
                {
                    return string.Format("{0}:{1})({2})", call[0], call[1], call[3]);
                }
            }
            return "";
        }

        /// <summary>
        /// ログ呼出し元のスタックトレースを取得
        /// </summary>
        /// <returns></returns>
        public static string GetStackTrace()
        {
            // Joins the lines from index 2 up to, but not including, the last split element, each
            // followed by "\n". With fewer than three lines it returns "".
            string[] stackTrace = UnityEngine.StackTraceUtility.ExtractStackTrace().Split(new string[] { "\n" }, System.StringSplitOptions.None);
            if (stackTrace != null && stackTrace.Length > 2)
            {
                string output = "";
                for (int i = 2; i < stackTrace.Length - 1; ++i)
                {
                    if (output.Length == 0)
                    {
                        output = stackTrace[i] + "\n";
                    }
                    else
                    {
                        output = output + stackTrace[i] + "\n";
                    }
                }
                return output;
            }
            return "";
        }

        /// <summary>
        /// 通常ログのファイル出力
        /// </summary>
        /// <param name="condition"></param>
        public void Msg(string condition)
        {
            if (initialized)
            {
                // A line reads as wall-clock time, elapsed seconds to four places (12.34567 s
                // prints as 12.3457), the tag "L", and then the text.
                string logText = string.Format("{0} {1:F4} {2} {3}", System.DateTimeOffset.Now.ToString(DateTimeFormat),
                                                                     stopWatch_.Elapsed.TotalSeconds,
                                                                     logLevelCase[(int)LogType.Log],
                                                                     condition);
                // Only enqueues the line; the write happens on the next loop pass, up to about 100
                // ms later.
                logQueue.Add(logText);
            }
        }

        /// <summary>
        /// 注意ログのファイル出力
        /// </summary>
        /// <param name="condition"></param>
        public void MsgWarning(string condition)
        {
            if (initialized)
            {
                // Same layout as Msg but with the "W" tag.
                string logText = string.Format("{0} {1:F4} {2} {3}", System.DateTimeOffset.Now.ToString(DateTimeFormat),
                                                                     stopWatch_.Elapsed.TotalSeconds,
                                                                     logLevelCase[(int)LogType.Warning],
                                                                     condition);
                logQueue.Add(logText);
            }
        }

        /// <summary>
        /// CallerClass puts the caller location before the text. StackTrace puts the trace after a
        /// newline, so one entry spans several lines in the file.
        /// </summary>
        public static void Message(string condition)
        {
            if (actionLogger_ != null)
            {
                if (actionLogger_.logFormat == LogFormat.CallerClass)
                {
                    string callerClass = GetCallerClass();
                    actionLogger_.Msg(string.Format("{0} {1}", callerClass, condition));
                }
                else if (actionLogger_.logFormat == LogFormat.StackTrace)
                {
                    string stackTrace = GetStackTrace();
                    actionLogger_.Msg(string.Format("{0}\n{1}", condition, stackTrace));
                }
                else
                {
                    actionLogger_.Msg(condition);
                }
            }
        }

        /// <summary>
        /// ログのファイル出力フォーマット指定
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void MessageFormat(string format, params object[] args)
        {
            if (actionLogger_ != null)
            {
                // The arguments are formatted here, once, before any caller location or stack
                // trace is added.
                string condition = string.Format(format, args);
                if (actionLogger_.logFormat == LogFormat.CallerClass)
                {
                    string callerClass = GetCallerClass();
                    actionLogger_.Msg(string.Format("{0} {1}", callerClass, condition));
                }
                else if (actionLogger_.logFormat == LogFormat.StackTrace)
                {
                    string stackTrace = GetStackTrace();
                    actionLogger_.Msg(string.Format("{0}\n{1}", condition, stackTrace));
                }
                else
                {
                    actionLogger_.Msg(condition);
                }
            }
        }


        /// <summary>
        /// 注意ログのファイル出力
        /// </summary>
        /// <param name="condition"></param>
        public static void MessageWarning(string condition)
        {
            // The warning counterpart of Message: the same three formats, sent through MsgWarning.
            if (actionLogger_ != null)
            {
                if (actionLogger_.logFormat == LogFormat.CallerClass)
                {
                    string callerClass = GetCallerClass();
                    actionLogger_.MsgWarning(string.Format("{0} {1}", callerClass, condition));
                }
                else if (actionLogger_.logFormat == LogFormat.StackTrace)
                {
                    string stackTrace = GetStackTrace();
                    actionLogger_.MsgWarning(string.Format("{0}\n{1}", condition, stackTrace));
                }
                else
                {
                    actionLogger_.MsgWarning(condition);
                }
            }
        }

        /// <summary>
        /// フォーマット指定
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void MessageWarningFormat(string format, params object[] args)
        {
            if (actionLogger_ != null)
            {
                // The warning counterpart of MessageFormat.
                string condition = string.Format(format, args);
                if (actionLogger_.logFormat == LogFormat.CallerClass)
                {
                    string callerClass = GetCallerClass();
                    actionLogger_.MsgWarning(string.Format("{0} {1}", callerClass, condition));
                }
                else if (actionLogger_.logFormat == LogFormat.StackTrace)
                {
                    string stackTrace = GetStackTrace();
                    actionLogger_.MsgWarning(string.Format("{0}\n{1}", condition, stackTrace));
                }
                else
                {
                    actionLogger_.MsgWarning(condition);
                }
            }
        }

        /// <summary>
        /// Debug.Logをファイル出力用に複製する
        /// </summary>
        /// <param name="message"></param>
        public static void DebugLog(string message)
        {
            // Debug.Log also raises logMessageReceivedThreaded, but that handler records only
            // errors and exceptions, so this message reaches the file once, through Message.
            UnityEngine.Debug.Log(message);
            ActionLogger.Message(message);
        }

        /// <summary>
        /// Debug.LogFormatをファイル出力用に複製する
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void DebugLogFormat(string format, params object[] args)
        {
            // The same arguments are formatted separately by Unity's console and by MessageFormat.
            UnityEngine.Debug.LogFormat(format, args);
            ActionLogger.MessageFormat(format, args);
        }

        /// <summary>
        /// Debug.LogWarningをファイル出力用に複製する
        /// </summary>
        /// <param name="message"></param>
        public static void DebugLogWarning(string message)
        {
            // Warnings are likewise ignored by the threaded handler, so MessageWarning is the only
            // path that writes this one to the file.
            UnityEngine.Debug.LogWarning(message);
            ActionLogger.MessageWarning(message);
        }

        /// <summary>
        /// Debug.LogWarningFormatをファイル出力用に複製する
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void DebugLogWarningFormat(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarningFormat(format, args);
            ActionLogger.MessageWarningFormat(format, args);
        }

        /// <summary>
        /// Current local time in the same format the log lines use.
        /// </summary>
        public static string GetNow()
        {
            return System.DateTimeOffset.Now.ToString(DateTimeFormat);
        }

        /// <summary>
        /// Unity may call this from any thread, which is why it only enqueues. Log, Warning and
        /// Assert messages from Unity are not recorded here.
        /// </summary>
        private void OnLogMessageReceivedThreaded(string condition, string stacktrace, LogType type)
        {
            if (initialized)
            {
                if ((type == LogType.Error || type == LogType.Exception))
                {
                    string logText;
                    // Unlike Msg, these lines have no elapsed-seconds column; when Unity supplies
                    // a stack trace it goes on the following lines.
                    if (string.IsNullOrEmpty(stacktrace))
                    {
                        logText = string.Format("{0} {1} {2}", System.DateTimeOffset.Now.ToString(DateTimeFormat),
                                                               logLevelCase[(int)type],
                                                               condition);
                    }
                    else
                    {
                        logText = string.Format("{0} {1} {2}\n{3}", System.DateTimeOffset.Now.ToString(DateTimeFormat),
                                                                    logLevelCase[(int)type],
                                                                    condition,
                                                                    stacktrace);
                    }
                    logQueue.Add(logText);
                }
            }
        }

        /// <summary>
        /// Creates the log directory if it is missing, opens the file for appending, then every 100
        /// ms checks for cancellation and drains the queue. On cancellation it stops without
        /// writing, leaving any queued lines for Finish.
        /// </summary>
        private async void LogWriteLoop(CancellationToken cancellationToken)
        {
            streamWriter_ = null;

            FileInfo fileInfo = new FileInfo(logFile_);
            DirectoryInfo directoryInfo = fileInfo.Directory;
            if (directoryInfo != null && !directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            streamWriter_ = new StreamWriter(logFile_, true, Encoding.UTF8);

            while (true)
            {
                await Task.Delay(100);

                //キャンセル確認
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Take blocks on an empty collection, so Count is checked first to keep the loop
                // from waiting on it.
                if (logQueue.Count > 0)
                {
                    while (logQueue.Count > 0)
                    {
                        string logText = logQueue.Take();

                        //入出力があればコールバックする
                        if (OnLogQueue != null)
                        {
                            // The hook runs before the line is written, for every line the loop
                            // drains.
                            OnLogQueue(logText);
                        }

                        await streamWriter_.WriteLineAsync(logText);
                    }

                    // One flush per drained batch, not one per line.
                    await streamWriter_.FlushAsync();
                }
            }
        }

        /// <summary>
        /// Queues the end banner through Msg, then writes the remaining lines with blocking calls,
        /// flushes and closes. Setting the writer to null makes any later call do nothing.
        /// </summary>
        private void Finish()
        {
            if (streamWriter_ != null)
            {
                Msg(string.Format("==================== ActionLogger End ({0}) ====================", productName_));
                if (logQueue.Count > 0)
                {
                    while (logQueue.Count > 0)
                    {
                        string logText = logQueue.Take();

                        streamWriter_.WriteLine(logText);
                    }
                    streamWriter_.Flush();
                }

                streamWriter_.Close();
                streamWriter_.Dispose();
                streamWriter_ = null;
            }
        }

        /// <summary>
        /// ログファイルの数を制限する
        /// </summary>
        private void LimitLogFiles()
        {
            if (Directory.Exists(logPath_))
            {
                // Matches every file in the folder and sorts by name, so the oldest timestamps
                // come first.
                List<FileInfo> fileInfos = new DirectoryInfo(logPath_).GetFiles("*.*").OrderBy(f => f.Name).ToList();
                // With 13 files and a maximum of 10, delNum is 3 and the three oldest are deleted;
                // when it is zero or negative the loop does not run.
                var delNum = fileInfos.Count - logFileMax_;

                for (int i = 0; i < delNum; i++)
                {
                    try
                    {
                        // A failed delete is ignored, so the folder can stay above the limit.
                        fileInfos[i].Delete();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every file in the log folder except the current run's file, ignoring failures;
        /// when logFile_ is empty it also removes all subfolders recursively.
        /// </summary>
        public void CleanLog()
        {
            if (Directory.Exists(logPath_))
            {
                DirectoryInfo logPathInfo = new DirectoryInfo(logPath_);

                string logFileFileName = "";
                if (!string.IsNullOrEmpty(logFile_))
                {
                    logFileFileName = Path.GetFileName(logFile_);
                }
                foreach (FileInfo file in logPathInfo.GetFiles())
                {
                    try
                    {
                        if (string.IsNullOrEmpty(logFileFileName) || file.Name != logFileFileName)
                        {
                            file.Delete();
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                if (string.IsNullOrEmpty(logFile_))
                {
                    foreach (DirectoryInfo dir in logPathInfo.GetDirectories())
                    {
                        try
                        {
                            dir.Delete(true);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
