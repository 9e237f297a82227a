/*
 * Carries out the individual gimmick actions for the bridge: each private method takes the gimmick
 * that fired and an action cluster, casts the cluster to its concrete action type, and applies it
 * to that action's receiver objects. Most methods ask NeedCast(gimmick) whether to hand the change
 * to a matching Send method or to apply it directly through a Set method. Some always go through a
 * Send method, whatever NeedCast says. Every Send call is passed a flag that is true only when the
 * gimmick's CastType is MASTER_ONLY.
 */
using UnityEngine;

namespace Delta.VtClient.Gimmick
{
	public partial class IW_BridgeGimmick : MonoBehaviour
	{
		/// <summary> 座標を動かす。</summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void AddPos(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			// The direct cast throws if the cluster is a different action type, so the null check
			// below only guards a null cluster; the same pattern repeats in the methods below.
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_AddPos addPos = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_AddPos)action;
			if (addPos == null)
				return;

			// レシーバーを回す
			foreach (GameObject receiver in addPos.GetReceiver())
			{
				// Receiver lists can hold destroyed or unassigned entries, which Unity compares
				// equal to null, so they are skipped rather than allowed to throw.
				if (receiver == null)
					continue;

				Transform tf = receiver.transform;

				// ワールドかローカルか
				if (addPos.isWorld_) 
				{
					// World mode adds the offset in world axes, so (0,1,0) always lifts the object
					// straight up regardless of its rotation.
					tf.position += addPos.addPosValue_;
				}
				else 
				{
					// Local mode moves along the object's own axes: with a receiver yawed 90
					// degrees, an offset of (1,0,0) moves it along its own right axis, not world
					// X. The three calls add up to one move because Translate does not change the
					// rotation used by the next call.
					tf.Translate(Vector3.right * addPos.addPosValue_.x);
					tf.Translate(Vector3.up * addPos.addPosValue_.y);
					tf.Translate(Vector3.forward * addPos.addPosValue_.z);
				}

				// キャスト設定
				SendAddPos(receiver, tf.position, gimmick, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
			}
		}

		/// <summary> 座標を回転させる。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void AddRotation(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_AddRotation addRotation = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_AddRotation)action;
			if (addRotation == null)
				return;

			// レシーバーを回す
			foreach (GameObject receiver in addRotation.GetReceiver())
			{
				if (receiver == null)
					continue;

				// Multiplying on the right applies the added Euler rotation in the object's own
				// space, so adding (0,90,0) turns it 90 degrees about its own up axis. The
				// resulting world Euler angles, each in 0 to 360, are what get sent.
				receiver.transform.rotation *= Quaternion.Euler(addRotation.addRotateValue_);

				// キャスト設定
				SendAddRotation(receiver, receiver.transform.rotation.eulerAngles, gimmick, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
			}
		}

