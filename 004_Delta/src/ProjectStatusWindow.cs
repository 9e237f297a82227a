/*
 * A debug window that shows the connection type, the git reference, and the edition and version,
 * built from a Resources prefab by ViewWindow. ViewWindow keeps the window across scene loads and
 * starts its panel hidden. Start chooses which rows are visible from AppConfig.flowType. Update
 * toggles the panel on a key chord and applies show or hide requests that SetStatusWindowActive
 * leaves in two static flags. Because the flags are static, every instance shares them, and Start
 * resets them.
 */
using Delta.Core.ExternalProcess;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using UnityEngine;
using UnityEngine.UI;

// フィルタ作成用に外部デバッグ情報を表示するウィンドウ
public class ProjectStatusWindow : MonoBehaviour
{
    [SerializeField] Text connectType;         // 接続URL情報表示
    [SerializeField] Text gitStatus;           // Gitの参照場所　
    [SerializeField] Text edition;             // ビルドしたエディション
    [SerializeField] Text version;             // ビルドしたバージョン

    [SerializeField] private Transform window; //ステータスウィンドウを入れてある親オブジェクト

    /// <summary>
    /// Each flag is a pending request that the next Update consumes and clears, even when the panel
    /// is already in the requested state.
    /// </summary>
    static private bool isActiveOnce = false;  //障害物排除の為1フレーム遅らせて表示
    static private bool isInActiveOnce = false;//障害物排除の為1フレーム遅らせて表示

    private void Start()
    {
        //エディションの区別
        if (AppConfig.flowType == AppConfig.FlowType.Free)
        {
            // The Free flow hides both rows and the Ticket flow shows only the version. Any other
            // flow type leaves the rows as the prefab authored them.
            edition.transform.parent.gameObject.SetActive(false);
            version.transform.parent.gameObject.SetActive(false);
        }
        else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
        {
            edition.transform.parent.gameObject.SetActive(false);
            version.transform.parent.gameObject.SetActive(true);
            version.text = Application.version;
        }

        //これらはstaticなのでアクティブの状態がシーン間で引き継がれてしまうのでとりあえず未アクティブにしておく
        isActiveOnce = false;
        isInActiveOnce = false;
    }

    void Update()
    {
        // Both Shift keys must be held while P goes down. GetKeyDown is true only on the frame of
        // the press, so one press toggles once.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.P))
        {
            window.gameObject.SetActive(!window.gameObject.activeSelf);
        }

        // A request is applied here, at the earliest on the Update after SetStatusWindowActive is
        // called.
        if (isActiveOnce)
        {
            //何故か開けた瞬間しまってしまうのでカメラが重なってしまった障害物を無視する為に1フレーム遅らせる処理
            if (!window.gameObject.activeSelf)
            {
                window.gameObject.SetActive(true);
            }
            isActiveOnce = false;
        }

        if (isInActiveOnce)
        {
            //何故か開けた瞬間しまってしまうのでカメラが重なってしまった障害物を無視する為に1フレーム遅らせる処理
            if (window.gameObject.activeSelf)
            {
                window.gameObject.SetActive(false);
            }
            isInActiveOnce = false;
        }
    }

    /// <summary>
    /// ウィンドウのステータスを開かせたりするメソッド
    /// isActiveOnce,isInActiveOnceによって外部のリソースから任意にステータスのオンオフが可能
    /// </summary>
    /// <param name="_active"></param>
    public static void SetStatusWindowActive(bool _active)
    {
        // If true and false both arrive before one Update, both flags are set. Update then shows
        // the panel and hides it again in the same frame, so it ends hidden.
        if (_active)
        {
            isActiveOnce = true;
        }
        else
        {
            isInActiveOnce = true;
        }
    }

    public void SetConnectType(WebRequestManager.ConnectURLtype urlType)
    {
        // Null-guarded, while ViewWindow writes connectType without a check.
        if (null != connectType)
        {
            connectType.text = urlType.ToString();
        }
    }

    //---------------------------------------------
    //  ステータスウィンドウの処理 
    //---------------------------------------------

    public static ProjectStatusWindow ViewWindow(WebRequestManager.ConnectURLtype urlType)
    {
        // Instantiating the loaded component returns the component on the new copy of the prefab.
        ProjectStatusWindow window = Instantiate(Resources.Load<ProjectStatusWindow>("Prefab/Utility/ProjectStatusWindow"));
        if (window)
        {
            window.connectType.text = urlType.ToString();
            ExternalProcessInfomation infomations = Resources.Load<ExternalProcessInfomation>("ScriptableObject/ExternalProcessInfomation");
            if (infomations)
            {
                // The git text comes from the ScriptableObject's gitlog field; if that asset is
                // missing, the text keeps its prefab value.
                window.gitStatus.text = infomations.gitlog;
            }

            // 障害物排除の為最初は非アクティブ
            if (window.window != null)
            {
                window.window.gameObject.SetActive(false);
            }
        }

        // シーンをまたいでも残す
        DontDestroyOnLoad(window);

        return window;
    }
}
