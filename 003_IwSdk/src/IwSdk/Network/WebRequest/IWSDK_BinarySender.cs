/*
 * Declares serializable reply shapes and a sender that uploads one file. Each reply shape has a
 * __dat payload and an __err block. IWSDK_BinarySender is configured through SetLoadFileName. When
 * Unity calls Start, which also happens in edit mode, it reads filePath/fileName into memory. It
 * encrypts the bytes with the given IV and key when a key is set, and lets the optional adjust
 * delegate rework the encrypted result. It then posts the payload as the binary_file field through
 * the inherited request coroutine, with ResultDelegate as the callback. A failed load or a caught
 * exception sets step_ to End and calls the optional fail delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using IwSdk.Common;

namespace IwSdk.Network.WebRequest
{
    // -------------------------------------------------------------------------------
    [Serializable]
    public class JSON_CheckCommonResponse
    {
        /// <summary>
        /// __dat carries the payload and __err the error code, message and two integer details; the
        /// other reply classes below share this layout.
        /// </summary>
        public dat __dat;
        [Serializable]
        public class dat
        {
            public string result;
        };
        public err __err;
        [Serializable]
        public class err
        {
            public int errCode;
            public string errMsg;
            public int errVar;
            public int errLoc;
        };
    };
    // -------------------------------------------------------------------------------
    [Serializable]
    public class JSON_CheckBinaryCode
    {
        public dat __dat;
        [Serializable]
        public class dat
        {
            public string binaryCode;   //バイナリコード
            public string result;
        };

        public err __err;
        [Serializable]
        public class err
        {
            public int errCode;
            public string errMsg;
            public int errVar;
            public int errLoc;
        };
    };

    // -------------------------------------------------------------------------------
    [Serializable]
    public class JSON_CheckModelUpload
    {
        public dat __dat;
        [Serializable]
        public class dat
        {
            public int binaryId;        //バイナリID
            public int characterId;     //キャラクターID
            public string binaryCode;   //バイナリコード
            public string binaryName;   //バイナリ名
            public string binaryProfile;    //プロフィール
            public string binaryHash;   //ハッシュ
            public string binaryPath;   //保存先
            public int publicGrade; //公開PublicGrade
            public string publicStarted;    //公開開始
            public string publicEnded;  //公開終了
            public int tradePrice; //譲渡価格
            public string tradeStarted; //譲渡価格開始日時
            public string tradeEnded;   //譲渡価格終了日時
            public string created;  //新規作成日時
            public string modified; //更新日時
            public string result;
        };

        public err __err;
        [Serializable]
        public class err
        {
            public int errCode;
            public string errMsg;
            public int errVar;
            public int errLoc;
        };
    };

    // -------------------------------------------------------------------------------
    [Serializable]
    public class JSON_LoginResponse
    {
        public dat __dat;
        [Serializable]
        public class dat
        {
            public string accountUuid;
            public string characterUuid;
            public string accountToken;
            public int accountGrade;
            public string result;
        };

        public err __err;
        [Serializable]
        public class err
        {
            public int errCode;
            public string errMsg;
            public int errVar;
            public int errLoc;
        };
    };
    // -------------------------------------------------------------------------------
    [Serializable]
    public class JSON_CryptResponse
    {
        public dat __dat;
        [Serializable]
        public class keys
        {
            public string binaryCode;
            public string aesKey;
        };
        [Serializable]
        public class dat
        {
            /// <summary>
            /// Each entry pairs a binary code with its key string.
            /// </summary>
            public List<keys> keyPairs;
            public string result;
        };

        public err __err;
        [Serializable]
        public class err
        {
            public int errCode;
            public string errMsg;
            public int errVar;
            public int errLoc;
        };
    };
    // -------------------------------------------------------------------------------


// WebRequest -----------------------------------------------------------------------
// バイナリコード送信処理
//
// Editorで駆動される。
//
// -------------------------------------------------------------------------------
    /// <summary>
    /// バイナリコード送信
    /// </summary>
    [ExecuteInEditMode]
    public class IWSDK_BinarySender : IW_WebRequestTask
    {
        private string fileName_ = "";
        private string filePath_ = "";
        /// <summary>
        /// When null, the file is sent as read, and the adjust delegate is never called.
        /// </summary>
        private byte[] cryptKey_ = null;
        private byte[] cryptIV_ = null;
        private byte[] sendBytes_ = null;
        /// <summary>
        /// Receives the encrypted bytes and the IV; its return value replaces the payload, and
        /// returning null stops the send.
        /// </summary>
        public delegate byte[] AdjustDelegate(byte[] recvBytes, byte[] iv);
        private AdjustDelegate adjustDelegate_;
        /// <summary>
        /// Receives a short fixed text for either a failed load or a caught exception; it is not
        /// called when the payload ends up null.
        /// </summary>
        public delegate void FailDelegate(string errorMsg);
        private FailDelegate failDelegate_;

        /// <summary>
        /// ファイル情報の設定
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="filePath"></param>
        public void SetLoadFileName(string fileName, string filePath, byte[] cryptKey, byte[] cryptIV, AdjustDelegate adjustDelg, FailDelegate failDelg)
        {
            // Start reads these values once, so they must be set before Unity runs Start on this
            // component.
            fileName_ = fileName;
            filePath_ = filePath;
            cryptKey_ = cryptKey;
            cryptIV_ = cryptIV;
            adjustDelegate_ = adjustDelg;
            failDelegate_ = failDelg;
        }

        /// <summary>
        /// 準備
        /// </summary>
        private void Start()
        {
            // With filePath "/data" and fileName "a.bin" this reads /data/a.bin; a forward slash
            // is always inserted as the separator.
            string filePath = filePath_ + "/" + fileName_;
            FileStream fs = null;
            bool loadExc = false;
            IWLog.Log("Binary send start " + filePath);
            try
            {
                // A missing file leaves loadExc false, which leads to the Fileload Error branch.
                if(File.Exists(filePath))
                {
                    FileInfo fileInfo = new System.IO.FileInfo(filePath);
                    if (fileInfo != null)
                    {
                        fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                        if (fs != null)
                        {
                            // The whole file goes into one buffer sized from the stream length.
                            sendBytes_ = new byte[(int)fs.Length];

                            if (sendBytes_ != null)
                            {
                                fs.Read(sendBytes_, 0, (int)fs.Length);
                                loadExc = true;
                            }
                        }
                    }
                }
                // On the normal path, the stream is closed before encryption and sending.
                if (fs != null)
                    fs.Close();

                // 処理成功時、Crypt処理
                if (loadExc == true)
                {
                    // Crypt処理
                    if (cryptKey_ != null)
                    {
                        IWLog.Log("");
                        // Arguments go in the order bytes, IV, key.
                        sendBytes_ = IW_CryptManager.Encrypt(sendBytes_, cryptIV_, cryptKey_);
                        IWLog.Log("Crypt done " + filePath, IWLog.Level.DebugLog);

                        // The adjust step runs only on the encrypted path, after encryption.
                        if(adjustDelegate_!=null)
                        {
                            sendBytes_ = adjustDelegate_(sendBytes_, cryptIV_);
                            IWLog.Log("");
                        }
                    }
                    else
                    {
                        IWLog.Log("");
                    }
                    // A null payload here comes from Encrypt or the adjust delegate. The task then
                    // ends with a warning but without calling the fail delegate.
                    if (sendBytes_ != null)
                    {
                        IWLog.Log("Send " + filePath + " " + sendBytes_.Length, IWLog.Level.DebugLog);
                        // The bytes are registered as the binary_file post field before the
                        // request coroutine starts.
                        SetPostParam("binary_file", sendBytes_);
                        StartRequestWithDefaultCoroutine(ResultDelegate);
                    }
                    else
                    {
                        step_ = Step.End;
                        IWLog.Warning("Encrypt Error " + filePath, IWLog.Level.DebugLog);
                    }
                }
                else
                {
                    // Ending the task here means no request is ever started for this file.
                    step_ = Step.End;
                    IWLog.Log("Fileload Error " + filePath, IWLog.Level.DebugLog);
                    if (failDelegate_ != null)
                    {
                        failDelegate_("Fileload Error ");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from reading, encryption, the adjust delegate or starting the request
                // all end up here.
                step_ = Step.End;
                IWLog.Log("Fileload Exception " + filePath + " " + e.ToString(), IWLog.Level.DebugLog);
                if (failDelegate_ != null)
                {
                    failDelegate_("Fileload Exception ");
                }
            }
        }
    }
};