		/// <summary> プレイヤーの強制位置変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void TeleportPlayerAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{ 
			// The player is first taken off any chair so the forced move is not held by the seated
			// state; the MoveManager instance check also covers a destroyed singleton.
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_TeleportPlayer teleportPlayer = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_TeleportPlayer)action;
			if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance) 
			{
				if (Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance.OnChair) 
				{
					Delta.Core.Utility.SingletonMonoBehaviour<Delta.Device.MoveManager>.Instance.OnChair = false;
				}
			}

			// 設定の取得方法を取得位置を指定しているか配列を指定しているかで分岐
			switch (teleportPlayer.settingType)
			{
				// TRANSFORM reads the target Transform's world pose at the moment the action runs,
				// so a moving target gives its current position; an unassigned target skips the
				// teleport. In both cases the pose is applied locally first and then sent.
				case IwSdk.Component.Gimmick.Action.IW_GimmickAction_TeleportPlayer.SettingType.TRANSFORM:
					{
						Transform target = teleportPlayer.transform_;
						if (!target)
							break;

						SetTransform(target.position, target.rotation.eulerAngles);
						SendTransform(target.position, target.rotation.eulerAngles);
						break;
					}
				// TRANSFORM_DIRECT uses the position and Euler rotation stored on the action
				// itself. Any other setting type falls out of the switch with only the chair flag
				// cleared.
				case IwSdk.Component.Gimmick.Action.IW_GimmickAction_TeleportPlayer.SettingType.TRANSFORM_DIRECT:
					{
						SetTransform(teleportPlayer.position_, teleportPlayer.rotation_);
						SendTransform(teleportPlayer.position_, teleportPlayer.rotation_);
						break;
					}
			}
		}

		/// <summary> アクティブ切り替え。 </summary>
		private void SetActiveAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetActive setActive = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetActive)action;
			if (setActive == null)
				return;

			// アクティブのリストを使ってレシーバーを回す
			if (setActive.ActiveList != null && setActive.ActiveList.Count > 0)
			{
				// ActiveList is paired with the receivers by index, and the loop stops at the
				// shorter of the two lists.
				uint integer = 0;
				for (; integer < setActive.ActiveList.Count; ++integer)
				{
					// Example: ActiveList {1, 0, -1} with receivers [A, B] sends true for A, skips
					// B because its entry is zero, then breaks at index 2 because there is no
					// third receiver.
					if (setActive.GetReceiver().Count <= integer)
						break;

					GameObject receiver = setActive.GetReceiver()[(int)integer];
					if (receiver != null)
					{
						// Entry values mean positive for active, negative for inactive and zero
						// for leave unchanged; only non-zero entries produce a send.
						if (setActive.ActiveList[(int)integer] != 0)
						{
							// アクティブを送る
							bool sendActive = setActive.ActiveList[(int)integer] > 0 ? true : false;

							// キャスト設定
							SendSetActive(receiver, setActive, sendActive, gimmick, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
						}
					}
				}
			}
			else
			{
				// アクティブを切り替える場合　反転させる
				foreach (GameObject receiver in setActive.GetReceiver())
				{
					if (receiver == null)
						continue;

					// With isRepeate_ each receiver is sent the opposite of its own activeSelf, so
					// a mix of active and inactive receivers each flips. Otherwise isEnable_ is
					// sent only to receivers whose activeSelf differs from it. activeSelf ignores
					// parent activity.
					if (setActive.isRepeate_)
					{
						// キャスト設定
						SendSetActive(receiver, setActive, (!receiver.activeSelf), gimmick, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
					}
					else
					{
						// 設定するアクティブが違っていたら
						if (setActive.isEnable_ != receiver.activeSelf)
						{
							// キャスト設定
							SendSetActive(receiver, setActive, setActive.isEnable_, gimmick, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
						}
					}
				}
			}
		}

		/// <summary> 動画操作 </summary>
		private void VideoPlayerControlAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_VideoPlayerControl actionControlVideo = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_VideoPlayerControl)action;
			if (actionControlVideo.ControlVideoPlayer == null)
				return;

			// 宣言
			IwSdk.Component.Gimmick.Gadget.IW_VideoPlayer controlVideo = actionControlVideo.ControlVideoPlayer;
			// Clip index choice: a negative CurrentPlayIndex becomes 0, and a PlayClipIdx of 0 or
			// more overrides it. For example, current -1 with PlayClipIdx -1 plays clip 0, and
			// PlayClipIdx 2 plays clip 2. The time passed is how far the current time is past the
			// action's StartTime.
			if (controlVideo != null)
			{
				// キャストは使わない
				if (!NeedCast(gimmick))
				{
					// 取得
					int currentPlayIndex = controlVideo.CurrentPlayIndex < 0 ? 0 : controlVideo.CurrentPlayIndex;
					if (actionControlVideo != null && actionControlVideo.PlayClipIdx >= 0)
					{
						currentPlayIndex = actionControlVideo.PlayClipIdx;
					}

					// ギミック実行
					SetVideoGimmick(
						controlVideo,
						actionControlVideo.ControlType,
						IWTime.CurrentTime - actionControlVideo.StartTime,
						currentPlayIndex,
						actionControlVideo.PlayVideoClip
					);
				}
				else // ギミック実行キャスト
				{
					// The send path passes the whole action, not the index and time computed
					// above, so those values are worked out only on the local path.
					if (controlVideo != null)
					{
						// 同期送信
						SendVideoData(controlVideo, actionControlVideo.ControlType, actionControlVideo, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
					}
				}
			}
		}

		/// <summary> アニメーション速度変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetAnimatorSpeedSetAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetAnimatorSpeed setSet = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetAnimatorSpeed)action;

			// The speed is sent or applied for every receiver as listed, without a null check
			// here.
			if (NeedCast(gimmick))
			{
				// レシーバーを回す
				foreach (GameObject receiver in setSet.GetReceiver())
				{
					// キャスト設定
					SendAnimatorSpeed(receiver, setSet.setSpeed_, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
				}
			}
			else
			{
				foreach (GameObject receiver in setSet.GetReceiver())
				{
					// アニメーションスピードを切り替えるだけ
					SetAnimatorSpeed(receiver, setSet.setSpeed_);
				}
			}
		}

		/// <summary> アニメーターIntパラメーター 変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetAnimatorParamInt(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{

			IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamInt paramInt = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamInt)action;
			if (paramInt == null)
				return;

			if (NeedCast(gimmick))
			{
				foreach (GameObject receiver in paramInt.GetReceiver())
				{
					if (receiver == null)
						continue;

					// On the send path the parameter is identified by its position in the
					// Animator's parameter array rather than by name, so it is searched for first.
					int parameterIndex = -1;
					Animator animator = receiver.GetComponent<Animator>();

					// 見つかるまで回す
					int i = 0;
					// A receiver without an Animator has no parameters to search, so it is skipped.
					if (animator == null)
						continue;
					// Both the name and the Int type must match, so a Float parameter with the
					// same name is not picked.
					for (; i < animator.parameters.Length; ++i)
					{
						AnimatorControllerParameter parameter = animator.parameters[i];
						if (parameter.name == paramInt.setParamName_ && parameter.type == AnimatorControllerParameterType.Int)
						{
							parameterIndex = i;
							break;
						}
					}

					// When no matching Int parameter exists the index stays -1 and nothing is sent
					// for that receiver.
					if (0 <= parameterIndex)
					{
						SendAnimatorParamInt(receiver, parameterIndex, paramInt.setParam_, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
					}
				}
			}
			else
			{
				// レシーバーを回す
				foreach (GameObject receiver in paramInt.GetReceiver())
				{
					if (receiver == null)
						continue;

					// アニメーター用コンポーネント
					Animator animatorCpt = receiver.GetComponent<Animator>();
					if (animatorCpt == null)
						return;

					// 指定のアニメーターパラメーターを変更
					animatorCpt.SetInteger(paramInt.setParamName_, paramInt.setParam_);
				}
			}
		}

		/// <summary> アニメーターfloatパラメーター 変更。 </summary> 
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetAnimatorParamFloat(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamFloat paramFloat = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamFloat)action;
			if (paramFloat == null)
				return;

			if (NeedCast(gimmick))
			{
				foreach (GameObject receiver in paramFloat.GetReceiver())
				{
					if (receiver == null)
						continue;

					// Same index lookup as the Int case, matching only parameters of type Float.
					int parameterIndex = -1;
					Animator animator = receiver.GetComponent<Animator>();
					if (animator == null)
						continue;

					for (int i = 0; i < animator.parameters.Length; ++i)
					{
						AnimatorControllerParameter parameter = animator.parameters[i];
						if (parameter.name == paramFloat.setParamName_ && parameter.type == AnimatorControllerParameterType.Float)
						{
							parameterIndex = i;
							break;
						}
					}

					if (0 <= parameterIndex)
					{
						SendAnimatorParamFloat(receiver, parameterIndex, paramFloat.setParam_, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
					}
				}
			}
			else
			{
				// レシーバー回す回す
				foreach (GameObject receiver in paramFloat.GetReceiver())
				{
					if (receiver == null)
						continue;

					Animator animatorCpt = receiver.GetComponent<Animator>();
					if (animatorCpt == null)
						return;

					// 指定のアニメーターパラメーターを変更
					animatorCpt.SetFloat(paramFloat.setParamName_, paramFloat.setParam_);
				}
			}
		}

		/// <summary> アニメーターboolパラメーター 変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetAnimatorParamBool(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamBool paramBool = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamBool)action;
			if (paramBool == null)
				return;

			foreach (GameObject receiver in paramBool.GetReceiver())
			{
				if (receiver == null)
					continue;

				int parameterIndex = -1;
				// The new value and the parameter index are worked out once, before the cast
				// decision, so both paths use the same value.
				bool setValue = false;

				Animator animatorCpt = receiver.GetComponent<Animator>();
				if (animatorCpt == null)
					continue;

				for (int i = 0; i < animatorCpt.parameters.Length; ++i)
				{
					AnimatorControllerParameter parameter = animatorCpt.parameters[i];
					if (parameter.name == paramBool.setParamName_ && parameter.type == AnimatorControllerParameterType.Bool)
					{
						parameterIndex = i;

						// With switching_ the value is the inverse of what the Animator currently
						// holds, for example true becomes false; otherwise the fixed setParam_ is
						// used.
						if (paramBool.switching_)
						{
							setValue = animatorCpt.GetBool(parameter.name) ? false : true;
						}
						else
						{
							setValue = paramBool.setParam_;
						}
						break;
					}
				}

				// Only the send path requires a found index; the local path passes the index as
				// found, including -1.
				if (NeedCast(gimmick))
				{
					if (0 <= parameterIndex)
					{
						// 直前のアニメーションパラメーターの値を反転して設定する
						SendAnimatorParamBool(receiver, parameterIndex, setValue, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
					}
				}
				else
				{
					// 指定のアニメーターパラメーターを変更
					AnimatorParamBoolSet(receiver, parameterIndex, setValue);
				}
			}
		}

		/// <summary> アニメータートリガーパラメーター 変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetAnimatorParamTrigger(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamTrigger paramTrigger = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_AnimatorParamTrigger)action;
			if (paramTrigger == null)
				return;

			if(NeedCast(gimmick))
			{
				// レシーバーを回す
				foreach (GameObject receiver in paramTrigger.GetReceiver())
				{
					if (receiver == null)
						continue;

					int parameterIndex = -1;
					// The send path also searches child objects for an Animator,
					// GetComponentInChildren checking the receiver itself first. The local path
					// below looks only on the receiver.
					Animator animator = receiver.GetComponentInChildren<Animator>();

					if (animator != null)
					{
						for (int i = 0; i < animator.parameters.Length; ++i)
						{
							AnimatorControllerParameter parameter = animator.parameters[i];
							if (parameter.name == paramTrigger.setParamName_ && parameter.type == AnimatorControllerParameterType.Trigger)
							{
								parameterIndex = i;
								break;
							}
						}
					}

					if (0 <= parameterIndex)
					{
						// A trigger is always sent as true, since a trigger only fires and has no
						// off value to carry.
						SendAnimatorParamTrigger(receiver, parameterIndex, true, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
					}
				}
			}
			else
			{
				// レシーバーを回す
				foreach (GameObject receiver in paramTrigger.GetReceiver())
				{
					if (receiver == null)
						continue;

					// アニメーター用コンポーネント
					Animator animatorCpt = receiver.GetComponent<Animator>();
					if (animatorCpt == null)
						return;

					// 指定のアニメーターパラメーターを変更
					animatorCpt.SetTrigger(paramTrigger.setParamName_);
				}
			}
		}

		/// <summary> パーティクルの再生・停止。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetParticlePlayAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetParticlePlay setParticle = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetParticlePlay)action;
			if (setParticle == null)
				return;

			// レシーバーを回す
			foreach (GameObject receiver in setParticle.GetReceiver())
			{
				// The play flag is sent or applied once per receiver.
				if (receiver == null)
					continue;

				// キャストのみ使用
				if (NeedCast(gimmick))
				{
					SendSetParticlePlay(receiver, setParticle.play_, gimmick, (gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY));
				}
				else
				{
					SetParticlePlay(setParticle.play_, receiver, 0, 0);
				}
			}
		}

		/// <summary> コンポーネントの有効・無効の切り替え。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetComponentActiveAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			// No NeedCast branch here: every non-null receiver goes through SendComponentActive
			// together with the whole action.
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetComponentActive setComponent = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetComponentActive)action;
			if (setComponent == null)
				return;

			// レシーバーを回す
			foreach (GameObject receiver in setComponent.GetReceiver())
			{
				if (receiver == null)
					continue;

				// キャスト設定
				SendComponentActive(receiver, setComponent, gimmick, (gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY));
			}
		}

		/// <summary> 撃つ。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetVelocity(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetVelocity setVel = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetVelocity)action;
			if (setVel == null)
				return;

			// The direction source is the configured target object only when isAnyTargetDir_ is
			// set and the object is assigned; otherwise each receiver is its own direction source.
			GameObject setDirTarget = setVel.isAnyTargetDir_ ? setVel.setDirTargetObject : null;

			// レシーバーを回す
			foreach (GameObject receiver in setVel.GetReceiver())
			{
				// GetVelocity is evaluated per receiver, so receivers facing different ways get
				// different vectors. The receiver's current position and the local player's entity
				// ID travel with it on both paths.
				if (receiver == null)
					continue;

				// 同期対象か調べる
				if (NeedCast(gimmick))
				{
					// 追加
					SendAddVelocity(
						receiver,
						GetVelocity(setVel, setDirTarget == null ? receiver : setDirTarget),
						receiver.transform.position,
						IWClient.Instance.PlayerEntityID,
						gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY
					);
				}
				else
				{
					// マルチプレイ判定
					SetVelocityData(receiver, GetVelocity(setVel, setDirTarget == null ? receiver : setDirTarget), receiver.transform.position, IWClient.Instance.PlayerEntityID);
				}
			}
		}

		/// <summary> 力を与える。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetForce(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetForce setVel = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetForce)action;
			if (setVel == null)
				return;

			// Same direction-source rule as SetVelocity, and the force vector comes from the same
			// GetVelocity helper, called with this force action.
			GameObject setDirTarget = setVel.isAnyTargetDir_ ? setVel.setDirTargetObject : null;

			// レシーバーを回す
			foreach (GameObject receiver in setVel.GetReceiver())
			{
				if (receiver == null)
					continue;

				// 同期対象か調べる
				if (NeedCast(gimmick))
				{
					// 追加
					SendSetForce(
						receiver,
						GetVelocity(setVel, setDirTarget == null ? receiver : setDirTarget),
						receiver.transform.position,
						IWClient.Instance.PlayerEntityID,
						gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY
					);
				}
				else
				{
					// マルチプレイ判定
					SetForceData(receiver, GetVelocity(setVel, setDirTarget == null ? receiver : setDirTarget), receiver.transform.position, IWClient.Instance.PlayerEntityID);
				}
			}
		}

		/// <summary> テキスト変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetTextAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetText setText = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetText)action;
			if (setText == null)
				return;

			// レシーバーを回す
			foreach (GameObject receiver in setText.GetReceiver())
			{
				if (receiver == null)
					continue;

				// A receiver qualifies if it has a TextMesh, a TextMeshPro text or a UI Text,
				// checked in that order. One match is enough, and receivers with none are skipped.
				// Text is always set through SendTextSet.
				bool validReceiver = false;
				if (receiver.GetComponent<TextMesh>() != null)
				{
					validReceiver = true;
				}
				else if (receiver.GetComponent<TMPro.TMP_Text>() != null)
				{
					validReceiver = true;
				}
				else if (receiver.GetComponent<UnityEngine.UI.Text>() != null)
				{
					validReceiver = true;
				}

				// 変更する
				if (validReceiver)
				{
					SendTextSet(receiver, setText, gimmick, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
				}
			}
		}

		/// <summary> 回す。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetAngularVelocity(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetAngularVelocity setAngular = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetAngularVelocity)action;
			if (setAngular == null)
				return;

			// The angular vector is scaled once for all receivers: data (0,1,0) with power 5 gives
			// (0,5,0). GetAngularVelocity then combines it with each receiver, using isAngularAdd,
			// and setAngularMax is passed along as the limit.
			Vector3 addObj = setAngular.setAnglerData * setAngular.setPower;
			if (NeedCast(gimmick))
			{
				// レシーバーを回す
				foreach (GameObject receiver in setAngular.GetReceiver())
				{
					if (receiver == null)
						continue;

					SetAngularVelocityData(
						receiver,
						GetAngularVelocity(addObj, receiver, setAngular.isAngularAdd),
						setAngular.setAngularMax,
						null
					);
				}
			}
			else
			{
				// レシーバーを回す
				foreach (GameObject receiver in setAngular.GetReceiver())
				{
					if (receiver == null)
						continue;

					SetAngularVelocityData(
						receiver,
						GetAngularVelocity(addObj, receiver, setAngular.isAngularAdd),
						setAngular.setAngularMax,
						null
					);
				}
			}
		}

		/// <summary> プロシージャコール。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetProcedureCallAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_ProcedureCall callAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_ProcedureCall)action;

			// レシーバーを回す
			foreach (GameObject receiver in callAction.GetReceiver())
			{
				if (receiver == null)
					continue;

				// ギミックスクリプト取得
				IwSdk.Component.Gimmick.IW_GimmickBase receiverGimmick = receiver.GetComponent<IwSdk.Component.Gimmick.IW_GimmickBase>();
				// Only receivers that carry an IW_GimmickBase can run a procedure call; each one
				// found runs ExecuteProcedureCallAction with the same call action, whatever
				// NeedCast reports.
				if (receiverGimmick == null)
					continue;

				ExecuteProcedureCallAction(receiverGimmick, callAction);
			}
		}

		/// <summary> ライトパラメータ変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetLightAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			// 宣言
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetLight setLight = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetLight)action;
			if (setLight == null)
				return;

			// レシーバーを回す
			foreach (GameObject receiver in setLight.GetReceiver())
			{
				if (receiver == null)
					continue;

				// キャスト設定
				if (NeedCast(gimmick))
				{
					// Each value is paired with its change flag, so the call also says which of
					// range, spot angle, intensity and colour to change.
					SendSetLight(
						receiver,
						setLight.changeRange_, setLight.range_,
						setLight.changeSpotAngle_, setLight.spotAngle_,
						setLight.changeIntensity_, setLight.intensity_,
						setLight.changeColor_, setLight.color_,
						gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY
					);
				}
				else
				{
					SetLight(
						receiver,
						setLight.changeRange_, setLight.range_,
						setLight.changeSpotAngle_, setLight.spotAngle_,
						setLight.changeIntensity_, setLight.intensity_,
						setLight.changeColor_, setLight.color_
					);
				}
			}
		}

		/// <summary> タイムライン実行。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void TimelineAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			// 宣言
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_Timeline timeline = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_Timeline)action;
			// Only the first receiver that has a PlayableDirector is used. Its
			// IW_GimmickSynchronize, which may be absent, is taken from that same receiver.
			UnityEngine.Playables.PlayableDirector playable = null;
			IwSdk.Component.Gimmick.IW_GimmickSynchronize gimmickSync = null;

			// レシーバーを回す
			foreach (GameObject receiver in timeline.GetReceiver())
			{
				if (receiver == null)
					continue;

				// PlayableDirecterを取得できたらOK
				UnityEngine.Playables.PlayableDirector playbledirecter = receiver.GetComponent<UnityEngine.Playables.PlayableDirector>();
				if (playbledirecter != null)
				{
					playable = playbledirecter;
					gimmickSync = receiver.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
					break;
				}
			}

			// Without a director nothing runs. After that, a director already recorded in
			// playables_ is refused when preventMultiplePlay is set, unless emergencyCall is set,
			// which bypasses the replay check.
			if (playable == null)
			{
				Debug.LogError("PlayableDirecter is null");
				return;
			}

			// 再生済みチェック
			if (!timeline.emergencyCall && this.playables_.ContainsKey(playable) && timeline.preventMultiplePlay == true)
			{
				Debug.LogError("既に再生済みです");
				return;
			}

			Debug.Log("タイムライン実行*********************");

			// The operation and the seconds value both come from the action, and OperateTimeline
			// receives the optional sync component found above.
			OperateTimeline(gimmick, playable, gimmickSync, timeline.GetTimelineOperation(), timeline.GetSecond());
		}

		/// <summary> マテリアル変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetMaterialAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetMaterial setMaterial = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetMaterial)action;
			if (setMaterial == null)
				return;

			// The material bank on the world's static object is required before any receiver is
			// touched, so a world without one changes no materials on either path.
			GameObject staticInWorld = GetStaticInWorld();
			if (staticInWorld == null)
				return;

			IwSdk.Component.Gimmick.World.IW_MaterialBank materialBank = staticInWorld.GetComponent<IwSdk.Component.Gimmick.World.IW_MaterialBank>();
			if (materialBank == null)
				return;

			// レシーバーを回す
			foreach (GameObject receiver in setMaterial.GetReceiver())
			{
				if (receiver == null)
					continue;

				// マテリアル取得
				if (NeedCast(gimmick))
				{
					SendSetMaterial(setMaterial, receiver, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
				}
				else
				{
					// The local path resolves the material from the bank by bankIndex_, while the
					// send path passes the action itself.
					SetRenderMaterial(receiver, materialBank.GetMaterial(setMaterial.bankIndex_));
				}
			}
		}

		/// <summary> ポストプロセス操作。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void PostProcessAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action) 
		{
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_PostProcess processAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_PostProcess)action;

			// 宣言
			UnityEngine.Rendering.PostProcessing.PostProcessVolume setVolume = null;
			// As with timelines, only the first receiver holding a PostProcessVolume is used.
			IwSdk.Component.Gimmick.IW_GimmickSynchronize setSync = null;

			// レシーバーを回す
			foreach (GameObject receiver in processAction.GetReceiver()) 
			{
				if (receiver == null)
					continue;

				// ポストプロセスを取得できたらOK
				UnityEngine.Rendering.PostProcessing.PostProcessVolume post = receiver.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
				if (post != null)
				{
					setVolume = post;
					setSync = receiver.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
					break;
				}
			}

			// Unlike the timeline case, the volume's receiver must also carry an
			// IW_GimmickSynchronize; if either is missing a warning is logged and nothing runs.
			if(setVolume == null || setSync == null)
			{
				Debug.LogWarning("PostProcessVolume is null");
				return;
			}

			// ポストプロセスモードに応じた処理を行う
			OperatePostProcess(gimmick, setVolume, setSync, processAction);
		}

		/// <summary> カメラ変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SwitchCameraAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			// 宣言
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SwitchCamera switchCamera = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SwitchCamera)action;

			if(NeedCast(gimmick))
			{
				ActiveGimmickCamera(switchCamera, switchCamera.current);
			}
			else
			{
				ActiveGimmickCamera(switchCamera, switchCamera.current);
			}

			return;
		}
		
		/// <summary> ターゲットテクスチャカメラのレンダリングを切り替える。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void TargetTextureCameraActiveAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			// The cameras list and the active flag are taken from the action and either sent
			// together with it or applied directly.
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_TargetTextureCameraActive cameraActive = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_TargetTextureCameraActive)action;

			// キャスト送信
			if (NeedCast(gimmick))
			{
				SendTargetTextureCamera(cameraActive.cameras, cameraActive.active, cameraActive, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
			}
			else
			{
				ActiveTargetTextureCamera(cameraActive.cameras, cameraActive.active, cameraActive);
			}
		}

		/// <summary> チャットピックアップ情報1。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetChatPickupInfo(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			// This action uses no receivers: it is sent with the gimmick's own GameObject, the
			// chat assignment and scale rate from the action, and the MASTER_ONLY flag, whatever
			// NeedCast reports.
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_ChatPickupInfo callAction = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_ChatPickupInfo)action;

			// キャスト送信
			SendPickupChatInfo(gimmick.gameObject, callAction.chatAssign_, callAction.scaleRate_, gimmick.CastType == IwSdk.Common.Constant.IW_CastType.MASTER_ONLY);
		}

		/// <summary> 生ビデオURLリクエスト。</summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SetURLAction(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			// 宣言
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetURL archiveURL = action as IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetURL;
			// The as cast yields null for a non-URL cluster instead of throwing, and the streaming
			// gadget is then null as well.
			IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS obsStreaming = (archiveURL == null) ? null : archiveURL.gmkOBS_;

			// ギミック実行キャスト
			if (NeedCast(gimmick))
			{
				// 同期送信
				SendSetURL(archiveURL, archiveURL.sendURL_);
			}
			else
			{
				// 生URLの受信処理
				SetURL(obsStreaming, archiveURL.sendURL_);
			}

			return;
		}

		/// <summary> アバターのセルフィーカメラ変更。 </summary>
		/// <param name="gimmick"></param>
		/// <param name="action"></param>
		private void SelfieCamera(IwSdk.Component.Gimmick.IW_GimmickBase gimmick, IwSdk.Component.Gimmick.IW_GimmickActionCluster action)
		{
			// セルフィーカメラアクションをゲット
			IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetSelfieCamera msg = (IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetSelfieCamera)action;

			// ギミック実行キャスト
			if (NeedCast(gimmick))
			{
				// The cast path sends the whole action. The local path applies it under this
				// user's character uuid.
				SelfieCameraSend(msg);
			}
			else
			{
				// The camera choice, the bone to attach to, the bone to look at and the offset all
				// come from the action, which is also passed through whole.
				SetAvatarSelfieCamera(msg.actSelfieCamera_, Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, msg.actAttachAvatarBone_, msg.actLockAtAvatarBone_, msg.actCameraOffset_, msg);
			}

			return;
		}
	}
}
