/*
 * Lays out voice chat participants in a reusable grid scroll. It keeps each cell's icon, speaking
 * state, position and web camera image in step with shared managers. UpdateSize switches the grid
 * between a two-column layout of square tiles and a one-column layout of rows, based on the
 * VoiceChatInfoManager camera size, and GetContentHeight reads those same fields.
 * UpdateVoiceChatIcon reads the local player's voice chat mode once and then picks an icon for
 * each cell. The remaining methods walk the cell list and refresh or feed the cells whose user
 * uuid matches.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.GameMenu.VoiceChat;
using NORMEREL.ReuseScroll;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
/**
 * \~japanese
 * @brief %GridScrollView
 * @ingroup Delta_Ui_GameMenu
 *
 * @class Delta::Ui::GameMenu::VoiceChatUserGridScrollView
 * @extends NORMEREL::ReuseScroll::GridScrollView
 *
 */
public class VoiceChatUserGridScrollView : GridScrollView<VoiceChatUserGridScrollCell, VoiceChatUserGridScrollData> {

    /**
     * \~japanese
     * @brief%コンテンツの高さを取得する
     * @param なし
     * @return コンテンツの高さ
     */
    public float GetContentHeight() {
        // Ceiling division gives the row count: 5 cells with mFixedCount 2 give (5+1)/2 = 3 rows,
        // so the Normal layout yields 0 + (168+5)*3 = 519. Spacing is also counted after the last
        // row, and mFixedCount must not be zero.
        var filledLines = Mathf.FloorToInt((mCellList.Count + mFixedCount - 1) / mFixedCount);
        return mPadding.top + ((mCellSize.y + mSpacing.y) * filledLines);
    }

    /**
     * \~japanese
     * @brief%ユーザーベース情報の表示を更新する
     * @param [in] uuid ユーザーベース情報が更新したuuid
     * @return なし
     */
    public void UpdateUserBaseInfoDisplay(string uuid = null)
    {
        foreach (var cell in mCellList) 
        {
            // A null or empty uuid refreshes every cell. Otherwise only cells whose node info
            // carries that uuid are redrawn, by re-applying their own index and data.
            if (string.IsNullOrEmpty(uuid) 
             || (cell.node.info != null && uuid == cell.node.info.userBaseInfoDisplayController.uuid))
            {
                cell.UpdateData(cell.index, cell.data);
            }
        }
    }

