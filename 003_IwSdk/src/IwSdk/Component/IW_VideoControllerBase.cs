/*
 * Defines the video-player interface as virtual members whose base bodies report an idle, empty
 * player: every query returns false, zero or null, and every command does nothing. Subclasses
 * override what their player supports, and the non-virtual TextureClear works for any of them
 * through GetTexture.
 */
using UnityEngine;
using UnityEngine.Video;

namespace IwSdk.Component
{
    /// <summary>
    /// Player-neutral video control the app's players implement; this base plays nothing.
    /// </summary>
    public class IW_VideoControllerBase
    {
        public delegate void playMomentDelegate_();

        protected playMomentDelegate_ playMoment_;
        public playMomentDelegate_ PlayMoment { get { return playMoment_; } set { playMoment_ = value; } }
        // 共有の再生開始時刻
        public double StartPlayTime { get; set; }

        public System.Action onCompletePrepareCallback_;
        public System.Action onLoopPointReachedCallback_;
        public System.Action onErrorCallback_;

        public virtual bool IsPlayOnAwake() { return false; }
        public virtual bool IsPlaying() { return false; }
        public virtual bool IsPaused() { return false; }
        public virtual bool IsLooping() { return false; }
        public virtual bool LoadUrl(string url) { return false; }
        public virtual void LoadVideoClip(VideoClip videoClip) { }
        public virtual void Play() { }
        public virtual void Pause() { }
        public virtual void Stop() { }
        public virtual RenderTexture GetTexture() { return null; }
        public virtual void SetTexture(RenderTexture texture) { }
        public virtual float GetPlayTime() { return 0.0f; }
        public virtual float GetCurrntTime() { return 0.0f; }
        public virtual void SetCurrntTime(float time) { }
        public virtual bool CanSetCurrntTime() { return false; }
        public virtual void BackupRestoreRenderTexture() { }

        // 表示中のテクスチャを消す
        public void TextureClear()
        {
            RenderTexture tex = GetTexture();
            // With the base GetTexture this always returns here, since that method gives null.
            if (tex == null) { return; }
            // The active render target is saved before the clear and restored after it, so other
            // rendering keeps its target; GL.Clear clears the depth and colour of tex to
            // transparent black.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = tex;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = prev;
        }
    }
}
