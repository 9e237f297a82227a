/*
 * Runs one encryption or decryption job on its own background thread and exposes its progress as a
 * step value that another thread polls. A Start method stores the bytes, key, IV, callbacks and
 * context, starts the thread, and then moves the step to PRE. The loop applies the optional adjust
 * delegate, calls IW_CryptManager.Encrypt or Decrypt, and stays at SUCCESS or FAIL. The caller
 * reads GetStep, then takes GetResult, GetResultDelegate and GetContext, and ends the thread with
 * StopTask.
 */
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using System.Security.AccessControl;

namespace IwSdk.Common
{
    /// <summary>
    /// 暗号解読処理の実体部分
    /// IW_CryptManagerの子Worker
    /// </summary>
    public class CryptWorker
    {

        public enum CryptType
        {
            NONE = 0,
            ENCRYPT = 1,
            DECRYPT = 2,
        }

        /// <summary>
        /// Backed by long so step_ can be read and swapped with Interlocked. The loop has no case
        /// for SUCCESS or FAIL, so the worker idles once it reaches either.
        /// </summary>
        public enum Crypt_Step : long
        {
            NONE = 0,
            PRE = 1,
            ENCRYPT = 2,
            DECRYPT = 3,
            SUCCESS = 4,
            FAIL = 5
        }

        public delegate void HookDelegate(byte[] recvBytes, CallbackContext context);
        public delegate byte[] AdjustDelegate(byte[] recvBytes);

        /// <summary>
        /// Loop flag: 1 keeps ThreadWork looping and 0 ends it. StopTask clears it, and nothing in
        /// this class sets it back to 1.
        /// </summary>
        long running_ = 1;
        long step_;


        CryptType cryptType_;
        byte[] cryptBytes_;
        byte[] cryptKey_;
        byte[] cryptIV_;

        AdjustDelegate preDelegate_;
        HookDelegate doneDelegate_;


        CallbackContext context_;

        const int SLEEPTIME = 1; //スレッド処理開始の間隔、ミリ秒

        Thread thread_;

        //スレッドの処理実体
        void ThreadWork()
        {
            // Any exception, including ThreadAbortException, is swallowed and ends the loop. step_
            // keeps the value it had, so GetStep then never reaches SUCCESS or FAIL for this job.
            try
            {
                while (Interlocked.Read(ref running_) != 0)
                {
                    long step = Interlocked.Read(ref step_);

                    switch (step)
                    {
                        case 0: //NONE
                            break;
                        // PRE runs preDelegate on the worker thread. It then moves to the step set
                        // by cryptType_, which the Start methods assign.
                        case 1: //PRE

                            if (preDelegate_ != null)
                            {
                                cryptBytes_ = preDelegate_(cryptBytes_);
                            }

                            if (cryptType_ == CryptType.ENCRYPT)
                            {
                                Interlocked.Exchange(ref step_, (long)Crypt_Step.ENCRYPT);
                            }
                            else if (cryptType_ == CryptType.DECRYPT)
                            {
                                Interlocked.Exchange(ref step_, (long)Crypt_Step.DECRYPT);
                            }
                            break;
                        case 2: //ENCRYPT
                            // A null result counts as failure. cryptBytes_ then still holds the
                            // input or the adjusted input, and the step goes to FAIL.
                            byte[] encrypted= IW_CryptManager.Encrypt(cryptBytes_, cryptIV_, cryptKey_);
                            if (encrypted != null)
                            {
                                cryptBytes_ = encrypted;
                                Interlocked.Exchange(ref step_, (long)Crypt_Step.SUCCESS);
                            }
                            else
                            {
                                Interlocked.Exchange(ref step_, (long)Crypt_Step.FAIL);
                            }
                            break;
                        case 3: //DECRYPT
                            byte[] decrypted = IW_CryptManager.Decrypt(cryptBytes_, cryptIV_, cryptKey_);

                            if (decrypted != null)
                            {
                                cryptBytes_ = decrypted;
                                Interlocked.Exchange(ref step_, (long)Crypt_Step.SUCCESS);
                            }
                            else
                            {
                                Interlocked.Exchange(ref step_, (long)Crypt_Step.FAIL);
                            }
                            break;

                    }


                    // Polling goes on every millisecond even at NONE, SUCCESS or FAIL, until
                    // StopTask clears running_.
                    Thread.Sleep(SLEEPTIME);

                }
            }

            catch (ThreadAbortException)
            {


            }
            catch
            {
            }

        }

        public Crypt_Step GetStep()
        {
            return (Crypt_Step)Interlocked.Read(ref step_);
        }

        /// <summary>
        /// The worker never calls doneDelegate_ itself. It is only stored and handed out here to
        /// whoever polls GetStep.
        /// </summary>
        public HookDelegate GetResultDelegate()
        {
            return doneDelegate_;
        }

        /// <summary>
        /// Holds the encrypted or decrypted bytes only after SUCCESS. Before that it is the input
        /// or the adjusted input.
        /// </summary>
        public byte[] GetResult()
        {
            return cryptBytes_;
        }

        public CallbackContext GetContext()
        {
            return context_;
        }

        public void StopTask()
        {
            //クローズ処理
            Interlocked.Exchange(ref running_, 0);

            if (thread_ != null)
            {
                // Join blocks until the current pass finishes, including a running Encrypt or
                // Decrypt call, and the loop sees running_ at 0.
                thread_.Join();
                thread_ = null;
            }
        }

        public void StartDecrypt(byte[] recvByte, byte[] cryptKey, byte[] cryptIv, HookDelegate  doneDelegate
                                , AdjustDelegate preDelegate, CallbackContext context)
        {
            cryptBytes_ = recvByte;
            doneDelegate_ = doneDelegate;
            preDelegate_ = preDelegate;
            cryptKey_ = cryptKey;
            cryptIV_ = cryptIv;
            context_ = context;

            thread_ = new System.Threading.Thread(ThreadWork);
            thread_.Start();

            // On a fresh worker the thread idles at NONE until this point. cryptType_ is set
            // before step_ becomes PRE because the PRE case reads it to pick the next step.
            cryptType_ = CryptType.DECRYPT;
            Interlocked.Exchange(ref step_, (long)Crypt_Step.PRE);

        }


        /// <summary>
        /// Same sequence as StartDecrypt, except cryptType_ is ENCRYPT, so PRE moves on to the
        /// ENCRYPT step.
        /// </summary>
        public void StartEncrypt(byte[] recvByte, byte[] cryptKey, byte[] cryptIv, HookDelegate doneDelegate
                                , AdjustDelegate preDelegate, CallbackContext context)
        {
            cryptBytes_ = recvByte;
            doneDelegate_ = doneDelegate;
            preDelegate_ = preDelegate;
            cryptKey_ = cryptKey;
            cryptIV_ = cryptIv;
            context_ = context;

            thread_ = new System.Threading.Thread(ThreadWork);
            thread_.Start();

            cryptType_ = CryptType.ENCRYPT;
            Interlocked.Exchange(ref step_, (long)Crypt_Step.PRE);

        }

    }
}
