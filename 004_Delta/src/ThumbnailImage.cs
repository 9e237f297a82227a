/*
 * Puts a thumbnail on the sibling Image through ThumbnailManager. BinaryCode must be set before
 * Load. Load classifies the code and starts a request only for a known download type. OnDisable
 * asks the manager to drop its reference to this Image for that code.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Network.Thumbnail;

/// <summary>
/// サムネイルを貼り付けるUIに設置するコンポーネント
/// バイナリコードからサムネイルを設定
/// </summary>
[RequireComponent(typeof(Image))]
public class ThumbnailImage : MonoBehaviour
{
    //------------------------------------
    // 依存関係
    //------------------------------------
    private Image imege;

    //------------------------------------
    // アクセサ
    //------------------------------------
    public string BinaryCode { get; set; }

    //------------------------------------
    // 処理開始
    //------------------------------------
    public void Load()
    {
        // 依存注入
        this.imege = GetComponent<Image>();

        // ダウンロード方法
        ThumbnailManager.DownloadType downloadType = ThumbnailManager.GetDownloadType(BinaryCode);

        // 処理
        if (downloadType != ThumbnailManager.DownloadType.Unknown)
        {
            // ダウンロード処理の開始
            ThumbnailManager.Instance.StartRequest(downloadType, this.BinaryCode, this.imege);
        }
    }

    //------------------------------------
    // 保持しているテクスチャサンプラの
    // リストへの参照を削除
    //------------------------------------
    private void OnDisable()
    {
        // Only runs when a code is set, because the manager is keyed by the code.
        if (!string.IsNullOrEmpty(BinaryCode))
            ThumbnailManager.Instance.RemoveReference(BinaryCode, imege);
    }
}
