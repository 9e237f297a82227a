/*
 * Runs AES decryption on a worker thread and delivers the result through a callback invoked from
 * Update. CryptManager.StartDecrypt creates a CryptWorker, which stores the data, key, IV and
 * callbacks, starts its thread and then moves step_ from NONE to PRE. The thread polls step_ every
 * millisecond, applies the optional pre-processing, runs Decrypt and sets SUCCESS or FAIL. Update
 * polls each worker, calls its callback with the bytes or null, stops its thread and drops it from
 * the list. Encrypt and Decrypt use a 128-bit block, ECB mode and PKCS7 padding, and return null
 * on any failure.
 */
using UnityEngine;
using IwSdk.Common;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// 複合化用スレッドワーカークラス
    /// </summary>
    public class CryptWorker
    {
        /// <summary>
        /// Stored in step_ as a long so it can be read and written with Interlocked from both
        /// threads. The order is NONE until started, PRE while pre-processing, ENCRYPT or DECRYPT
        /// while working, then SUCCESS or FAIL as terminal states.
        /// </summary>
        public enum Crypt_Step : long
        {
            NONE = 0,
            PRE,
            ENCRYPT,
            DECRYPT,
            SUCCESS,
            FAIL
        }

        // スレッドが実行を終了しても良いかのフラグ
        //　実際にリクエストが終了する際に0になる
        private long running_ = 1;
        /// <summary>
        /// Starts at NONE, which ThreadWork has no case for, so the thread idles until StartDecrypt
        /// publishes PRE.
        /// </summary>
        private long step_ = 0;

        //待ち時間
        private const int SLEEPTIME = 1;

        // 複合化に使うBase64キー
        private string cryptKey_ = "";
        // 複合化に使うBase64IV
        private string cryptIV_ = "";

        // 暗号化方向
        public enum CryptType
        {
            NONE,
            ENCRYPT,
            DECRYPT,
        };
        /// <summary>
        /// Read by the worker only in the PRE step; a value of NONE leaves step_ at PRE, so the
        /// worker keeps looping without advancing.
        /// </summary>
        private CryptType cryptType_ = CryptType.NONE;

        // 暗号化処理に渡されるbyte列
        private byte[] cryptBytes_ = null;

        //前処理デリゲート
        public delegate byte[] AdjustDelegate(byte[] recvBytes);
        /// <summary>
        /// Optional transform applied once to cryptBytes_ on the worker thread, in the PRE step,
        /// before decryption.
        /// </summary>
        private AdjustDelegate preDelegate_ = null;

        // 処理終了後に実行されるデリゲート
        public delegate void HookDelegate(byte[] recvBytes);
        /// <summary>
        /// Invoked by CryptManager.Update with the result or null; the worker itself never calls
        /// it.
        /// </summary>
        private HookDelegate doneDelegate_ = null;

        // スレッド
        private System.Threading.Thread thread_ = null;

        // スレッドワーカークラス
        private void ThreadWork()
        {
            // Any exception, including one thrown by preDelegate_, ends the thread quietly and
            // leaves step_ at its current value.
            try
            {
                // Loops until StopTask clears running_; SUCCESS and FAIL have no case, so after
                // finishing, the thread only sleeps until it is stopped.
                while (System.Threading.Interlocked.Read(ref running_) != 0)
                {
                    long stepvar = System.Threading.Interlocked.Read(ref step_);

                    switch (stepvar)
                    {
                        // 前処理してから
                        case (long)Crypt_Step.PRE:
                            if (preDelegate_ != null)
                            {
                                // Runs on the worker thread, so the delegate must not call Unity
                                // APIs that require the main thread.
                                cryptBytes_ = preDelegate_(cryptBytes_);
                            }
                            switch (cryptType_)
                            {
                                // 暗号化処理かどうか
                                case CryptType.ENCRYPT:
                                    System.Threading.Interlocked.Exchange(ref step_, (long)Crypt_Step.ENCRYPT);
                                    break;

                                // 復号化処理かどうか
                                case CryptType.DECRYPT:
                                    System.Threading.Interlocked.Exchange(ref step_, (long)Crypt_Step.DECRYPT);
                                    break;
                            }
                            break;

                        // 暗号化して
                        case (long)Crypt_Step.ENCRYPT:
                            // cryptBytes_ is replaced before step_ changes, so a reader that sees
                            // SUCCESS through Interlocked.Read also sees the new bytes.
                            var toWrite = CryptManager.Encrypt(cryptBytes_, cryptIV_, cryptKey_);
                            if (toWrite != null)
                            {
                                cryptBytes_ = toWrite;
                                System.Threading.Interlocked.Exchange(ref step_, (long)Crypt_Step.SUCCESS);
                            }
                            else
                            {
                                System.Threading.Interlocked.Exchange(ref step_, (long)Crypt_Step.FAIL);
                            }
                            break;

                        // 複合化して
                        case (long)Crypt_Step.DECRYPT:
                            var toRead = CryptManager.Decrypt(cryptBytes_, cryptIV_, cryptKey_);
                            if (toRead != null)
                            {
                                cryptBytes_ = toRead;
                                System.Threading.Interlocked.Exchange(ref step_, (long)Crypt_Step.SUCCESS);
                            }
                            else
                            {
                                System.Threading.Interlocked.Exchange(ref step_, (long)Crypt_Step.FAIL);
                            }
                            break;
                    }

                    // スリープ
                    System.Threading.Thread.Sleep(SLEEPTIME);
                }
            }
            // スレッド中断要求の例外をキャッチ＋何もしない
            catch (System.Threading.ThreadAbortException) { }
            catch { }
        }

        /// <summary>
        /// 暗号化・復号化処理を実行して良い状態になったかどうか
        /// </summary>
        public Crypt_Step GetStep()
        {
            // Interlocked.Read gives an atomic 64-bit read of step_ on the main thread while the
            // worker thread writes it.
            return (Crypt_Step)System.Threading.Interlocked.Read(ref step_);
        }

        /// <summary>
        /// 処理後に実行するデリゲートを取得する
        /// </summary>
        public HookDelegate GetResultDelegate()
        {
            return doneDelegate_;
        }
        /// <summary>
        /// 暗号化・復号化処理が終了して取得してよい結果を取得する
        /// </summary>
        public byte[] GetResult()
        {
            // Meaningful only once GetStep returns SUCCESS; before that it holds the input or the
            // pre-processed bytes.
            return cryptBytes_;
        }

        /// <summary>
        /// 作業スレッドを終了させる
        /// </summary>
        public void StopTask()
        {
            // Clearing running_ first lets the loop exit at its next check, about one sleep
            // interval later, so Join returns promptly.
            System.Threading.Interlocked.Exchange(ref running_, (long)0);
            if (thread_ != null)
            {
                // Blocks the caller until ThreadWork returns; because thread_ is then cleared, a
                // second call skips the join.
                thread_.Join();
                thread_ = null;
            }
        }

        /// <summary>
        /// 複合化処理を開始する
        /// </summary>
        public void StartDecrypt(byte[] recvByte, string cryptKey , string cryptIv ,HookDelegate doneDelegate, AdjustDelegate preDelegate = null, CallbackContext context = null)
        {
            cryptBytes_ = recvByte;
            doneDelegate_ = doneDelegate;
            preDelegate_ = preDelegate;
            cryptKey_ = cryptKey;
            cryptIV_ = cryptIv;

            // ワーカースレッド生成
            thread_ = new System.Threading.Thread(ThreadWork);
            // The thread starts before cryptType_ is set, which works because it does nothing
            // while step_ is NONE. The Interlocked.Exchange that publishes PRE comes last so every
            // field above is written before the worker acts on it.
            thread_.Start();

            // 複合化開始
            cryptType_ = CryptType.DECRYPT;
            System.Threading.Interlocked.Exchange(ref step_, (long)Crypt_Step.PRE);
        }
    }

    /// <summary>
    /// 作業用スレッドを管理するクラス
    /// マルチスレッドセーフではない　このクラスのBehaviourから操作する必要がある
    /// </summary>
    public class CryptManager : MonoBehaviour
    {
        public static string CONST_IV = "0000000000000000";
      
        /// <summary>
        /// Accessed only by StartDecrypt and Update on the main thread; List has no synchronisation
        /// of its own.
        /// </summary>
        private List<CryptWorker> workerList_ = new List<CryptWorker>();

        // Update is called once per frame
        void Update()
        {
            // Iterates from the end so that RemoveAt does not shift workers that are still to be
            // visited.
            for (int ii = workerList_.Count - 1; ii >= 0; ii--)
            {
                var worker = workerList_[ii] as CryptWorker;
                CryptWorker.Crypt_Step stepvar = worker.GetStep();

                // 成功/失敗のいずれかに達した
                if (stepvar == CryptWorker.Crypt_Step.SUCCESS || stepvar == CryptWorker.Crypt_Step.FAIL)
                {
                    //終了処理して
                    if (worker.GetResultDelegate() != null)
                    {
                        //成功している
                        if(stepvar == CryptWorker.Crypt_Step.SUCCESS)
                        {
                            // Runs inside Update on the main thread, so the callback may use Unity
                            // objects; a FAIL result delivers null instead.
                            worker.GetResultDelegate()(worker.GetResult());
                        }
                        else //Failしている
                        {
                            worker.GetResultDelegate()(null);
                        }
                       
                        worker.StopTask();
                    }

                    // Removed on both outcomes, so each worker reports exactly once.
                    workerList_.RemoveAt(ii);
                }

            }
        }

        /// <summary>
        /// 複合化を行う
        /// </summary>
        public void StartDecrypt(byte[] recvByte, string key, string iv , CryptWorker.HookDelegate resultDelegate,CryptWorker.HookDelegate preDelegate = null,CallbackContext context = null)
        {
            var newWorker = new CryptWorker();

            // A non-empty iv is UTF-8 encoded by Decrypt, and the whole of recvByte is then
            // treated as Base64 ciphertext.
            newWorker.StartDecrypt(recvByte, key, iv, resultDelegate, null, null);

            workerList_.Add(newWorker);
        }


        public void StartDecrypt(byte[] recvByte, string key, CryptWorker.HookDelegate resultDelegate, CryptWorker.HookDelegate preDelegate = null, CallbackContext context = null)
        {
            var newWorker = new CryptWorker();

            // Passes an empty IV, so Decrypt takes the first 16 bytes of recvByte as the IV and
            // the rest as Base64 ciphertext.
            newWorker.StartDecrypt(recvByte, key,"", resultDelegate, null, null);

            workerList_.Add(newWorker);
        }
        /// <summary>
        /// 指定バイト列を暗号化する
        /// </summary>
        /// <param name="toWrite">暗号化するバイト列　元</param>
        ///  <param name="iv">暗号化するためのIV 暗号化方が指定のものを使う</param>
        /// <returns>暗号化されたバイト列　失敗した場合はnull</returns>
        public static byte[] Encrypt(byte[] toWrite, string iv , string key)
        {
            try
            {
                using (AesManaged aesManaged = new AesManaged())
                {
                    aesManaged.BlockSize = 128;
                    aesManaged.KeySize = 256;
                    aesManaged.Mode = CipherMode.ECB;
                    aesManaged.Padding = PaddingMode.PKCS7;

                    // An empty iv falls back to CONST_IV, whose UTF-8 bytes become the IV.
                    if (iv == "")
                    {
                        iv = CONST_IV;
                    }
                    aesManaged.IV = System.Text.Encoding.UTF8.GetBytes(iv);
                    // The key is used as UTF-8 text, not Base64 as in Decrypt. Its encoding must
                    // be 16, 24 or 32 bytes, otherwise setting Key throws and the method returns
                    // null.
                    aesManaged.Key = System.Text.Encoding.UTF8.GetBytes(key);

                    //暗号化生成
                    var encryptor = aesManaged.CreateEncryptor(aesManaged.Key, aesManaged.IV);

                    byte[] final = null;

                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(toWrite, 0, toWrite.Length);
                            // FlushFinalBlock writes the PKCS7-padded final block before the
                            // stream is read, so a 20-byte input yields 32 bytes of ciphertext.
                            csEncrypt.FlushFinalBlock();
                            final = msEncrypt.ToArray();
                        }
                    }


                    return final;
                }
            }
            catch (Exception)
            {
                //暗号化失敗
            }

            return null;
        }

        /// <summary>
        /// 指定バイト列を複合化する
        /// </summary>
        /// <param name="toRead">複合化するバイト列　暗号化データ</param>
        /// <param name="iv">IVで空の時　Base64を複合化のために抜き取る　抜き取る主体は呼び出し側</param>
        /// <returns>複合化されたバイト列　失敗した場合はnull</returns>
        public static byte[] Decrypt(byte[] toRead,string iv,string key)
        {
            try
            {
                using (AesManaged aesManaged = new AesManaged())
                {
                    // Inputs of 16 bytes or fewer return null even when an explicit iv is given,
                    // because this check runs before the IV is chosen.
                    if (toRead.Length <= 16)
                        return null;

                    aesManaged.BlockSize = 128;
                    aesManaged.KeySize = 256;
                    aesManaged.Mode = CipherMode.ECB;
                    aesManaged.Padding = PaddingMode.PKCS7;

                    // Unlike in Encrypt, the key arrives as Base64 and must decode to a valid AES
                    // key length, or the method returns null.
                    byte[] keybyte = Convert.FromBase64String(key);
                  

                    byte[] ivBytes = null;
                    byte[] messageBytes = null;

                    if (iv == "")
                    {
                        //前16byteまでをiv　それ以外を暗号鍵データにする
                        ivBytes = new byte[16];
                        // Example: a 60-byte input yields a 16-byte IV and 44 bytes of Base64
                        // text.
                        messageBytes = new byte[toRead.Length - 16];

                        Buffer.BlockCopy(toRead, 0, ivBytes, 0, 16);
                        Buffer.BlockCopy(toRead, 16, messageBytes, 0, messageBytes.Length);
                    }
                    else
                    {
                        ivBytes = Encoding.UTF8.GetBytes(iv);
                        messageBytes = toRead;
                    }

                    // The ciphertext travels as Base64 text, so its bytes are read as UTF-8 and
                    // then decoded; 44 Base64 characters ending in one '=' become 32 bytes of
                    // ciphertext.
                    messageBytes = Convert.FromBase64String(Encoding.UTF8.GetString(messageBytes));
                    aesManaged.IV = ivBytes;
                    aesManaged.Key = keybyte;

                    var decryptor = aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV);
                    // PKCS7 plaintext is never longer than its ciphertext, so a buffer of the
                    // ciphertext's length is always large enough.
                    byte[] decoded = new byte[messageBytes.Length];

                    using (MemoryStream msDecrypt = new MemoryStream(messageBytes))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            int total = 0;
                            int read;
                            // CryptoStream may return fewer bytes than requested, so reading
                            // repeats until the buffer is full or the stream ends.
                            while (total < decoded.Length && (read = csDecrypt.Read(decoded, total, decoded.Length - total)) > 0)
                            {
                                total += read;
                            }
                            // Trims the space the padding occupied: 32 bytes of ciphertext holding
                            // 27 plaintext bytes leave total at 27.
                            Array.Resize(ref decoded, total);
                        }
                    }

                    return decoded;
                }
            }
            catch (Exception)
            {
                //複合化失敗
            }

            // Reached after any exception, such as bad Base64, a wrong key or IV length, or
            // invalid padding.
            return null;
        }

        /// <summary>
        /// Creates a GameObject carrying a CryptManager so that its Update can poll workers; the
        /// caller keeps the returned object.
        /// </summary>
        public static GameObject CreateThreadCryptManager()
        {
            var obj = new GameObject();
            obj.name = "CryptManager";
            obj.AddComponent<CryptManager>();
            return obj;
        }


    }
}
