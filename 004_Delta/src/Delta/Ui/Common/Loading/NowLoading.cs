/*
 * Renders the loading indicator: a spinner, or a progress gauge with ten blocks, a percentage,
 * downloaded size with remaining time and a file counter, plus an animated "NowLoading" label.
 * LoadManager picks the mode through ChangeImage and pushes values through SetProgress; the stored
 * mode decides whether size and file count appear. Start localizes texts for the 2D or 3D layout,
 * clears the text fields and collects the block images that SetProgress lights.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Device;
using DeviceType = Delta.Device.DeviceTypeManager.Device;

namespace Delta.Ui.Common.Loading
{

public class NowLoading : MonoBehaviour
{
    private const string NOW_LOADING_NAME = "NowLoading";

    /// <summary>
    /// Number of gauge blocks; blockList is sized by it, and each block stands for 10%.
    /// </summary>
    [SerializeField] private const int PROGRESS_NUM = 10;
    [SerializeField] private GameObject progresses;
    [SerializeField] private Scrollbar gage;
    [SerializeField] private GameObject circle;
    [SerializeField] private Text nowloadingText;
    [SerializeField] private Text denominator;
    [SerializeField] private Text progress;
    [SerializeField] private Text progressRate;
    [SerializeField] private Text progressSize;
    [SerializeField] private Text progressNum;
    [SerializeField] private Text nowLoading;
    [SerializeField] private GameObject nowLoadingObj;

    [SerializeField] private GameObject logFrame;

    [SerializeField][EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_LOADSCREEN))] private Text[] localizeTexts;
    [SerializeField][EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NOWLOADING3D))] private Text[] localizeTexts3D;

    /// <summary>
    /// Filled in Start from the children of progresses; entries without a child stay null, and
    /// SetProgress skips them.
    /// </summary>
    private Image[] blockList = new Image[PROGRESS_NUM];

    public enum IconType{
        Non,
        Circle,
        Gage
    }

    private string dotLeader = "";
    private float timeOut = 0.25f;
    private float elapsedTime = 0;

    /// <summary>
    /// Stays Non until ChangeImage is first called, so sizes and file counts stay hidden until Gage
    /// is chosen.
    /// </summary>
    private IconType state = IconType.Non;
    // Start is called before the first frame update
    void Start(){

        // 2D layouts localize from two levels up with the load-screen labels; 3D layouts localize
        // from this object with the 3D labels.
        if(DeviceTypeManager.Instance.device >= DeviceType.Smartphone && !DeviceTypeManager.Instance.ui3D){
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform.parent.parent, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_LOADSCREEN)));
        }else{
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts3D, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NOWLOADING3D)));
        }

        if(progressRate != null)
        {
            progressRate.text = "";
        }
        if(progressSize != null)
        {
            progressSize.text = "";
        }
        if(progressNum != null)
        {
            progressNum.text = "";
        }

        for(int i = 0; i < progresses.transform.childCount; i++)
        {
            var block = progresses.transform.GetChild(i).GetComponent<Image>();
            block.enabled = false;
            blockList[i] = block;
        }
        if(nowloadingText != null)
        {
            nowloadingText.text = NOW_LOADING_NAME;
        }
        if (logFrame != null)
        {
            // The log pane is shown only when enabled in AppConfig and an ActionLogger exists to
            // feed it.
            if (AppConfig.LoadScreenLogEnabled && SingletonMonoBehaviour<ActionLogger>.HasInstance)
            {
                logFrame.SetActive(true);
            }
            else
            {
                logFrame.SetActive(false);
            }
        }
        return;
    }

    // Update is called once per frame
    void Update()
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime >= timeOut)
        {
            elapsedTime = 0;
            // Every 0.25 s the label gains a dot, up to three, then starts again with none:
            // "NowLoading", "NowLoading.", "..", "...", then plain again.
            dotLeader = dotLeader.Length < 3 ? dotLeader + "." : "";
            if (nowloadingText)
            {
                nowloadingText.text = NOW_LOADING_NAME + dotLeader;
            }
        }
    }

    public void SetProgress(float percent, bool computingRemainingTime, System.TimeSpan remainingTime, int downloadedSize = -1, int downloadTotalSize = 0, int fileNo = 0, int totalFiles = 1)
    {
        // Clamped first so that a creep slightly past 1 never overfills the gauge or the text.
        percent = Mathf.Clamp(percent, 0f, 1f);
        if (gage && gage.gameObject.activeSelf)
        {
            gage.size = percent;
        }
        // ゲージの設定

        var block = (int)((percent * 100f) / PROGRESS_NUM);
        // Blocks lit = whole tens of percent: 0.47 → 47 / 10 → 4 blocks, so the last block lights
        // only at 100%.
        for (int i = 0; i < PROGRESS_NUM; i++)
        {
            if (blockList[i])
            {
                blockList[i].enabled = i < block;
            }
        }

        if (progressRate != null)
        {
            // Truncated rather than rounded, for example 0.478 → "47%".
            progressRate.text = string.Format("{0}%", ((int)(percent * 100f)));
        }

        if (progressSize != null)
        {
            if (downloadedSize < 0 || state != IconType.Gage)
            {
                // （ダウンロード済みサイズの指定がない場合、もしくは現在のロード画面が進捗バーで表示するタイプではない場合は）ダウンロード済みサイズを何も表示しない
                if (progressSize.gameObject.activeSelf)
                {
                    progressSize.gameObject.SetActive(false);
                }
            }
            else
            {
                const int hack_decimal_places = 1;
                // Sizes are shown in KiB, integer-divided by 1024 and grouped with separators:
                // 3,500,000 bytes → 3417 → "3,417".
                var downloadedSizeText = (downloadedSize / 0x400).ToString("#,0");
                var downloadTotalSizeText = (downloadTotalSize / 0x400).ToString("#,0");
                if (!progressSize.gameObject.activeSelf)
                {
                    progressSize.gameObject.SetActive(true);
                }
                if (hack_decimal_places > 0)
                {
                    // Until LoadManager has a first rate sample, only the sizes are shown; after
                    // that, the remaining time is added.
                    if (computingRemainingTime)
                    {
                        progressSize.text = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nowloading_1_1"), downloadedSizeText, downloadTotalSizeText);
                    }
                    else
                    {
                        // Whole minutes including hours and days, so 1 h 2 min 5 s gives 62 and 5;
                        // under a minute, the seconds-only template is used.
                        var minutes = remainingTime.Days * 24 * 60 + remainingTime.Hours * 60 + remainingTime.Minutes;
                        var seconds = remainingTime.Seconds;
                        var remainingTimeText = minutes > 0
                            ? string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nowloading_4_1"), minutes, seconds)
                            : string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nowloading_4_2"), seconds);
                        progressSize.text = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nowloading_2_1"), downloadedSizeText, downloadTotalSizeText, remainingTimeText);
                    }
                }
                else
                {
                    progressSize.text = string.Format(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_nowloading_3_1"), downloadedSizeText, downloadTotalSizeText);
                }
            }
        }

        if(progressNum != null)
        {
            // The file counter appears only for gauge loads spanning two or more files.
            if(totalFiles < 2 || state != IconType.Gage)
            {
                progressNum.gameObject.SetActive(false);
            }
            else
            {
                progressNum.gameObject.SetActive(true);
                const int fileNoOffset = 1;
                // fileNo is zero-based, so file 0 of 3 shows "(1/3)".
                progressNum.text = "(" + ( fileNo + fileNoOffset ).ToString() + "/" + totalFiles.ToString() + ")";
            }
        }
        return;
    }

    /// <summary>
    /// Repeats of the current mode are ignored. Otherwise every mode-specific element is hidden and
    /// the size text cleared, then Circle shows the spinner, and Gage shows gauge, percentage,
    /// counter and size while hiding nowLoadingObj; Non leaves all of them hidden.
    /// </summary>
    public void ChangeImage(IconType type)
    {
        if(state == type){
            return;
        }
        state = type;
        gage?.gameObject?.SetActive(false);
        circle?.SetActive(false);
        progressRate?.gameObject?.SetActive(false);
        progressNum?.gameObject?.SetActive(false);
        if (progressSize != null)
        {
            progressSize.gameObject.SetActive(false);
            progressSize.text = "";
        }

        switch(type){
        case IconType.Circle:
            circle?.SetActive(true);
            break;
        case IconType.Gage:
            gage?.gameObject?.SetActive(true);
            nowLoadingObj?.SetActive(false);
            progressRate?.gameObject?.SetActive(true);
            progressNum?.gameObject?.SetActive(true);
            progressSize?.gameObject?.SetActive(true);
            break;
        }
    }
}

}
