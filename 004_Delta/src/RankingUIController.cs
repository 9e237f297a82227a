/*
 * Builds the contents of a RankingWindow from an IW_SaveRanking. SetRanking clears both icon
 * parents and applies the optional background, then branches on transformReference. A null
 * reference gives the 2D layout: small icons, the player's own row and a close button. A non-null
 * reference gives large icons, with the window scaled and placed onto that transform.
 * ConstructButtons instantiates up to maxNode icons and fills each through SettingButton.
 * rankingNodeList keeps those icons so the next rebuild destroys them before creating new ones.
 * ConstructSelf fills the player's own row. The window reference stored here is reused by later
 * calls from RankingUIManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Delta.VtClient.Gimmick;
using IwSdk.Component;
using IwSdk.Component.SaveData;
using Delta.Core.Utility;
using Delta.Core.Language;

/// <summary>
/// ランキング表示の画面のみの処理
/// </summary>
public class RankingUIController : MonoBehaviour
{
    //--------------------------------------------
    // 使用を予定するメンバ変数
    //--------------------------------------------
    private IW_SaveRanking referenceRanking_;   //つなぐタグ内容
    private RankingWindow rankingWindow_;       //アイコンが表示されるウィンドウ

    //--------------------------------------------
    // ランキング表示クラス再セットアップ
    // IW_SaveRankingから呼び出される
    // さらにRankingWindowは保持しておく
    //--------------------------------------------
    public void SetRanking(RankingWindow rankwnd, IW_SaveRanking refRank, Transform transformReference, int maxNode)
    {
        // These are stored so that ConstructButtons and ConstructSelf can be called again later
        // without the window.
        this.rankingWindow_ = rankwnd;
        this.referenceRanking_ = refRank;

        //以前のウィンドウ及びランキング認識情報を全て破壊
        foreach (Transform trans in rankingWindow_.content.transform) { Destroy(trans.gameObject); }
        // Both parents are cleared in either mode. Destroy takes effect at the end of the frame,
        // so the old children still exist for the rest of this call.
        foreach (Transform trans in rankingWindow_.contentLarge.transform) { Destroy(trans.gameObject); }

        //規定値では背景をオフに
        rankingWindow_.backGroundImageParent.SetActive(false);

        //タグに設定背景があると差し替え
        if (refRank.BackGround != null && rankingWindow_.backGroundImage != null)
        {
            // The background shows only when the tag supplies a sprite and the window has an image
            // for it; otherwise it stays hidden.
            rankingWindow_.backGroundImageParent.SetActive(true);

            //もし自信がついていたら大きさをこの中で定義、つかなくても画像のおおきさに拡張
            if (rankingWindow_.backGroundImage.gameObject.TryGetComponent<RectTransform>(out RectTransform imageRect))
            {
                // The image takes the sprite's texture rect size; a 512x256 sprite gives a
                // sizeDelta of (512, 256).
                imageRect.sizeDelta = new Vector2(refRank.BackGround.textureRect.width, refRank.BackGround.textureRect.height);
                rankingWindow_.backGroundImage.enabled = true;
                rankingWindow_.backGroundImage.sprite = refRank.BackGround;
            }
        }
        
        //トランスフォームが初期状態ならばVRじゃないとする
        if (transformReference == null)
        {
            // The 2D path shows the small-icon list and hides the large one.
            this.rankingWindow_.boothObj.SetActive(true);
            this.rankingWindow_.boothObjLarge.SetActive(false);

            //ランキングのボタンを設定
            ConstructButtons(refRank, true, maxNode);

            //自分のヒット状態を表示する為の設定
            ConstructSelf(refRank);

            // 2D用描画である場合はウィンドウのHideボタンも表示する
            rankingWindow_.closeButton.gameObject.SetActive(true);
        }
        else
        {
            // The world-placed path uses the large-icon list and hides the player's row and the
            // close button.
            this.rankingWindow_.boothObj.SetActive(false);
            this.rankingWindow_.boothObjLarge.SetActive(true);

            //ランキングのボタンを設定(アイコンが大きいタイプで表示)
            ConstructButtons(refRank, false, maxNode);

            //自分のヒット状態を表示する為の設定は省く
            this.rankingWindow_.myselfIcon.SetActive(false);

            // ウィンドウのHideボタンは省く
            rankingWindow_.closeButton.gameObject.SetActive(false);

            //枠画像を一旦リサイズし、それを元に描画スケールを求める
            LayoutRebuilder.ForceRebuildLayoutImmediate(rankingWindow_.baseWindowImage.GetComponent<RectTransform>());

            //描画スケールを求める
            RectTransform rect = rankingWindow_.baseWindowImage.GetComponent<RectTransform>();
            // This size is read after the forced layout rebuild, so it reflects the current
            // content.
            Vector2 targetSize = rect.sizeDelta;
            // A zero height would make the scale below a division by zero. In that case the error
            // is logged and the window is left unscaled and unplaced.
            if (targetSize.y == 0)
            {
                Debug.LogError("ウィンドウのサイズの取得に失敗");
            }
            else
            {
                // The scale is the reference's world y scale over the frame height. A y scale of 2
                // over a height of 400 gives 0.005, which makes the frame 2 units tall before any
                // parent scale applies.
                float apply = transformReference.lossyScale.y / targetSize.y;

                rect.localScale = new Vector3(apply, apply, 1);

                //指定座標に出す為のもの
                rect.position = transformReference.position;
                rect.rotation = transformReference.rotation;
                
            }
        }

        //タイトルテキストを入力
        this.rankingWindow_.titleText.text = refRank.RankingKey;
    }

    //-------------------------------------
    // ボタン設定する
    //-------------------------------------
    private RankingIcon SettingButton(GameObject element, IW_SaveRanking refRank, IW_SaveRanking.Ranking ranking)
    {
        // A null element yields a null icon here, and the check below then returns null.
        RankingIcon classInstance = element?.GetComponent<RankingIcon>();
        RankingIcon icon = classInstance;

        // ランキングUIの表示文字列
        string rankTitle = ranking.rank_.ToString() + "  " + ranking.name_ + "  " + ranking.point_.ToString();
        // Rank 0 replaces the "rank  name  points" text with a fixed not-registered message. Rank
        // 3, name A and 120 points gives "3  A  120", with two spaces between the parts.
        if (0 == ranking.rank_)
        {
            rankTitle = "未登録です";
        }

        // An icon without a rank text or callback holder is rejected; ConstructButtons destroys
        // such objects.
        if (icon == null || icon.boothText == null || icon.bottonCool == null)
            return null;

       
        // Each state sprite is replaced only when the tag supplies one and the icon has that
        // image; otherwise the prefab sprite stays.
        if (refRank.ButtonNormal != null && icon.iconImage != null)
        {
            icon.iconImage.sprite = refRank.ButtonNormal;
        }
        if (refRank.ButtonHighlighted != null && icon.iconImageHighlighted != null)
        {
            icon.iconImageHighlighted.sprite = refRank.ButtonHighlighted;
        }
        if (refRank.ButtonPressed != null && icon.iconImagePressed != null)
        {
            icon.iconImagePressed.sprite = refRank.ButtonPressed;
        }
        if (refRank.ButtonDisabled != null && icon.iconImageDisable != null)
        {
            icon.iconImageDisable.sprite = refRank.ButtonDisabled;
        }

        //-------------------------------------
        // 言語切替制御
        //-------------------------------------
        icon.LocalizeTexts();

        // The rank text is written last.
        icon.boothText.text = rankTitle;

        return icon;
    }

    //--------------------------------------------
    // 送信したユーザが取得出来ていたらその枠を表示
    //--------------------------------------------
    public void ConstructSelf(IW_SaveRanking refRank)
    {
        // Without a self entry, myselfIcon keeps whatever active state it already had.
        if (refRank.SelfRanking != null)
        {
            //自分の位置表示を有効に
            rankingWindow_.myselfIcon.SetActive(true);

            // The return value is ignored, so a failed fill leaves the row active but unfilled.
            SettingButton(rankingWindow_.myselfIcon, refRank, refRank.SelfRanking);
        }
    }

    //--------------------------------------------
    // 複数のボタンで、表示を作る
    //--------------------------------------------
    private List<RankingIcon> rankingNodeList = new List<RankingIcon>();    //作った枠を保持する
    /// <summary>
    /// is2D selects both the data source, GetRanking or GetRtRanking, and the parent, content or
    /// contentLarge.
    /// </summary>
    public void ConstructButtons(IW_SaveRanking refRank, bool is2D, int maxNode)
    {
        List<IW_SaveRanking.Ranking> queue = is2D ? refRank.GetRanking() : refRank.GetRtRanking();

        //保持しておいたランキング表示枠を破壊しておく
        foreach (RankingIcon ri in rankingNodeList)
        {
            // Icons already destroyed elsewhere, for example by SetRanking clearing the parents in
            // an earlier frame, compare equal to null and are skipped.
            if (ri != null)
                Destroy(ri.gameObject);
        }
        rankingNodeList.Clear();

        //作る先の親先用のTransform情報
        Transform parentTransform = is2D ? rankingWindow_.content : rankingWindow_.contentLarge;

        //ランキング接続人数分ランキング枠を表示するためにリストのぶんくりかえす
        for (int i = 0; i < queue.Count && i < maxNode; i++)
        {
            // ひとつランキング枠を作る
            GameObject obj = Instantiate(rankingWindow_.rankingIcon, parentTransform.position, parentTransform.rotation, parentTransform);

            // 設定できなかった枠は破壊する
            RankingIcon icon = SettingButton(obj, refRank, queue[i]);
            // The loop runs min(queue.Count, maxNode) times; 80 entries with maxNode 50 create 50
            // icons. Rejected icons are destroyed and are not kept in the list.
            if (icon == null)
                Destroy(obj);
            else
                rankingNodeList.Add(icon);
        }
    }
}
