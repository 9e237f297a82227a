/*
 * Routes voice playback from MMVVServiceManager's engines into this GameObject's AudioSource
 * output. Callers fill the three connection-type lists, taking the shared lock, and call
 * Initialize to cache the manager. After that, Update keeps the AudioSource playing and
 * OnAudioFilterRead fills each audio buffer. Inside the same lock, the callback tries list 1 first
 * and returns on the first engine found. It then checks list 2 against the currently transmitting
 * type, and finally list 3, again returning on the first engine found. ClearConnectionTypes
 * empties all three lists at once.
 */
using cyvevik;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Core.Utility
{
    /// 音声出力を制御するクラス
    public class MMVVAudioController : MonoBehaviour
    {
        /// <summary>
        /// Tried first in OnAudioFilterRead, in list order; the first type with an engine supplies
        /// the samples and ends the callback, so lists 2 and 3 are skipped.
        /// </summary>
        private List<MMVVServiceManager.ConnectionType> connectionTypes1_ = new List<MMVVServiceManager.ConnectionType>();

        /// <summary>
        /// Returns the live list, not a copy; code editing it from the main thread should hold
        /// connectionTypesLock because the audio callback reads it under that lock.
        /// </summary>
        public List<MMVVServiceManager.ConnectionType> connectionTypes1
        {
            get
            {
                return connectionTypes1_;
            }
        }

        /// <summary>
        /// Used only as a filter: samples are read only if the currently transmitting connection
        /// type, resolved as in OnAudioFilterRead, is contained here.
        /// </summary>
        private List<MMVVServiceManager.ConnectionType> connectionTypes2_ = new List<MMVVServiceManager.ConnectionType>();

        public List<MMVVServiceManager.ConnectionType> connectionTypes2
        {
            get
            {
                return connectionTypes2_;
            }
        }

        /// <summary>
        /// Fallback list, tried in order after lists 1 and 2; the first type with an engine
        /// supplies the samples.
        /// </summary>
        private List<MMVVServiceManager.ConnectionType> connectionTypes3_ = new List<MMVVServiceManager.ConnectionType>();

        public List<MMVVServiceManager.ConnectionType> connectionTypes3
        {
            get
            {
                return connectionTypes3_;
            }
        }

        /// <summary>
        /// Set only by Initialize; until then Update never starts playback.
        /// </summary>
        private bool initialized_ = false;

        // 接続種類リストの排他用
        private readonly object connectionTypesLock_ = new object();

        /// <summary>
        /// Exposes the same lock object used by ClearConnectionTypes and OnAudioFilterRead, so
        /// outside edits through the list getters can be serialised with the audio callback.
        /// </summary>
        public object connectionTypesLock
        {
            get
            {
                return connectionTypesLock_;
            }
        }

        [SerializeField]
        private AudioSource audioSource;

        private MMVVServiceManager mmvvServiceManager;

        void Start()
        {
        }

        void Update()
        {
            // Restarts the source whenever it has stopped, but only after Initialize and only when
            // an AudioSource is assigned.
            if (initialized_ && audioSource != null)
            {
                if (!audioSource.isPlaying)
                {
                    audioSource.Play();
                }
            }
        }

        /// 初期化
        public void Initialize()
        {
            // While mmvvServiceManager is null, OnAudioFilterRead does nothing, so no engine
            // samples are read before this call.
            mmvvServiceManager = MMVVServiceManager.Instance;

            initialized_ = true;
        }

        /// 使用する接続種類を解除(1,2,3の指定をまとめて解除)
        public void ClearConnectionTypes()
        {
            // Locking keeps the lists from being cleared while the audio callback is enumerating
            // them, which would make its foreach throw InvalidOperationException.
            lock (connectionTypesLock_)
            {
                if (connectionTypes1_ != null) connectionTypes1_.Clear();
                if (connectionTypes2_ != null) connectionTypes2_.Clear();
                if (connectionTypes3_ != null) connectionTypes3_.Clear();
            }
        }

        // スピーカー音量を設定する
        public void SetOutputVolume(float volume)
        {
            // The value is passed to AudioSource.volume unchanged, with no mapping from the
            // VOLUME_MIN to VOLUME_MAX range.
            if (audioSource != null)
            {
                // 音量を調整
                audioSource.volume = volume; 
            }
        }

        // 音声の生成において処理コールバック
        void OnAudioFilterRead(float[] data, int channels)
        {
            // Unity calls this on the audio thread, not the main thread; the lock covers the whole
            // if block below.
            lock (connectionTypesLock_)
            if (mmvvServiceManager != null)
            {
                // 接続種類1.(どれか1つ使用可能)
                if (connectionTypes1_.Count > 0)
                {
                    foreach (var connectionType in connectionTypes1_)
                    {
                        // エンジンの取得
                        var mmvvEngine = mmvvServiceManager.GetMMVVEngine(connectionType);
                        if (mmvvEngine != null)
                        {   
                            // 再生サンプルの読み出し
                            mmvvEngine.ReadMixedPlaybackSamples(data, channels);
                        
                            return;
                        }
                    }
                }

                // 接続種類2.(送信中のもの or 送信中から受信中の接続種類までの間で指定されたもの)
                if (connectionTypes2_.Count > 0)
                {
                    // 送信中の接続種類の取得
                    MMVVServiceManager.ConnectionType connectionType2 = mmvvServiceManager.GetConnectionTypeOfTransmitting();
                    
                    // For the two loudspeaker types, the type peeked from the manager's
                    // transmitting stack is checked against list 2 instead.
                    if (connectionType2 == MMVVServiceManager.ConnectionType.LoudspeakerWorld ||
                        connectionType2 == MMVVServiceManager.ConnectionType.LoudspeakerArea)
                    {
                        // エリアスピーカー(エリア内、世界発信)なら、さらに一つ上の接続種類を取得
                        connectionType2 = mmvvServiceManager.PeekStackTransmittingConnectionType();
                    }
                    
                    // There is no return after this read, so list 3 is still processed in the same
                    // callback.
                    if (connectionTypes2_.Contains(connectionType2))
                    {
                        // エンジンの取得
                        var mmvvEngine = mmvvServiceManager.GetMMVVEngine(connectionType2);
                        if (mmvvEngine != null)
                        {
                            // 再生サンプルの読み出し
                            mmvvEngine.ReadMixedPlaybackSamples(data, channels);
                        }
                    }
                }

                // 接続種類3.(3-1,3-2優先順で再生)どちらも空いてたら接続チェックしない
                if (connectionTypes3_.Count > 0)
                {
                    // Same rule as list 1: the first type in order that has an engine reads the
                    // samples and returns.
                    foreach (var connectionType2 in connectionTypes3_)
                    {
                        // エンジンの取得
                        var mmvvEngine2 = mmvvServiceManager.GetMMVVEngine(connectionType2);
                        if (mmvvEngine2 != null)
                        {   
                            // 再生サンプルの読み出し
                            mmvvEngine2.ReadMixedPlaybackSamples(data, channels);
                            return;
                        }
                    }
                }
            }
        }
    }
}
