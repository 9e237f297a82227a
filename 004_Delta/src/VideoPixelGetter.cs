/*
 * Samples a colour from the video on screen and passes it to ValueGetter as a signal colour. The
 * video is read from the fullscreen display or from the main texture of the monitor mesh. Update
 * counts timer_ down; when it runs out, the texture is shrunk with Graphics.Blit into a small
 * RenderTexture and read back into a CPU Texture2D. One pixel is taken from that copy and can be
 * converted from sRGB to linear. Both textures are reused between samples, rebuilt when the sample
 * size changes and destroyed in OnDestroy.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Delta.Ui.World;

public class VideoPixelGetter : MonoBehaviour
{
	private Texture2D pixelGetterTexture_;

	private RenderTexture renderTexture_;
	/// <summary>
	/// These hold the size the cached textures were built with, so a change of video aspect can be
	/// spotted and the textures rebuilt.
	/// </summary>
	private int pixel_x_, pixel_y_;
    public Delta.Ui.World.UMP_EX umpex_;

	/// <summary>
	/// Starting at zero means the first Update that passes the checks samples at once.
	/// </summary>
	private float timer_ = 0.0f;
    /// <summary>
    /// Interval is the number of seconds to wait after a successful sample.
    /// </summary>
    public float Interval { get; set; } = 1.0f;
    public bool Available { get; set; }
    public bool UseGammaToLinear { get; set; } = true;
    public bool Exec { get; set; }
    public IwSdk.Component.Gimmick.Trigger.ValueCheck.IW_ValueGetterVideoSignalColor ValueGetter { get; set; }

    private Color signalColor_ = Color.black;
	private void Update()
	{
        if(umpex_ == null) { return; }
        // Sampling runs only while both Available and Exec are true. Otherwise the timer is
        // frozen.
        if(!Available || !Exec) { return; }

		timer_ -= Time.deltaTime;
		if (timer_ > 0.0)
		{
			return;
		}

        Texture2D referenceTexture = null;
        // フルスクリーン対応
        if(umpex_.FullScreen)
        {
            referenceTexture = (Texture2D)VideoSelector.fullsizeScreen.GetComponentInChildren<DisplayUGUI>().mainTexture;
        }
        else
        {
            referenceTexture = (Texture2D)umpex_.screen.gameObject.GetComponent<MeshRenderer>().material.GetTexture("_MainTex");
        }

        if (PixelGetter(referenceTexture))
        {
            // The timer is reset only on success, so a failed read is tried again on the next
            // frame.
            timer_ = Interval;
        }

        // On a failed read PixelGetter has already reset signalColor_ to black, so black is what
        // gets published.
        if(ValueGetter)
        {
            ValueGetter.SignalColor = signalColor_;
        }
	}

	private void OnDestroy()
	{
		if (renderTexture_)
		{
			Destroy(renderTexture_);
			renderTexture_ = null;
		}

		if (pixelGetterTexture_)
		{
			Destroy(pixelGetterTexture_);
			pixelGetterTexture_ = null;
		}

	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
	}

    /// <summary>
    /// rgbの値を入手する。戻り値：取得できたかどうか
    /// パフォ悪いので、できるだけコールする回数を減らして
    /// </summary>
    /// <param name="referenceTexture"></param>
    /// <returns></returns>
    private bool PixelGetter(Texture2D referenceTexture)
	{
        // Resetting to black first makes every early return report black.
        signalColor_ = Color.black;

        if (referenceTexture == null) { return false; }

        const int RequireMinimumSize = 32;
		if (referenceTexture.width < RequireMinimumSize || referenceTexture.height < RequireMinimumSize)
		{
			return false;
		}

		// The longer side maps to 32 and the shorter side is scaled by the aspect ratio. For a
		// 1920x1080 texture: aspect0 = 1 and aspect1 = 0.5625, so w = 32, h = 18, x = 32/1920 ≈
		// 0.0167 and y = 18/1080 ≈ 0.0167. A portrait 1080x1920 texture gives w = 18 and h = 32.
		float aspect0 = referenceTexture.height < referenceTexture.width ? 1.0f : (float)referenceTexture.width / referenceTexture.height;
		float aspect1 = referenceTexture.height < referenceTexture.width ? (float)referenceTexture.height / referenceTexture.width : 1.0f;

		int w = (int)(RequireMinimumSize * aspect0);
		int h = (int)(RequireMinimumSize * aspect1);
		float x = RequireMinimumSize * aspect0 / referenceTexture.width;
		float y = RequireMinimumSize * aspect1 / referenceTexture.height;

		// Very thin textures truncate to zero. For 32x2000, aspect0 = 0.016 and w = (int)0.512 =
		// 0, so no sample is taken.
		if (w == 0 || h == 0)
		{
			return false;
		}

		// A new size throws away both cached textures so the block below rebuilds them at w by h.
		if (pixel_x_ != w || pixel_y_ != h)
		{
			Destroy(pixelGetterTexture_);
			pixelGetterTexture_ = null;

			Destroy(renderTexture_);
			renderTexture_ = null;
		}

        bool successed = false;

        try
        {
            if (pixelGetterTexture_ == null || renderTexture_ == null)
            {
                pixel_x_ = w;
                pixel_y_ = h;
                if (pixelGetterTexture_ == null)
                {
                    pixelGetterTexture_ = new Texture2D(w, h, TextureFormat.RGBA32, false);
                }
                if (renderTexture_ == null)
                {
                    // 小さいサイズで画像を切り詰めたものをreadPixelするようにする
                    renderTexture_ = new RenderTexture(w, h, 32);
                }
            }


            // 第4引数が、輝度計算に沿うように
            Graphics.Blit(referenceTexture, renderTexture_, new Vector2(x, y), new Vector2(1 - x, 1 - y));

            // ReadPixels reads from RenderTexture.active, so renderTexture_ is made active for the
            // read and the previous target is put back afterwards.
            RenderTexture backupRt = RenderTexture.active;
            RenderTexture.active = renderTexture_;

            pixelGetterTexture_.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            pixelGetterTexture_.Apply();

            // (w - 1, h - 1) is the top-right pixel of the copy, which matches the top-right
            // corner of the source.
            var color = pixelGetterTexture_.GetPixel(w - 1, h - 1);
            float rValue = color.r;
            float gValue = color.g;
            float bValue = color.b;
            if(UseGammaToLinear)
            {
                // This is the sRGB-to-linear transfer curve. For example, 0.5 becomes ((0.5 +
                // 0.055) / 1.055)^2.4 ≈ 0.214, and values at or below 0.04045 are simply divided
                // by 12.92.
                if (rValue <= 0.04045f) rValue = rValue / 12.92f; else rValue = Mathf.Pow((rValue + 0.055f) / (1.0f + 0.055f), 2.4f);
                if (gValue <= 0.04045f) gValue = gValue / 12.92f; else gValue = Mathf.Pow((gValue + 0.055f) / (1.0f + 0.055f), 2.4f);
                if (bValue <= 0.04045f) bValue = bValue / 12.92f; else bValue = Mathf.Pow((bValue + 0.055f) / (1.0f + 0.055f), 2.4f);
            }
            signalColor_.r = rValue;
            signalColor_.g = gValue;
            signalColor_.b = bValue;
            RenderTexture.active = backupRt;
            successed = true;
        }
        catch { }

        return successed;
	}
}
