/*
 * Handles the loudspeaker grant-or-release button on a raised-hand chat log node. The button label
 * decides the action. The grant label either gives the mic to this node's character at once or,
 * when a raiser is already recorded, releases that user and grants after the one-second Swap
 * coroutine. Any other label releases the mic from this node's character.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Controller;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

namespace Delta.Avatar.Animation
{
    public class RaisedHands : MonoBehaviour
    {
        [SerializeField] private UiRTLogNode uiRTLogNode;
        [SerializeField, Header("拡声マイク付与・解除Text")]
        private TextMeshProUGUI loudspeakerButtonText;
        public void OnClickLoudspeakerMicGrant()
        {
            var animationEventManager=SingletonMonoBehaviour<AnimationEventManager>.Instance;
            var color = AppConfig.OtherNameTextColor;
            var localiz = ApplicationLanguage.Instance.Localiz;
            if (loudspeakerButtonText.text == localiz.GetUIText("text_ui_custom_raised_hand_2"))
            {
            
                //挙手者のuuidがある時
                if (animationEventManager.raiseHandUserUuid != "")
                {
                    var userID = UserInfoManager.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                    // The recorded raiser's log nodes are scanned from the last one back. Only the
                    // first node whose loudSpeakerButton2 is active triggers the release and swap;
                    // if none is active, nothing is sent.
                    var logNodeList = animationEventManager.raisedHandsLog[animationEventManager.raiseHandUserUuid];
                    // 挙手している最後尾のUiRTLogNodeから、拡声ボタンが有効なものを探す
                    for (int i = logNodeList.Count - 1; i >= 0; i--) {
                        if (logNodeList[i].loudSpeakerButton2 && logNodeList[i].loudSpeakerButton2.activeSelf) {
                            // 現在の挙手者の演説権を解放する
                            NetworkPlayerManager.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatRelease(animationEventManager.raiseHandUserUuid, userID);
                            // 解放が届いてから演説権を付与するため、少し待ってから付与する
                            base.StartCoroutine(nameof(Swap));
                            break;
                        }
                    }

                }
                else
                {
                    // No raiser is recorded, so the grant is sent immediately, with no release
                    // step or delay.
                    SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.SendGrantMic(uiRTLogNode.GetLogNodeData().character_uuid, true);
                }
            }
            else
            {
                var userID = UserInfoManager.Instance.UserInfo?.LoginInfo?.characterUuid ?? "";
                NetworkPlayerManager.Instance.SelfAvatar.RpcSend_LoudSpeakerVoiceChatRelease(uiRTLogNode.GetLogNodeData().character_uuid,userID);

            }
        }

        IEnumerator Swap()
        {
            // 解放処理が走るまで、少し待つ。
            yield return new WaitForSeconds(1.0f);
            // 指定した挙手者に演説権を付与する
            SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.SendGrantMic(uiRTLogNode.GetLogNodeData().character_uuid, true);
            yield break;
        }
    }
}