    /**
     * \~japanese
     * @brief %ボイスチャットアイコンの表示を更新する
     * @param [in] cell VoiceChatUserGridScrollCell
     * @param [in] selfPlayerVoiceChatMode 自分のボイスチャットモード
     * @return なし
     */
    void UpdateVoiceChatIcon(VoiceChatUserGridScrollCell cell, UserInfoManager.VoiceChatMode selfPlayerVoiceChatMode)
    {
        if (cell != null) {
            VoiceChatInfo voiceChatInfo = cell.data.uiInfo.voiceChatInfo;
            if (voiceChatInfo != null) {
                NodeVoiceChatUser.IconId icon = NodeVoiceChatUser.IconId.mic_other;
                // Channel participants and the local player get a mute-aware icon for loudspeaker
                // or same mode. Everyone else gets the generic icon, muted or unmuted.
                if (voiceChatInfo.isExistChannelParticipant || voiceChatInfo.isSelfPlayer) {
                    if (voiceChatInfo.isMicMuted) {
                        if (voiceChatInfo.voiceChatMode == Delta.Avatar.UserInfoManager.VoiceChatMode.Loudspeaker) {
                            icon = NodeVoiceChatUser.IconId.mic_loudspeaker_mute;
                        }
                        else {
                            icon = NodeVoiceChatUser.IconId.mic_same_mute;
                        }
                    }
                    else {
                        if (voiceChatInfo.voiceChatMode == Delta.Avatar.UserInfoManager.VoiceChatMode.Loudspeaker) {
                            icon = NodeVoiceChatUser.IconId.mic_loudspeaker;
                        }
                        else {
                            icon = NodeVoiceChatUser.IconId.mic_same;
                        }
                    }
                    // When the local player is in Normal mode and 3D voice is disabled, the
                    // generic icon replaces the mode-specific one. For example, an unmuted
                    // loudspeaker participant shows mic_other instead of mic_loudspeaker.
                    if (selfPlayerVoiceChatMode == UserInfoManager.VoiceChatMode.Normal
                     && SingletonMonoBehaviour<MMVVServiceManager>.Instance.is3dVoiceDisabled) {
                        if (voiceChatInfo.isMicMuted) {
                            icon = NodeVoiceChatUser.IconId.mic_other_mute;
                        }
                        else {
                            icon = NodeVoiceChatUser.IconId.mic_other;
                        }
                    }
                }
                else if (voiceChatInfo.isMicMuted) {
                    icon = NodeVoiceChatUser.IconId.mic_other_mute;
                }
                else {
                    icon = NodeVoiceChatUser.IconId.mic_other;
                }
                cell.node.SetIcon(icon);
                cell.node.SetVocalization(voiceChatInfo.isExistRecvBuffer);
                
                // At the Minimum camera size, the node shifts left while the user has received
                // audio. With the cell width 400 and left padding 50 that UpdateSize sets for
                // non-Normal sizes, x is 200+25 = 225 when speaking and 200+50 = 250 when silent.
                if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Minimum) {
                    if (voiceChatInfo.isExistRecvBuffer) {
                        Vector3 pos = cell.node.transform.localPosition;
                        pos.x = this.mCellSize.x * 0.5f + this.mPadding.left * 0.5f;
                        cell.node.transform.localPosition = pos;
                    }
                    else {
                        Vector3 pos = cell.node.transform.localPosition;
                        pos.x = this.mCellSize.x * 0.5f + this.mPadding.left;
                        cell.node.transform.localPosition = pos;
                    }
                }
            }
        }
    }

    /**
     * \~japanese
     * @brief %ボイスチャットアイコンの表示を更新する
     * @param なし
     * @return なし
     */
    public void UpdateVoiceChatIcon()
    {
        // Falls back to Normal when there is no local voice chat info, which lets the 3D-voice
        // override in the per-cell method apply.
        var selfPlayerVoiceChatMode = UserInfoManager.VoiceChatMode.Normal;  // 自分のボイスチャットモード
        var selfVoiceChatInfo = SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.selfPlayerVoiceChatInfo;  // 自分のボイスチャット情報
        if (selfVoiceChatInfo != null) {
            selfPlayerVoiceChatMode = selfVoiceChatInfo.voiceChatMode;
        }
        foreach (var cell in mCellList) {
            UpdateVoiceChatIcon(cell, selfPlayerVoiceChatMode);
        }
    }

    /**
     * \~japanese
     * @brief %GridScrollViewサイズ更新処理
     * @param なし
     * @return なし
     */
    public void UpdateSize()
    {
        // Only the layout fields change here. GetContentHeight and the Minimum-size offsets in
        // UpdateVoiceChatIcon read them afterwards.
        if (SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraSize == VoiceChatInfoManager.WebCameraSize.Normal) {
            mPadding.left = 52;
            mPadding.right = 0;
            mPadding.top = 0;
            mPadding.bottom = 0;
            mSpacing.x = 5f;
            mSpacing.y = 5f;
            mCellSize.x = 168f;
            mCellSize.y = 168f;

            mFixedCount = 2;
        }
        else {
            mPadding.left = 50;
            mPadding.right = 0;
            mPadding.top = 0;
            mPadding.bottom = 0;
            mSpacing.x = 0f;
            mSpacing.y = 5f;
            mCellSize.x = 400f;
            mCellSize.y = 40f;

            mFixedCount = 1;
        }
    }

    /**
     * \~japanese
     * @brief %ユーザーベースIDに合致する%NodeVoiceChatUserのWeb Cameraデータを設定する
     * @param [in] appUserIntId ユーザーベースID
     * @param [in] webCamImage ユーザーに対するWeb Cameraデータ管理クラス
     * @return なし
     */
    public void SetWebCamImage(uint appUserIntId, ImageDistribution.WebCamImage webCamImage)
    {
        foreach (var cell in mCellList)
        {
            // Matches cells by comparing the uuid string's hash code with appUserIntId cast to
            // int. Every matching cell gets the image, and cells without info or a uuid are
            // skipped.
            if ((cell.node.info != null) && (!string.IsNullOrEmpty(cell.node.info.userBaseInfoDisplayController.uuid))
                && (cell.node.info.userBaseInfoDisplayController.uuid.GetHashCode().Equals((int)appUserIntId))) {
                cell.node.SetWebCamImage(webCamImage);
            }
        }
    }
}
}
