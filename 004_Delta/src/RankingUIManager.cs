/*
 * A singleton that ties the main UI to one RankingWindow. Initialize puts a RankingUIController on
 * the window, builds the 2D view with at most MAXNODE_NUM entries, keeps the references and binds
 * the close button. OnUpdateButton asks for fresh ranking data when the tag allows it, and
 * rebuilds the list and the player's row in the reply. OnBoothNameClick asks for confirmation; on
 * OK it warps the player near the given transform and closes the window. Close closes the window
 * and forgets it, so later calls do nothing until Initialize runs again.
 */
using UnityEngine;

using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.VtClient.Gimmick;
using Delta.Device;
using IwSdk.Component.SaveData;
using Delta.Core.Language;

//--------------------------------------------
// ランキングUIシステム管理
//--------------------------------------------
public class RankingUIManager : SingletonMonoBehaviour<RankingUIManager>
{
    //--------------------------------------------
    // 使用を予定するメンバ変数
    //--------------------------------------------
    private IW_SaveRanking referenceRanking_; //つなぐタグ内容
    private RankingWindow rankingWindow_;     //につなぐ

    private RankingUIController uiController_;//VRと2D両対応のランキング表示を制御する

    /// <summary>
    /// This is the cap on icons built per rebuild, used by both the initial build and the refresh.
    /// </summary>
    private const int MAXNODE_NUM = 50;

    //--------------------------------------------
    // ひとまず生き残せておく
    //--------------------------------------------
    private void Update()
    {
    }

    //--------------------------------------------
    // プレース生成で必要な情報のセットアップ
    // このクラスは、メインUIと連携しているので
    // ランキング端末を表示する処理をここに配置
    //--------------------------------------------
    public void Initialize(RankingWindow rankwnd, IW_SaveRanking refRank)
    {
        //ランキングUI制御コンポーネントを取る、もしくは付与
        RankingUIController rankingUIController;
        // An existing controller is reused, so repeated Initialize calls on the same window do not
        // stack components.
        if (rankwnd.gameObject.TryGetComponent<RankingUIController>(out rankingUIController) == false)
            rankingUIController = rankwnd.gameObject.gameObject.AddComponent<RankingUIController>();
        // A null transform reference selects the 2D layout in SetRanking.
        rankingUIController.SetRanking(rankwnd, refRank, null, MAXNODE_NUM);

        //制御コンポーネント登録
        this.uiController_ = rankingUIController;

        this.referenceRanking_ = refRank;
        this.rankingWindow_ = rankwnd;
        if (rankingWindow_.closeButton != null)
        {
            // The lambda calls this manager's Close, which also drops the stored window.
            rankingWindow_.closeButton.Callback = () => { Close(); };
        }
    }

    //--------------------------------------------
    // 更新のタイミングでボタンが押された時
    //--------------------------------------------
    private void OnUpdateButton()
    {
        // Both references come only from Initialize, so a press before it does nothing.
        if (this.referenceRanking_ == null || this.uiController_ == null)
            return;

        // The tag decides whether enough time has passed; a refused refresh is logged and dropped.
        if (referenceRanking_.IsUpdateOK() == false)
        {
            Debug.LogError("まだ更新間隔短いです " + referenceRanking_.RankingKey);
            return;
        }

        //ランキングGETリクエスト
        IW_BridgeGimmick.instance?.RequestRankingGet(referenceRanking_, (IW_SaveRanking rank) =>
        {
            this.uiController_.ConstructButtons(referenceRanking_, true, MAXNODE_NUM); //ボタン内容更新

            //自分のヒット状態を表示する為の設定
            this.uiController_.ConstructSelf(referenceRanking_);

        });
    }

    //--------------------------------------------
    // ブース名クリック時
    //--------------------------------------------
    private void OnBoothNameClick(string boothname, Transform warppos, float randrange)
    {
        // A null or empty booth name, or a missing target, returns before any popup opens.
        if (boothname == null || boothname == "" || warppos == null)
            return;

        // If no popup comes back, the null-conditional call skips the setup.
        var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button");
        popup?.Initialize(
            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_userboothmovemanager_1_1", boothname),
            new Common2ButtonPopup.Param(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                () =>
                {
                    //移動させるためのベクトルの方向算出
                    Vector3 movedist = warppos.position;
                    // A randrange of 0 warps to the exact position. A randrange of 1.5 shifts x
                    // and z each by a value between -1.5 and 1.5, and y never changes.
                    if (randrange != 0)
                    {
                        movedist.x += Random.Range(-randrange, randrange);
                        movedist.z += Random.Range(-randrange, randrange);
                    }

                    // The player also takes the target transform's rotation.
                    MoveManager.Instance.SetWarpMove(movedist, warppos.eulerAngles, true);
                    // Only the OK path closes the ranking window; Cancel leaves it open.
                    this.Close();
                }, true, "se_common_ok"),
            new Common2ButtonPopup.Param(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                null, true, "se_common_cancel"), 1000);
    }

    //--------------------------------------------
    // 今回作ったウィンドウを閉じる
    //--------------------------------------------
    private void Close()
    {
        // Unity's null test also treats a destroyed window as missing.
        if (rankingWindow_ != null)
            rankingWindow_.Close();

        this.rankingWindow_ = null;
    }
}
