/*
 * Defines a MonoBehaviour for one gimmick trigger that keeps an ordered list of action
 * GameObjects, each expected to carry an IW_GimmickActionCluster. When Unity resets the component,
 * OnReset works out the trigger type from the concrete subclass, destroys any child action
 * objects, empties the list and records the parent bundle, if there is one. MakeActionCluster then
 * builds child action objects for a chosen action type and appends them to that same list. The
 * lookup and check methods walk the list and skip null entries and objects without the action
 * component. GetBelongGimmick and FindGimmickBaseAttached walk up the hierarchy to find the owning
 * IW_GimmickBase.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick
{
	/// <summary>
	/// ギミックのトリガー
	/// </summary>
	public class IW_GimmickTriggerCluster : MonoBehaviour
	{
		/// <summary>
		/// Written by OnReset from ConvertToType, so it matches the concrete trigger subclass after
		/// a reset; GetTriggerType returns it unless a subclass overrides that method.
		/// </summary>
		[SerializeField]
		public IW_GimmickTriggerType trigger_;
		[SerializeField]
		private List<GameObject> action_ = new List<GameObject>();
		[SerializeField]
		private GameObject triggerRoot_ = null;
		/// <summary>
		/// Unity does not serialize a protected field without SerializeField, so this holds 0 on an
		/// instance until OnReset (or a subclass) assigns it.
		/// </summary>
		protected int triggerRootInstanceId_ = 0;
		/// <summary>
		/// Serialized but hidden from the inspector; it stays 0 until OnReset writes 1.
		/// </summary>
		[SerializeField, HideInInspector]
		private int triggerVersion_ = 0;

		//trueで当たり判定実行マーク
		private bool markColliderExecute_ = false;

		/// <summary>
		/// Returns the live list rather than a copy, so callers that add or remove entries change
		/// this trigger's actions directly; MakeActionCluster relies on this.
		/// </summary>
		public List<GameObject> GetActionList()
		{
			return action_;
		}

		/// <summary>
		/// 所属するTriggerRootを取得
		/// </summary>
		public GameObject TriggerRoot
		{
			get { return triggerRoot_; }
		}

		/// <summary>
		/// 所属するTriggerRootのID
		/// </summary>
		public int TriggerRootInstanceId
		{
			get { return triggerRootInstanceId_; }
		}

		public int TriggerVersion
		{
			get { return triggerVersion_; }
		}

		/// <summary>
		/// A plain flag with no logic in this class; it is not serialized, so it starts false on
		/// each loaded instance.
		/// </summary>
		public bool MarkColliderExecute
		{
			get { return markColliderExecute_; }
			set { markColliderExecute_ = value; }
		}

		/// <summary>
		/// Keeps list order and yields at most one component per entry, so the result can be
		/// shorter than action_; for example [A with cluster, null, B without cluster] gives [A's
		/// cluster].
		/// </summary>
		public List<IW_GimmickActionCluster> GetActionListComponent()
		{
			List<IW_GimmickActionCluster> list = new List<IW_GimmickActionCluster>();

			foreach (var child in action_)
			{
				if (child != null
					&& child.TryGetComponent(out IW_GimmickActionCluster component))
				{
					list.Add(component);
				}
			}
			return list;
		}

		/// <summary>
		/// No null or duplicate check; the object is not reparented or created, only referenced.
		/// </summary>
		public void AddAction(GameObject obj)
		{
			action_.Add(obj);
		}

		/// <summary>
		/// Only forgets the references; unlike OnReset, it destroys no child objects.
		/// </summary>
		public void ResetAction()
		{
			action_.Clear();
		}
		/// <summary>
		/// Only subclasses can set this, and this class never does, so it stays false unless a
		/// subclass changes it.
		/// </summary>
		public bool NeedExtraReceiver { get; protected set; }
		/// <summary>
		/// Returns every matching action in list order, or an empty list when none match.
		/// </summary>
		public List<IW_GimmickActionCluster> FindAction(IW_GimmickActionType type)
		{
			var list = new List<IW_GimmickActionCluster>();
			foreach (var child in action_)
			{
				if (child != null
					&& child.TryGetComponent(out IW_GimmickActionCluster component)
					&& type == component.GetActionType())
				{
					list.Add(component);
				}
			}
			return list;
		}

		/// <summary>
		/// Same filter as FindAction but stops at the first match in list order; returns null when
		/// nothing matches.
		/// </summary>
		public IW_GimmickActionCluster FindActionFirst(IW_GimmickActionType type)
		{
			foreach (var child in action_)
			{
				if (child != null
					&& child.TryGetComponent(out IW_GimmickActionCluster component)
					&& type == component.GetActionType())
				{
					return component;
				}
			}

			return null;
		}

		public virtual IW_GimmickTriggerType GetTriggerType()
		{
			return trigger_;
		}

		/// <summary>
		/// Defaults to false; subclasses override it to report late judgement.
		/// </summary>
		public virtual bool IsLateJudge()
		{
			return false;
		}

		/// <summary>
		/// Unity calls Reset in the editor when the component is added or reset from the inspector;
		/// forwarding to the virtual OnReset lets subclasses extend the reset.
		/// </summary>
		protected void Reset()
		{
			OnReset();
		}

		protected virtual void OnReset()
		{
			triggerVersion_ = 1;
			// Pattern-matches the runtime subclass, so a class not listed in ConvertToType gets
			// None.
			trigger_ = ConvertToType(this);
			//子のアクションを削除.
			for (int i = this.transform.childCount - 1; i >= 0; --i)
			{
				Transform child = this.transform.GetChild(i);
				// Only children carrying an action cluster are destroyed; other children survive
				// the reset.
				if (child.gameObject.TryGetComponent(out IW_GimmickActionCluster _))
				{
					GameObject.DestroyImmediate(child.gameObject);
				}
			}
			// Cleared after the destruction so the list holds no references to objects that were
			// just destroyed.
			action_.Clear();

			//TriggerRootの探索
			triggerRoot_ = null;
			triggerRootInstanceId_ = 0;
			// Only the immediate parent is checked; a bundle higher up the hierarchy is not found,
			// and both fields then stay null and 0.
			if (this.gameObject.transform.parent != null)
			{
				GameObject parentObj = this.gameObject.transform.parent.gameObject;
				if (parentObj.TryGetComponent(out IW_GimmickTriggerBundle _))
				{
					triggerRoot_ = parentObj;
					triggerRootInstanceId_ = triggerRoot_.GetInstanceID();
				}
			}
		}

		/// <summary>
		/// Delegates to each action's ErrorCheck, which appends to the caller's shared list;
		/// entries that are null or lack the component add nothing.
		/// </summary>
		public void ActionErrorCheck(List<string> errorList)
		{
			//エラーチェック
			foreach (var action in action_)
			{
				if (action == null)
					continue;

				var act = action.GetComponent<IW_GimmickActionCluster>();
				if (act != null)
				{
					act.ErrorCheck(errorList);
				}
			}
		}

		/// <summary>
		/// Same walk as ActionErrorCheck, but collects warnings through each action's WarningCheck.
		/// </summary>
		public void ActionWarningCheck(List<string> warningList)
		{
			foreach (var action in action_)
			{
				if (action == null)
					continue;

				var act = action.GetComponent<IW_GimmickActionCluster>();
				if (act != null)
				{
					act.WarningCheck(warningList);
				}
			}
		}

		/// <summary>
		/// Does nothing by default; subclasses that override it receive the current value by
		/// reference and can update it.
		/// </summary>
		public virtual void AddExtraReceiver(ref ulong current) { }

		/// <summary>
		/// Behaves exactly like AddAction, with no null or duplicate check.
		/// </summary>
		public void SetTriggerAction(GameObject add_)
		{
			action_.Add(add_);
		}

		/// <summary>
		/// Creates a child GameObject, attaches the action component that matches makeType, resets
		/// its local transform and appends the object to action_, then returns the component.
		/// </summary>
		public IW_GimmickActionCluster MakeActionCluster(IW_GimmickActionType makeType, bool isEditor = false)
		{
			GameObject obj = null;
			//テンプレートの作成
			try
			{
				// In the editor path, if Resources.Load finds nothing, Instantiate throws; the
				// empty catch swallows it and leaves obj null for the fallback below.
				obj = isEditor ?
					GameObject.Instantiate(Resources.Load<GameObject>("IW_EmptyGameObject")) : new GameObject("IW_GimmickActionCluster");
			}
			catch { }
			if (obj == null)
			{
				Debug.LogWarning("IW_EmptyGameObject is missing");
				obj = new GameObject("IW_GimmickActionCluster");
			}

			// The name is forced whether the object came from the prefab (which Instantiate names
			// with a clone suffix) or from new GameObject.
			obj.name = "IW_GimmickActionCluster";
			// Parenting to this trigger is what lets OnReset later find and destroy the object as
			// a child action.
			obj.transform.parent = this.gameObject.transform;

			//実装
			IW_GimmickActionCluster cluster = null;
			// Each listed enum value maps to one concrete action class; any value not listed falls
			// to the default and gets IW_GimmickAction_None, so cluster is never null after the
			// switch.
			switch (makeType)
			{
				case IW_GimmickActionType.SetColor:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetColor>();
					break;
				case IW_GimmickActionType.Pickup:
					cluster = obj.AddComponent<Action.IW_GimmickAction_Pickup>();
					break;
				case IW_GimmickActionType.SetRotate:
					cluster = obj.AddComponent<Action.IW_GimmickAction_Rotate>();
					break;
				case IW_GimmickActionType.SetPos:
					cluster = obj.AddComponent<Action.IW_GimmickAction_Pos>();
					break;
				case IW_GimmickActionType.SetSlide:
					cluster = obj.AddComponent<Action.IW_GimmickAction_Slide>();
					break;
				case IW_GimmickActionType.ChangeSound:
					cluster = obj.AddComponent<Action.IW_GimmickAction_AudioChange>();
					break;
				case IW_GimmickActionType.ChairSit:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ChairStation>();
					break;
				case IW_GimmickActionType.WorldChange:
					cluster = obj.AddComponent<Action.IW_GimmickAction_WorldChange>();
					break;
				case IW_GimmickActionType.BuyContent:
					cluster = obj.AddComponent<Action.IW_GimmickAction_BuyContent>();
					break;
				case IW_GimmickActionType.TryOnAvatar:
					cluster = obj.AddComponent<Action.IW_GimmickAction_TryOnAvatar>();
					break;
				case IW_GimmickActionType.AddPos:
					cluster = obj.AddComponent<Action.IW_GimmickAction_AddPos>();
					break;
				case IW_GimmickActionType.AddRotation:
					cluster = obj.AddComponent<Action.IW_GimmickAction_AddRotation>();
					break;
				case IW_GimmickActionType.VideoPlayer:
					cluster = obj.AddComponent<Action.IW_GimmickAction_VideoPlayerControl>();
					break;
				case IW_GimmickActionType.SetAnimatorSpeed:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetAnimatorSpeed>();
					break;
				case IW_GimmickActionType.SetAnimatorParameterInt:
					cluster = obj.AddComponent<Action.IW_GimmickAction_AnimatorParamInt>();
					break;
				case IW_GimmickActionType.SetAnimatorParameterFloat:
					cluster = obj.AddComponent<Action.IW_GimmickAction_AnimatorParamFloat>();
					break;
				case IW_GimmickActionType.SetAnimatorParameterBool:
					cluster = obj.AddComponent<Action.IW_GimmickAction_AnimatorParamBool>();
					break;
				case IW_GimmickActionType.SetAnimatorParameterTrigger:
					cluster = obj.AddComponent<Action.IW_GimmickAction_AnimatorParamTrigger>();
					break;
				case IW_GimmickActionType.CreateObject:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ObjectCreate>();
					break;
				case IW_GimmickActionType.DestroyObject:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ObjectDestroy>();
					break;
				case IW_GimmickActionType.SetVelocity:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetVelocity>();
					break;
				case IW_GimmickActionType.SetForce:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetForce>();
					break;
				case IW_GimmickActionType.SetAngularVelocity:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetAngularVelocity>();
					break;
				case IW_GimmickActionType.ProcedureCall:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ProcedureCall>();
					break;
				case IW_GimmickActionType.Timeline:
					cluster = obj.AddComponent<Action.IW_GimmickAction_Timeline>();
					break;
				case IW_GimmickActionType.PostProcess:
					cluster = obj.AddComponent<Action.IW_GimmickAction_PostProcess>();
					break;
				case IW_GimmickActionType.SwitchCamera:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SwitchCamera>();
					break;
				case IW_GimmickActionType.TargetTextureCameraActive:
					cluster = obj.AddComponent<Action.IW_GimmickAction_TargetTextureCameraActive>();
					break;
				case IW_GimmickActionType.SelfieCamera:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetSelfieCamera>();
					break;
				case IW_GimmickActionType.SetURL:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetURL>();
					break;
				case IW_GimmickActionType.HousingGimmick:
					cluster = obj.AddComponent<Action.IW_GimmickAction_HousingGimmick>();
					break;
				case IW_GimmickActionType.OnTimer:
					cluster = obj.AddComponent<Action.IW_GimmickAction_OnTimer>();
					break;
				case IW_GimmickActionType.LocalNotify:
					cluster = obj.AddComponent<Action.IW_GimmickAction_LocalNotify>();
					break;
				case IW_GimmickActionType.ScheduleOffset:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ScheduleOffset>();
					break;
				case IW_GimmickActionType.RoomDoor:
					cluster = obj.AddComponent<Action.IW_GimmickAction_RoomDoor>();
					break;
				case IW_GimmickActionType.RoomPresent:
					cluster = obj.AddComponent<Action.IW_GimmickAction_RoomPresent>();
					break;
				case IW_GimmickActionType.ValueStore:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ValueStore>();
					break;
				case IW_GimmickActionType.FadeColor:
					cluster = obj.AddComponent<Action.IW_GimmickAction_FadeColor>();
					break;
				case IW_GimmickActionType.HousingInterior:
					cluster = obj.AddComponent<Action.IW_GimmickAction_HousingInterior>();
					break;
				case IW_GimmickActionType.PDFDisplay:
					cluster = obj.AddComponent<Action.IW_GimmickAction_PDFDisplay>();
					break;
				case IW_GimmickActionType.SetTexture:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetTexture>();
					break;
				case IW_GimmickActionType.FlagStore:
					cluster = obj.AddComponent<Action.IW_GimmickAction_FlagStore>();
					break;
				case IW_GimmickActionType.WebPageDisplay:
					cluster = obj.AddComponent<Action.IW_GimmickAction_WebPageDisplay>();
					break;
				case IW_GimmickActionType.LieBed:
					cluster = obj.AddComponent<Action.IW_GimmickAction_LieBed>();
					break;
				case IW_GimmickActionType.SetBuff:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetBuff>();
					break;
				case IW_GimmickActionType.RendererVisibility:
					cluster = obj.AddComponent<Action.IW_GimmickAction_RendererVisibility>();
					break;
				case IW_GimmickActionType.WebVideoPlayer:
					cluster = obj.AddComponent<Action.IW_GimmickAction_WebVideoPlayer>();
					break;
				case IW_GimmickActionType.LiveVideoPlayer:
					cluster = obj.AddComponent<Action.IW_GimmickAction_LiveVideoPlayer>();
					break;
				case IW_GimmickActionType.SendLogKey:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SendLogKey>();
					break;
				case IW_GimmickActionType.ImageFullScreenView:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ImageFullScreenView>();
					break;
				case IW_GimmickActionType.PDFFullScreenView:
					cluster = obj.AddComponent<Action.IW_GimmickAction_PDFFullScreenView>();
					break;
				case IW_GimmickActionType.VideoFullScreenView:
					cluster = obj.AddComponent<Action.IW_GimmickAction_VideoFullScreenView>();
					break;
				case IW_GimmickActionType.Payment:
					cluster = obj.AddComponent<Action.IW_GimmickAction_Payment>();
					break;
				case IW_GimmickActionType.SaveDataUpdate:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SaveDataUpdate>();
					break;
				case IW_GimmickActionType.SaveDataRanking:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SaveDataRanking>();
					break;
				case IW_GimmickActionType.TargetAvatarCamera:
					cluster = obj.AddComponent<Action.IW_GimmickAction_TargetAvatarCamera>();
					break;
				case IW_GimmickActionType.InquiryServer:
					cluster = obj.AddComponent<Action.IW_GimmickAction_InquiryServer>();
					break;
				case IW_GimmickActionType.SetTransform:
					cluster = obj.AddComponent<Action.IW_GimmickAction_SetTransform>();
					break;
				case IW_GimmickActionType.ActivateObjectBundle:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ActivateObjectBundle>();
					break;
				case IW_GimmickActionType.PlayerAction:
					cluster = obj.AddComponent<Action.IW_GimmickAction_PlayerAction>();
					break;
				case IW_GimmickActionType.OperateParticle:
					cluster = obj.AddComponent<Action.IW_GimmickAction_OperateParticle>();
					break;
				case IW_GimmickActionType.WebRequest:
					cluster = obj.AddComponent<Action.IW_GimmickAction_WebRequest>();
					break;
				case IW_GimmickActionType.ActionControl:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ActionControl>();
					break;
				case IW_GimmickActionType.CancelActionControl:
					cluster = obj.AddComponent<Action.IW_GimmickAction_CancelActionControl>();
					break;
				case IW_GimmickActionType.ClientScreen:
					cluster = obj.AddComponent<Action.IW_GimmickAction_ClientScreen>();
					break;
				case IW_GimmickActionType.TriggerInteract:
					cluster = obj.AddComponent<Action.IW_GimmickAction_TriggerInteract>();
					break;
				case IW_GimmickActionType.MoveTransform:
					cluster = obj.AddComponent<Action.IW_GimmickAction_MoveTransform>();
					break;
				case IW_GimmickActionType.CallDialogue:
					cluster = obj.AddComponent<Action.IW_GimmickAction_CallDialogue>();
					break;
				default:
					cluster = obj.AddComponent<Action.IW_GimmickAction_None>();
					break;
			}
			//手続き
			cluster.transform.localPosition = Vector3.zero;
			cluster.transform.localRotation = Quaternion.identity;
			cluster.transform.localScale = Vector3.one;

			// The GameObject itself, not the component, is appended, in line with how the rest of
			// the class stores actions.
			var actions = GetActionList();
			actions.Add(obj);

			return cluster;
		}

		/// <summary>
		/// Finds the IW_GimmickBase that owns this trigger; returns null when there is no parent or
		/// no match.
		/// </summary>
		public IW_GimmickBase GetBelongGimmick()
		{
			var parent_ = this.gameObject.transform.parent;
			if (parent_ == null)
			{
				return null;
			}
			// For a Gimmick, then Bundle, then Trigger hierarchy, the grandparent may hold several
			// IW_GimmickBase components, so the one whose TriggerRoot is this bundle is chosen.
			if (parent_.gameObject.TryGetComponent(out IW_GimmickTriggerBundle _))
			{
				//Bundleを見つけたら、さらに2つ上に進む
				var grandParent_ = parent_.parent;
				if (grandParent_ == null)
				{
					return null;
				}
				//グランドペアレントから、componentを取得
				var components = grandParent_.gameObject.GetComponents<IW_GimmickBase>();
				for (int i = 0; i < components.Length; ++i)
				{
					if (components[i].TriggerRoot != null && components[i].TriggerRoot == parent_.gameObject)
					{
						return components[i];
					}
				}
				return null;
			}
			else
			{
				// Without a bundle, the trigger is assumed to sit directly under the gimmick, and
				// the parent's first IW_GimmickBase is returned, or null.
				return parent_.gameObject.GetComponent<IW_GimmickBase>();
			}
		}

		/// <summary>
		/// Starts at the parent, not at thisTrans itself, and returns the nearest ancestor
		/// GameObject with an IW_GimmickBase; returns null when no ancestor has one. A null
		/// thisTrans would throw on the first line.
		/// </summary>
		public static GameObject FindGimmickBaseAttached(Transform thisTrans)
		{
			var parent_ = thisTrans.parent;
			while (parent_ != null)
			{
				// Only one component is needed to decide, so GetComponent is enough here even
				// though several may exist.
				var components = parent_.gameObject.GetComponent<IW_GimmickBase>();
				if (components == null)
				{
					//ないなら次へ
					if (parent_.parent == null)
					{
						//最後まで見たけど無かった
						return null;
					}
					else
					{
						parent_ = parent_.parent;
					}
				}
				else
				{
					return parent_.gameObject;
				}
			}

			return null;
		}

		/// <summary>
		/// Maps the runtime trigger subclass to its enum value with type patterns; a null obj or an
		/// unlisted subclass yields None. If one listed class derives from another, the earlier
		/// case wins, so case order matters.
		/// </summary>
		public static IW_GimmickTriggerType ConvertToType(IW_GimmickTriggerCluster obj)
		{
			IW_GimmickTriggerType res = IW_GimmickTriggerType.None;
			switch (obj)
			{
				case Trigger.IW_GimmickTrigger_OnInteract: res = IW_GimmickTriggerType.OnInteract; break;
				case Trigger.IW_GimmickTrigger_OnEnterCollider: res = IW_GimmickTriggerType.OnEnterCollider; break;
				case Trigger.IW_GimmickTrigger_OnTimer: res = IW_GimmickTriggerType.OnTimer; break;
				case Trigger.IW_GimmickTrigger_OnColliderEnterAvatar: res = IW_GimmickTriggerType.OnEnterColliderAvatar; break;
				case Trigger.IW_GimmickTrigger_OnPickUp: res = IW_GimmickTriggerType.OnPickUp; break;
				case Trigger.IW_GimmickTrigger_OnDropOff: res = IW_GimmickTriggerType.OnDropOff; break;
				case Trigger.IW_GimmickTrigger_OnExitCollider: res = IW_GimmickTriggerType.OnExitCollider; break;
				case Trigger.IW_GimmickTrigger_OnExitColliderAvatar: res = IW_GimmickTriggerType.OnExitColliderAvatar; break;
				case Trigger.IW_GimmickTrigger_OnKeyUp: res = IW_GimmickTriggerType.OnKeyUp; break;
				case Trigger.IW_GimmickTrigger_OnKeyDown: res = IW_GimmickTriggerType.OnKeyDown; break;
				case Trigger.IW_GimmickTrigger_OnSchedule: res = IW_GimmickTriggerType.OnSchedule; break;
				case Trigger.IW_GimmickTrigger_OnValue: res = IW_GimmickTriggerType.OnValue; break;
				case Trigger.IW_GimmickTrigger_OnGimmickEnable: res = IW_GimmickTriggerType.OnGimmickEnable; break;
				case Trigger.IW_GimmickTrigger_OnAuto: res = IW_GimmickTriggerType.OnAuto; break;
				case Trigger.IW_GimmickTrigger_OnCameraFrustum: res = IW_GimmickTriggerType.OnCameraFrustum; break;
				case Trigger.IW_GimmickTrigger_OnCreate: res = IW_GimmickTriggerType.OnCreate; break;
			}
			return res;
		}
	}

}
