/*
 * Runs one decryption through a CryptManager as a task to poll; OnDone clears isWaiting and counts
 * a non-null result as success.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Master
{
    class DecryptTask : BaseTask
    {
        static readonly string Crypt_Key = "CRYPT_KEY_PLACEHOLDER";

        public byte[] result;
        public DecryptTask(CryptManager cryptManager, byte[] data)
        {
            // Without a manager the task ends at once as failed, so loops polling IsWaiting still
            // stop.
            if (cryptManager== null)
            {
                OnDone(null);
                return;
            }
            cryptManager.StartDecrypt(data, Crypt_Key, OnDone);
        }
        private void OnDone(byte[] result)
        {
            isWaiting = false;
            isSucceeded = result != null;
            this.result = result;
        }
    }
}
