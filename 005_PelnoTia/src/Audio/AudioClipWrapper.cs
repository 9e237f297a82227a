/*
 * Wraps a Unity AudioClip so that callers can read and write samples and query its format, with
 * every accessor returning 0 or false once no clip is held. Create builds a new non-streamed clip
 * and returns null if Unity gives none, while the microphone code assigns the clip from
 * Microphone.Start through the internal setter. Dispose runs Release, which only drops the
 * reference and does not destroy the Unity object.
 */
using Private;
using System;
using UnityEngine;

namespace Audio
{
    public class AudioClipWrapper : IDisposable
    {
        private bool m_released;

        public AudioClip Clip { get; protected internal set; }

        public int Channels
        {
            get
            {
                // The Unity object truth test treats a destroyed clip like null, so such a clip
                // reports 0 here.
                return this.Clip ? this.Clip.channels : 0;
            }
        }

        public int SampleCount
        {
            get
            {
                return this.Clip ? this.Clip.samples : 0;
            }
        }

        public bool ReadData(float[] data, int offsetSamples)
        {
            if (!this.Clip)
            {
                return false;
            }
            return this.Clip.GetData(data, offsetSamples);
        }

        public bool WriteData(float[] data, int offsetSamples)
        {
            if (!this.Clip)
            {
                return false;
            }
            return this.Clip.SetData(data, offsetSamples);
        }

        public static AudioClipWrapper Create(int lengthSamples, int channels, int frequency)
        {
            AudioClipWrapper wrapper = new AudioClipWrapper();
            wrapper.Clip = AudioClip.Create(PrivateClass.GetString0(), lengthSamples, channels, frequency, false);
            if (wrapper.Clip == null)
            {
                return null;
            }
            return wrapper;
        }

        public void Dispose()
        {
            this.Release(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The m_released flag makes every later call return early; with disposing false only the
        /// flag is set and Clip is kept.
        /// </summary>
        public virtual void Release(bool disposing)
        {
            if (this.m_released)
            {
                return;
            }
            if (disposing)
            {
                this.Clip = null;
            }
            this.m_released = true;
        }
    }
}
