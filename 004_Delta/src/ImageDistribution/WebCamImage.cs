/*
 * Shows a webcam feed in a UI Image, sized to the camera's aspect ratio and mirrored vertically on
 * request. Initialize stores the VoiceChatInfo, sets the AspectRatioFitter from the texture size
 * and applies the flip. Update then watches isCamFlipV on entries that are not isSelfPlayer and
 * reapplies the flip whenever it differs from the value last recorded in flip_.
 */
using Delta.Ui.GameMenu.VoiceChat;
using UnityEngine;
using UnityEngine.UI;

namespace ImageDistribution
{
    public class WebCamImage : MonoBehaviour
    {
        [SerializeField]
        public Image image;

        [SerializeField]
        public AspectRatioFitter aspectRatioFitter;

        private bool flip_;
        private VoiceChatInfo voiceChatInfo_;
        public VoiceChatInfo voiceChatInfo { get { return voiceChatInfo_; } }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if ((null != voiceChatInfo_) && !voiceChatInfo_.isSelfPlayer)
            {
                if (voiceChatInfo_.isCamFlipV != flip_)
                {
                    SetFlip(voiceChatInfo_.isCamFlipV);
                }
            }
        }

        public void Initialize(int textureSizeW, int textureSizeH, VoiceChatInfo voiceChatInfo, bool flip = false)
        {
            voiceChatInfo_ = voiceChatInfo;
            SetAspectRatioFitter(textureSizeW, textureSizeH);
            SetFlip(flip);
        }

        public void Initialize(VoiceChatInfo voiceChatInfo)
        {
            Initialize(voiceChatInfo.camResolutionWidth, voiceChatInfo.camResolutionHeight, voiceChatInfo, voiceChatInfo.isCamFlipV);
        }

        public void SetAspectRatioFitter(int textureSizeW, int textureSizeH)
        {
            if (null != aspectRatioFitter)
            {
                aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
                // Layout sets the width and the height follows from this ratio, e.g. 1280x720
                // gives about 1.78; a height of zero or less falls back to 1 so nothing is divided
                // by zero.
                aspectRatioFitter.aspectRatio = (0 < textureSizeH) ? ((float)textureSizeW / (float)textureSizeH) : 1;
            }
        }

        public void SetFlip(bool flip)
        {
            flip_ = flip;
            if (null != image)
            {
                Vector3 currentScale = image.transform.localScale;
                // Abs makes repeated calls stable: a y scale of 1 becomes -1 on flip and stays -1
                // if flipped again, rather than toggling back.
                currentScale.y = flip ? (Mathf.Abs(currentScale.y) * -1) : Mathf.Abs(currentScale.y);
                image.transform.localScale = currentScale;
            }
        }
    }
}
