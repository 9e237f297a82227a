/*
 * Creates a screen object under a video player from a prefab. Initialize stores the monitor name,
 * moves the screen to the parent's position, resets its local scale to 1, copies the material from
 * the parent's MeshRenderer and then leaves the object inactive.
 */
using UnityEngine;
using Delta.Ui.World;

public class WebVideoScreen : MonoBehaviour
{
    // スクリーンの名前
    private string monitorName_ = "";
    public string monitorName { get { return monitorName_; } }

    /// <summary>
    /// インスタンス作成処理.
    /// </summary>
    /// <param name="parent">親オブジェクト</param>
    /// <returns>ビデオスクリーンのインスタンス.</returns>
    public static WebVideoScreen CreateWebVideoScreen(Transform parent)
    {
        var go = (GameObject)Instantiate(Resources.Load("Prefab/ShareContent/WebVideoScreen"), parent.position, parent.rotation);
        go.transform.SetParent(parent);

        return go.GetComponent<WebVideoScreen>();
    }

    public void Initialize(string monitorName)
    {
        // The parent must have a MeshRenderer, because its material is copied onto this screen.
        this.monitorName_ = monitorName;

        // 本体と同じ位置に移動
        transform.position = transform.parent.position;
        // 拡大を打ち消す.
        transform.localScale = new Vector3(1f, 1f, 1f);

        // マテリアルを動画プレイヤーからコピーする.
        GetComponent<MeshRenderer>().material = transform.parent.GetComponent<MeshRenderer>().material;
        // The screen stays hidden until other code activates it.
        this.gameObject.SetActive(false);
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }

}
