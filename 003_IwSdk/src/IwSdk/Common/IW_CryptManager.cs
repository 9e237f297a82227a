/*
 * Runs AES-256-CBC encryption and decryption with PKCS7 padding in two ways: directly through the
 * static Encrypt and Decrypt, or through CryptWorker tasks that this Unity component polls every
 * frame. StartEncrypt and StartDecrypt create a worker, start it and queue it in workerList_.
 * Update watches each worker's step, and once it reaches SUCCESS or FAIL it passes the result (or
 * null on failure) and the caller's context to the result delegate, then drops the worker.
 * CallDecryptTask wraps that callback path in an iterator so a caller can await the decrypted
 * bytes, and it records this component as the instance RegistedInstance returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using IwSdk.Common.CryptSub;
using UnityEngine;

namespace IwSdk.Common
{
    public class IW_CryptManager : MonoBehaviour
    {
        /// <summary>
        /// Only CallDecryptTask sets this. It stays null until that method has run on some
        /// instance, and a later call from another instance replaces it.
        /// </summary>
        public static IW_CryptManager registedInstance_ = null;

        /// <summary>
        /// Workers started on this component whose result has not been delivered yet; only Update
        /// removes entries.
        /// </summary>
        List<CryptWorker> workerList_ = new List<CryptWorker>();

        void Update()
        {
            // The loop walks from the end so that RemoveAt on a finished worker does not shift the
            // entries still to be visited.
            for (var i = workerList_.Count - 1; i >= 0; i--)
            {
                var task = workerList_[i];

                CryptWorker.Crypt_Step step = task.GetStep();
                if (step == CryptWorker.Crypt_Step.SUCCESS ||
                    step == CryptWorker.Crypt_Step.FAIL)
                {
                    // A finished worker with no result delegate is removed from the list without
                    // StopTask being called on it.
                    if (task.GetResultDelegate() != null)
                    {
                        if (step == CryptWorker.Crypt_Step.SUCCESS)
                        {
                            //SUCCESSの場合は結果を返す。
                            task.GetResultDelegate()(task.GetResult(), task.GetContext());
                        }
                        else
                        {
                            // A failed worker reports null bytes, so the delegate can tell success
                            // from failure from the array alone.
                            task.GetResultDelegate()(null, task.GetContext());
                        }
                        task.StopTask();
                    }

                    workerList_.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Each call starts one worker. The result arrives in a later Update of this component, not
        /// during this call, so the component must be active for the delegate to fire.
        /// </summary>
        public void StartDecrypt(byte[] recvByte, byte[] key, byte[] iv,
            CryptWorker.HookDelegate resultDelegate, CryptWorker.AdjustDelegate preDelegate = null, CallbackContext context = null)
        {
            var task = new CryptWorker();
            task.StartDecrypt(recvByte, key, iv, resultDelegate, preDelegate, context);
            workerList_.Add(task);
        }

        /// <summary>
        /// Queues the same way as StartDecrypt but the worker encrypts; several requests can run at
        /// once, each with its own worker and delegate.
        /// </summary>
        public void StartEncrypt(byte[] recvByte, byte[] key, byte[] iv,
        CryptWorker.HookDelegate resultDelegate, CryptWorker.AdjustDelegate preDelegate = null, CallbackContext context = null)
        {
            var task = new CryptWorker();
            task.StartEncrypt(recvByte, key, iv, resultDelegate, preDelegate, context);
            workerList_.Add(task);
        }

        /// <summary>
        /// 暗号化メソッド
        /// </summary>
        /// <param name="toWrite">暗号化するファイルのbyte配列</param>
        /// <param name="iv">16byteの文字列(初期化ベクトル)</param>
        /// <param name="key">32byteの文字列(暗号キー)</param>
        public static byte[] Encrypt(byte[] toWrite, byte[] iv, byte[] key)
        {
            // With BlockSize 128 the IV must be 16 bytes. An IV or key that the provider rejects
            // throws while the object is being set up, and the catch turns that into a logged
            // error and a null return.
            try
            {
                //AES暗号化サービスプロバイダ
                using (var aesManaged = new AesManaged
                {
                    //ブロックサイズ(=初期化ベクトルサイズ)
                    BlockSize = 128,
                    //キーサイズ
                    KeySize = 256,
                    //CBCモード（他に「ECB」など）
                    Mode = CipherMode.CBC,
                    //パディングモード
                    Padding = PaddingMode.PKCS7,
                    //初期化ベクトル
                    IV = iv,
                    //符号化キー
                    Key = key
                })
                {
                    //AES 暗号化オブジェクト
                    var encryptor = aesManaged.CreateEncryptor(aesManaged.Key, aesManaged.IV);
                    byte[] returnBytes = null;
                    
                    //メモリストリームを作成・暗号化したデータを書き出す
                    using (var msEncrypt = new MemoryStream())
                    {
                        //セキュリティで保護されたストリームを作成
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(toWrite, 0, toWrite.Length);
                            // FlushFinalBlock appends the PKCS7 padding, so the output is the
                            // input rounded up to the next multiple of 16 bytes: 20 bytes give 32,
                            // and exactly 32 bytes give 48 because a full padding block is added.
                            csEncrypt.FlushFinalBlock();
                            // The array is copied out while both streams are still open, before
                            // disposing the CryptoStream closes the memory stream.
                            returnBytes = msEncrypt.ToArray();
                        }
                    }

                    return returnBytes;
                }
            }
            catch (Exception ex)
            {
                IWLog.Error("File encrypt Error " + ex.ToString(), 4294967296UL);
            }

            return null;
        }

        /// <summary>
        /// 復号化メソッド
        /// </summary>
        /// <returns>復号化された文字列</returns>
        /// <param name="toRead">復号化するファイルのbyte配列</param>
        /// <param name="iv">16byteの文字列(初期化ベクトル)</param>
        /// <param name="key">32byteの文字列(暗号キー)</param>
        public static byte[] Decrypt(byte[] toRead, byte[] iv, byte[] key)
        {
            try
            {
                //AES暗号化サービスプロバイダ
                using (var aesManaged = new AesManaged
                {
                    //ブロックサイズ(=初期化ベクトルサイズ)
                    BlockSize = 128,
                    //キーサイズ
                    KeySize = 256,
                    //CBCモード（他に「ECB」など）
                    Mode = CipherMode.CBC,
                    //パディングモード
                    Padding = PaddingMode.PKCS7,
                    //初期化ベクトル
                    IV = iv,
                    //符号化化キー
                    Key = key
                })
                {
                    //AES 復号オブジェクト
                    var decryptor = aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV);

                    // The buffer takes the ciphertext length, the upper bound of the plaintext.
                    // With PKCS7 the plaintext is 1 to 16 bytes shorter and those trailing bytes
                    // stay zero: 32 bytes of ciphertext holding 20 bytes of data come back as 32
                    // bytes whose last 12 are zero.
                    byte[] returnBytes = new byte[toRead.Length];

                    //メモリストリームを作成・復号データを読み込む
                    using (var msDecrypt = new MemoryStream(toRead))
                    {
                        //セキュリティで保護されたストリームを作成
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // With throwOnEndOfStream false, reading stops at the end of the
                            // decrypted data instead of throwing when fewer than toRead.Length
                            // bytes come out. A wrong key or bad padding throws here and ends in
                            // the catch below.
                            csDecrypt.ReadAtLeast(returnBytes, toRead.Length, false);
                        }
                    }

                    return returnBytes;
                }
            }
            catch (Exception ex)
            {
                // Decryption failures are logged as warnings, not as errors as in Encrypt, and the
                // caller receives null.
                IWLog.Warning("File decrypt Error " + ex.ToString(), 4294967296UL);
            }

            return null;
        }

        /// <summary>
        /// Returns the new GameObject rather than the component; Update on the component runs only
        /// while that object exists.
        /// </summary>
        public static GameObject CreateThreadCryptManager()
        {
            var obj = new GameObject();
            obj.name = "CryptManager";
            obj.AddComponent<IW_CryptManager>();
            return obj;
        }

        public async Task<byte[]> CallDecryptTask(byte[] recvByte, byte[] key, byte[] iv,
            CryptWorker.AdjustDelegate preDelegate, CallbackContext context = null)
        {
            // Setting the static before starting lets RegistedInstance find this component
            // afterwards.
            registedInstance_ = this;
            // Stays null if the worker failed, because the callback then receives null.
            byte[] result = null;

            // Awaiting the iterator needs an awaiter for IEnumerator. The iterator only finishes
            // after the worker's callback has stored the bytes in result, so result is read after
            // it is set.
            await this.AsyncDecryptCoroutine(recvByte, key, iv, preDelegate, context, ret =>
            {
                result = ret;
            });

            return result;
        }

        //コールバックを終了させて通知
        private IEnumerator AsyncDecryptCoroutine(byte[] recvByte, byte[] key, byte[] iv,
            CryptWorker.AdjustDelegate preDelegate, CallbackContext context, Action<byte[]> resultAction)
        {
            //ここではコレクションのイテレータを作るだけ
            bool waiting = false;
            // The decryption starts on the iterator's first MoveNext, not when
            // AsyncDecryptCoroutine is called, because an iterator body runs lazily.
            StartDecrypt(recvByte, key, iv, (byte[] result, CallbackContext ctx) =>
            {
                //暗号化処理を受け取ったら終了
                resultAction(result);
                // The flag is set after resultAction so the bytes are already stored by the time
                // the loop below ends.
                waiting = true;
            }, preDelegate,context);
            while (!waiting)
            {
                // Yields once per step until Update has delivered this worker's result.
                yield return null;
            }
        }

        public static IW_CryptManager RegistedInstance()
        {
            return registedInstance_;
        }

        public void CallCoroutine(IEnumerator coroutine, Action callback)
        {
            // Runs the coroutine on this component and calls callback after it ends; if the
            // component is disabled or destroyed first, Unity stops the coroutine and the callback
            // never runs.
            StartCoroutine(WorkCoroutine(coroutine, callback));
        }

        IEnumerator WorkCoroutine(IEnumerator target, Action callback)
        {
            // Yielding an IEnumerator makes Unity run it as a nested coroutine to completion
            // before the next line runs.
            yield return target;
            callback();
        }
    }
}
