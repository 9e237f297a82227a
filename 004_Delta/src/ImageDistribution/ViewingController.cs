/*
 * Buffers encoded video frames from one sender, decodes them through a native FFmpeg decoder into
 * a shared colour buffer, and shows the result on a UI Image or a mesh. RecvData queues frames
 * sorted by sequence number. Decode takes frames from the head once enough are queued, then raises
 * a flag. Update then uploads the colour buffer to the texture and clears the flag; when the head
 * frame's size differs from the texture, Update instead rebuilds the decoder and texture. Decode
 * stops at a size mismatch, so frames of a new size wait for Update, and voice sequence numbers
 * keep video from running ahead of audio.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Core.Utility;

namespace ImageDistribution
{
    /// <summary>
    ///  画像情報
    /// </summary>
    public class ImageInfo
    {
        /// <summary>
        /// Encoded frame bytes as received; Decode copies them to unmanaged memory before passing
        /// them to the decoder.
        /// </summary>
        public byte[] data;
        /// <summary>
        /// Frame sequence number; RecvData keeps the queue in ascending order of it.
        /// </summary>
        public ushort seqnum;
        /// <summary>
        /// Sequence number of the voice this frame goes with; Decode holds back frames ahead of the
        /// playing voice, and CheckSeqNumOvertaking compares against it.
        /// </summary>
        public ushort seqnum_voice;
        /// <summary>
        /// When the frame size differs from the texture size, Decode waits and Update rebuilds the
        /// decoder and texture.
        /// </summary>
        public ushort video_width;
        public ushort video_height;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="seqnum">連番（画面）</param>
        /// <param name="seqnum_voice">連番（音声）</param>
        /// <param name="video_width">映像の横幅</param>
        /// <param name="video_height">映像の縦幅</param>
        public ImageInfo(byte[] data, ushort seqnum, ushort seqnum_voice, ushort video_width, ushort video_height)
        {
            this.data = data;
            this.seqnum = seqnum;
            this.seqnum_voice = seqnum_voice;
            this.video_width = video_width;
            this.video_height = video_height;
        }
    }

    /// <summary>
    /// ビューワー管理クラス
    /// </summary>
    public class ViewingController
    {
        /// <summary>
        /// Native decoder handle, zero meaning none; Update creates it lazily, and it is released
        /// through FFmpegUtils.DeleteDecoder in Initialize, Destroy and on a size change.
        /// </summary>
        IntPtr                     decoder_ = IntPtr.Zero;
        /// <summary>
        /// Decode keeps decoding in one call while more than this many frames remain, skipping the
        /// backlog: with 13 queued it decodes 3 frames (13 to 10), and only the last one's pixels
        /// are shown.
        /// </summary>
        const int ImageInfoStackMax = 10;
        /// <summary>
        /// Decode starts only when more than this many frames are queued, that is at least 5, which
        /// holds a small buffer against jitter.
        /// </summary>
        const int NumberOfImageInfoStacksRequiredForDecoding = 4;
        /// <summary>
        /// Frames waiting to be decoded, in ascending seqnum; null after Destroy.
        /// </summary>
        List<ImageInfo> imageInfos_ = new List<ImageInfo>();
        uint senderAppUserIntId_;
        /// <summary>
        /// Holds the texture and the colour buffer the decoder writes into; Update copies that
        /// buffer to the texture.
        /// </summary>
        TextureInfo textureInfo_;
        /// <summary>
        /// Time of the last RecvData; starts at construction time.
        /// </summary>
        DateTime recvDataDateTime_ = DateTime.Now;
        /// <summary>
        /// Frame last taken by Decode; after upload, Update moves it into nextImageInfo_ and pushes
        /// the previous one into prevImageInfo_.
        /// </summary>
        ImageInfo decodedImageInfo_;
        ImageInfo nextImageInfo_;
        ImageInfo prevImageInfo_;
        /// <summary>
        /// Voice sequence number being played; zero turns off the voice check in Decode.
        /// </summary>
        ushort playing_seqnum_voice_;
        /// <summary>
        /// Set by Decode after taking a frame and cleared by Update after upload; while set, Decode
        /// does nothing, so the buffer is not overwritten before it is shown.
        /// </summary>
        bool decoded_;
        Image image_;
        MeshRenderer meshRenderer_;
        /// <summary>
        /// Mesh scale at Initialize; CreateTexture always scales from this base, so repeated size
        /// changes do not build on each other.
        /// </summary>
        Vector3 originalLocalScale_ = Vector3.zero;
        public Vector2Int textureSize_ = Vector2Int.zero;
        Texture2D texture_;

        public IntPtr decoder { get { return decoder_; } }
        public uint senderAppUserIntId { get { return senderAppUserIntId_; } }
        public ushort playing_seqnum_voice { get { return playing_seqnum_voice_; } set { playing_seqnum_voice_ = value; } }


        /// <summary>
        /// 音声連番の追い越しチェック
        /// </summary>
        /// <param name="seqnum_voice"></param>
        /// <returns></returns>
        public bool CheckSeqNumOvertaking(ushort seqnum_voice)
        {
            // Both of the last two shown frames are needed, so before two frames have been
            // uploaded the answer is false.
            if (nextImageInfo_ != null && prevImageInfo_ != null)
            {
                // Voice numbers rose from prev to next: true while the given number is at or
                // before next, e.g. prev 100 and next 110 give true for 105 and false for 120.
                if (nextImageInfo_.seqnum_voice > prevImageInfo_.seqnum_voice)
                {
                    if (nextImageInfo_.seqnum_voice >= seqnum_voice)
                    {
                        return true;
                    }
                }
                else if (nextImageInfo_.seqnum_voice < prevImageInfo_.seqnum_voice && nextImageInfo_.seqnum_voice <= seqnum_voice)
                {
                    // Reached when next is below prev, as after the ushort wraps past 65535: with
                    // prev 65530 and next 5, a given 10 returns true and 3 returns false. Equal
                    // prev and next always give false.
                    return true;
                }
            }

            return false;
        }

        public Image image { get { return image_; } }
        public MeshRenderer meshRenderer { get { return meshRenderer_; } }
        public Vector2Int textureSize { get { return textureSize_; } private set { textureSize_ = value; } }


        /// <summary>
        /// 初期化
        /// </summary>
        void Initialize(uint senderAppUserIntId, Image image, MeshRenderer meshRenderer, Vector2Int textureSize)
        {
            // Each public overload passes null for the display target it does not use; the queue,
            // the shown frames and the decoder are reset so the controller can start over for a
            // new sender.
            senderAppUserIntId_ = senderAppUserIntId;
            textureInfo_ = new TextureInfo();

            imageInfos_ = new List<ImageInfo>();

            decodedImageInfo_ = null;
            nextImageInfo_ = null;
            prevImageInfo_ = null;

            // Leaves decoder_ zero, so Update creates a fresh decoder on its next call.
            if (decoder_ != IntPtr.Zero)
            {
                ImageDistribution.FFmpegUtils.DeleteDecoder(decoder_);
                decoder_ = IntPtr.Zero;
            }

            image_ = image;
            meshRenderer_ = meshRenderer;
            originalLocalScale_ = (meshRenderer_ != null) ? meshRenderer_.transform.localScale : Vector3.zero;

            // IsCreatedTexture returns false until CreateTexture runs again; the stored
            // textureSize is only a value here, and no texture is built.
            texture_ = null;
            this.textureSize = textureSize;
            decodeCounter = 0;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="senderAppUserIntId"></param>
        /// <param name="image"></param>
        /// <param name="textureSize"></param>
        public void Initialize(uint senderAppUserIntId, Image image, Vector2Int textureSize)
        {
            Initialize(senderAppUserIntId, image, null, textureSize);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="senderAppUserIntId"></param>
        /// <param name="meshRenderer"></param>
        public void Initialize(uint senderAppUserIntId, MeshRenderer meshRenderer, Vector2Int textureSize)
        {
            Initialize(senderAppUserIntId, null, meshRenderer, textureSize);
        }

        /// <summary>
        /// 破棄
        /// </summary>
        public void Destroy()
        {
            // Afterwards imageInfos_ and textureInfo_ are null, and the null checks in RecvData,
            // ClearImageInfos, GetImageInfosCount and SetTexture make those calls do nothing or
            // return 0.
            textureInfo_ = null;

            if (imageInfos_ != null)
            {
                imageInfos_.Clear();
                imageInfos_ = null;
            }

            decodedImageInfo_ = null;
            nextImageInfo_ = null;
            prevImageInfo_ = null;

            if (decoder_ != IntPtr.Zero)
            {
                ImageDistribution.FFmpegUtils.DeleteDecoder(decoder_);
                decoder_ = IntPtr.Zero;
            }

            image_ = null;
            texture_ = null;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update()
        {
            // Decode needs a decoder, so it does nothing until Update has run once after
            // Initialize or Destroy.
            if (decoder_ == IntPtr.Zero) decoder_ = ImageDistribution.FFmpegUtils.CreateDecoder();

            // A decoded frame takes precedence: this call only uploads it, and a size change at
            // the queue head waits for the next call.
            if (decoded_)
            {
                if (textureInfo_ != null && textureInfo_.texture != null)
                {
                    textureInfo_.texture.SetPixels32(textureInfo_.color);
                    textureInfo_.texture.Apply();
                    if (decodedImageInfo_ != null)
                    {
                        // Shifts the two-frame window used by CheckSeqNumOvertaking; frames that
                        // Decode passed over in its backlog loop never reach it.
                        prevImageInfo_ = nextImageInfo_;
                        nextImageInfo_ = decodedImageInfo_;
                    }
                }
                // Cleared even when there was no texture to upload, which lets Decode continue.
                decoded_ = false;
            }
            else
            {
                // イメージ情報行列にデータがあるとき
                if (decoder_ != IntPtr.Zero && imageInfos_.Count > 0)
                {
                    // イメージ情報行列の一つ目を取得
                    var imageInfo = imageInfos_[0];

                    // 解像度が変わっているとき
                    if (imageInfo.video_width != textureInfo_.textureWidth || imageInfo.video_height != textureInfo_.textureHeight)
                    {
                        // デコーダを再作成
                        FFmpegUtils.DeleteDecoder(decoder_);
                        // The stream size changed, so a new decoder is made, then the texture is
                        // rebuilt at the frame size and handed to textureInfo_.
                        decoder_ = FFmpegUtils.CreateDecoder();

                        // テクスチャーサイズの作成
                        textureSize = new Vector2Int(imageInfo.video_width, imageInfo.video_height);

                        // テクスチャーの作成
                        CreateTexture(textureSize.x, textureSize.y);

                        // テクスチャー情報のテクスチャーにセット
                        SetTexture();

                        // フルスクリーンで表示中の場合
                        if (ShareContentManager.Instance.IsShareCameraFullScreen)
                        {
                            // Reapplies the new texture to the stored full-screen object with its
                            // saved flip.
                            SetFullScreenViewObject(); // 再表示
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 after Destroy, when the queue is null.
        /// </summary>
        public int GetImageInfosCount()
        {
            if (imageInfos_ != null)
            {
                return imageInfos_.Count;
            }

            return 0;
        }

        /// <summary>
        /// テクスチャーの作成
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void CreateTexture(int width, int height)
        {
            // A zero size leaves the current texture, sprite and scale untouched.
            if (width == 0 || height == 0)
            {
                return;
            }

            // テクスチャーの生成
            texture_ = new Texture2D(width, height, TextureFormat.RGBA32, false);

            // テクスチャーを黒塗りに設定
            TextureUtils.SetPixelFull(texture_, Color.black, true);

            // Imageにテクスチャーを適用
            if (image_ != null)
            {
                // テクスチャのサイズからスプライトを作成して表示
                var sprite = Sprite.Create(texture_, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
                // A sprite is built from this one texture, so each new texture needs a new sprite.
                image_.sprite = sprite;

                // ImageのAspectRatioFitterの設定を更新
                var aspectRatioFitter = image_.GetComponent<AspectRatioFitter>();

                if (aspectRatioFitter != null)
                {
                    aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
                    // Width and height are both non-zero here, so the ratio is simply
                    // width/height; 1280x720 gives about 1.78.
                    aspectRatioFitter.aspectRatio = width > 0 ? (float)width / (float)height : 1f;
                }
            }

            // MeshRendererにテクスチャーを適用
            if (meshRenderer != null)
            {
                var material = new Material(meshRenderer.material.shader);
                material.SetTexture("_MainTex", texture_);
                meshRenderer.material = material;

                // テクスチャーサイズからオブジェクトの表示サイズを調整
                float targetAspectRatio = Mathf.Abs(originalLocalScale_.x / originalLocalScale_.y);
                float textureAspectRatio = (float)width / (float)height;
                float inverseTextureAspectRatio = (float)height / (float)width;

                Vector3 scale = originalLocalScale_;
                // Fits the video inside the original scale: original (2,1,1) with 1280x720 (aspect
                // 1.78, not above 2) keeps y at 1 and sets x to 1.78; 1920x800 (aspect 2.4, above
                // 2) keeps x at 2 and sets y to 0.83.
                if (targetAspectRatio >= textureAspectRatio)
                {
                    // x is rebuilt from the absolute y, so it always comes out non-negative in
                    // this branch.
                    scale.x = Mathf.Abs(originalLocalScale_.y) * textureAspectRatio;
                    scale.y = originalLocalScale_.y;

                    meshRenderer.gameObject.transform.localScale = scale;
                }
                else
                {
                    // Keeps the sign of the original y, so a mesh flipped upside down stays
                    // flipped.
                    scale.y = Mathf.Abs(originalLocalScale_.x * inverseTextureAspectRatio) * Mathf.Sign(originalLocalScale_.y);
                    meshRenderer.gameObject.transform.localScale = scale;
                }
            }
        }

        /// <summary>
        /// フルスクリーンで表示するオブジェクトにテクスチャーを適用
        /// </summary>
        /// <param name="fullScreenViewObject"></param>
        public void SetFullScreenViewObject(GameObject fullScreenViewObject = null, bool flip = false)
        {
            // Passing an object stores it with its flip; a call with no arguments, as Update makes
            // after a resize, reuses the stored ones.
            if (fullScreenViewObject != null)
            {
                fullScreenViewObject_ = fullScreenViewObject;
                fullScreenViewObjectFlip_ = flip;
            }
            else
            {
                fullScreenViewObject = fullScreenViewObject_;
                flip = fullScreenViewObjectFlip_;
            }

            if (fullScreenViewObject == null)
            {
                return;
            }

            // Without a texture the object is only remembered, and nothing on it changes.
            if (texture_ != null)
            {
                // フリップするかどうかでy座標の拡大率を制御
                Vector3 scale = fullScreenViewObject.transform.localScale;
                // Flipping is a negative y scale with the same magnitude.
                scale.y = flip ? Mathf.Abs(scale.y) * -1f : Mathf.Abs(scale.y);
                fullScreenViewObject.transform.localScale = scale;

                // テクスチャのサイズからスプライトを作成して表示
                var image = fullScreenViewObject.GetComponent<Image>();
                if (image != null)
                {
                    var sprite = Sprite.Create(texture_, new Rect(0, 0, (float)texture_.width, (float)texture_.height), new Vector2(0.5f, 0.5f));
                    image.sprite = sprite;
                }

                // ImageのAspectRatioFitterの設定を更新
                var aspectRatioFitter = fullScreenViewObject.GetComponent<AspectRatioFitter>();
                if (aspectRatioFitter != null)
                {
                    aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
                    // FitInParent with the texture's ratio keeps the whole frame visible inside
                    // the parent area.
                    aspectRatioFitter.aspectRatio = (float)texture_.width / (float)texture_.height;
                }
            }
        }

        /// <summary>
        /// テクスチャーが作成されている
        /// </summary>
        /// <returns></returns>
        public bool IsCreatedTexture()
        {
            if (texture_ != null)
            {
                // True once CreateTexture has built a texture; Initialize and Destroy reset it.
                return true;
            }
            return false;
        }

        /// <summary>
        /// テクスチャー情報にテクスチャーをセット
        /// </summary>
        public void SetTexture()
        {
            if (textureInfo_ != null)
            {
                // Update calls this right after CreateTexture on a size change.
                textureInfo_.SetTexture(texture_);
            }
        }

        /// <summary>
        /// テクスチャー情報にテクスチャーがセットされている
        /// </summary>
        /// <returns></returns>
        public bool IsCompletedSetTexture()
        {
            // False after Destroy, when textureInfo_ is null.
            return textureInfo_ != null && textureInfo_.IsCompletedSetTexture();
        }

        /// <summary>
        /// 伸長処理
        /// </summary>
        public void Decode()
        {
            // テクスチャ情報にテクスチャを張り付け && デコーダとイメージ情報×充分
            if (textureInfo_ != null && textureInfo_.IsEnabled() && decoder_ != IntPtr.Zero && !decoded_ && imageInfos_ != null && imageInfos_.Count > NumberOfImageInfoStacksRequiredForDecoding)
            {
                // Runs at least once; each pass removes the head frame before decoding it, so an
                // empty frame is not retried.
                do
                {
                    // リストの先頭のImageInfoを受け取る
                    var imageInfo = imageInfos_[0];

                    // テクスチャーサイズチェック
                    if (imageInfo.video_width != textureInfo_.textureWidth || imageInfo.video_height != textureInfo_.textureHeight)
                    {
                        // A head frame of another size stops decoding until Update rebuilds the
                        // decoder and texture for it.
                        break;
                    }

                    // 音声連番チェック
                    if (0 < playing_seqnum_voice && playing_seqnum_voice < imageInfo.seqnum_voice)
                    {
                        // The head frame belongs to voice not yet played, so video waits for
                        // audio; a playing number of zero skips this check.
                        break;
                    }

                    var data_array = imageInfo.data;
                    // 伸長用画像が格納されているリストの先頭から順に伸長していく
                    decodedImageInfo_ = imageInfo;
                    imageInfos_.RemoveAt(0);

                    // 配列の使用するメモリサイズを計算
                    int data_array_size = data_array.Length > 0 ? System.Runtime.InteropServices.Marshal.SizeOf(data_array[0]) * data_array.Length : 0;

                    // The size is SizeOf one element times the length, which for a byte array
                    // equals its length; an empty frame skips decoding but still counts as
                    // decoded.
                    if (data_array_size > 0)
                    {
                        // エンコードされたデータを展開
                        System.IntPtr pData = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(data_array_size);
                        // The frame is copied to unmanaged memory for the native call and freed
                        // right after decoding.
                        System.Runtime.InteropServices.Marshal.Copy(data_array, 0, pData, data_array_size);
                        // The decoder writes the pixels into textureInfo_'s colour buffer, which
                        // Update later uploads.
                        FFmpeg.Decode(decoder_, pData, data_array_size, textureInfo_.textureWidth, textureInfo_.textureHeight);

                        // 展開したデータをテクスチャー情報の配列にコピー
                        FFmpeg.UpdateTexture2D(decoder_, textureInfo_.colorPtr, textureInfo_.textureWidth, textureInfo_.textureHeight);

                        // アンマネージドメモリブロックの解放
                        System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pData);

                        // Counts only non-empty frames passed to the decoder; Initialize resets
                        // it.
                        decodeCounter++;
                    }

                    // Blocks further Decode calls until Update has uploaded this frame.
                    decoded_ = true;
                } while (imageInfos_.Count > ImageInfoStackMax);
            }
        }

        /// <summary>
        /// 受信処理
        /// </summary>
        public void RecvData(byte[] data, ushort seqnum, ushort seqnum_sub, ushort video_width, ushort video_height)
        {
            // 各ユーザー毎の画像情報行列に格納（連番の順番に格納：連番の若い順にリストの先頭に入るように）
            var imageInfo = new ImageInfo(data, seqnum, seqnum_sub, video_width, video_height);

            // Frames arriving after Destroy are dropped.
            if (imageInfos_ != null)
            {
                imageInfos_.Add(imageInfo);

                // ソート
                imageInfos_.Sort((a, b) =>
                {
                    // Ascending by seqnum as a plain number, never returning 0, so equal numbers
                    // have no fixed order and 65535 sorts after 0.
                    if (b.seqnum > a.seqnum) return -1;
                    else return 1;
                });

                // 前回受信時刻の保存
                recvDataDateTime_ = DateTime.Now;
            }
        }

        /// <summary>
        /// 画像情報行列をすべてクリアする
        /// </summary>
        public void ClearImageInfos()
        {
            // Empties the queue but keeps the list, so later RecvData calls still store frames.
            if (imageInfos_ != null)
            {
                imageInfos_.Clear();
            }
        }

        /// <summary>
        /// 全てのピクセルを任意の色に変える
        /// </summary>
        public void SetPixelFull(Color color)
        {
            if (texture_ != null)
            {
                // Does nothing before CreateTexture has built a texture.
                TextureUtils.SetPixelFull(texture_, color, true);
            }
        }

        /// <summary>
        /// クライアントから最後にデータを受信した時刻からの経過時間を取得
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetRecvDataTimeSpan()
        {
            // Before any frame arrives, the span is measured from when the controller was
            // constructed.
            return DateTime.Now - recvDataDateTime_;
        }

        /// <summary>
        /// 伸長した回数
        /// </summary>
        public int decodeCounter = 0;

        /// <summary>
        /// フルスクリーンで表示するObject
        /// </summary>
        private GameObject fullScreenViewObject_;
        /// <summary>
        /// Remembered by SetFullScreenViewObject, so a call without arguments can reapply the
        /// texture after a resize.
        /// </summary>
        private bool fullScreenViewObjectFlip_;
    }
}
