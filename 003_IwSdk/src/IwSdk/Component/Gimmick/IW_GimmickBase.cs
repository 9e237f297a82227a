/*
 * Holds a gimmick's trigger-cluster objects, each of which carries action objects, and passes
 * Unity physics and lifecycle events to hooks supplied through static setters. Collision and
 * trigger callbacks check each trigger cluster's type and the hit object's layer. They then call
 * the shared collision hook and store its answer in the cluster's MarkColliderExecute flag. Enter
 * overwrites that flag, Stay skips clusters where it is set, and Exit clears it on exit-type
 * clusters. Lookup helpers walk the trigger list and the action lists beneath it by type, index or
 * key. Editor-time code rebuilds the trigger parent on Reset, and BuildSynchronize with
 * AddHolderSynchronize attaches synchronization components to action receivers and numbers them
 * from a shared counter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using IwSdk.Common.Constant;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Common;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Fields marked SerializeField are set in the Inspector. The static delegates are shared by
    /// every instance and stay null until the matching Set method runs. Each caller in this class
    /// then either skips the call or returns a default.
    /// </summary>
    public class IW_GimmickBase : MonoBehaviour
    {
        /// <summary>
        /// Record of one synchronization holder as AddHolderSynchronize captures it: its UUID,
        /// TotalByte, object name and tag, its ActionTypes and EachByte lists copied to arrays, and
        /// its InitX, InitY and InitZ values.
        /// </summary>
        [Serializable]
        public class ReceiverSize
        {
            public ulong                       uuid;
            public int                         size;
            public string                      objectName;
            public string                      tag;
            public IW_GimmickActionType[]      eachType;
            public int[]                       eachSize;

            public int     initX;
            public int     initY;
            public int     initZ;

            /// <summary>
            /// Stores the arguments as given. Arrays are kept by reference, which is why
            /// AddHolderSynchronize passes fresh ToArray copies.
            /// </summary>
            public ReceiverSize(ulong id, int sz, string nm, string tg, IW_GimmickActionType[] actions, int[] bytes, int x, int y, int z)
            {
                uuid     = id;
                size     = sz;
                objectName = nm;
                tag      = tg;
                eachType = actions;
                eachSize = bytes;

                initX = x;
                initY = y;
                initZ = z;
            }
        }

        /// <summary>
        /// Wrapper around a list of ReceiverSize records. AddHolderSynchronize calls Add on the
        /// inner list whenever a wrapper is passed, so the caller must create that list first.
        /// </summary>
        [Serializable]
        public class ReceiverSizeList
        {
            public List<ReceiverSize>      ReceiverSize;
        }

        /// <summary>
        /// Identifier exposed through UUID. It starts at 0 and changes only through the setter.
        /// </summary>
        private ulong			            uuid_       = 0;
        /// <summary>
        /// Returned as is by AdditionalAuths, so a caller that edits the returned list edits this
        /// component's serialized data.
        /// </summary>
        [SerializeField]
        private List<string>                additionalAuths = new List<string>();
        /// <summary>
        /// Areas configured for this gimmick. IsEnableSelectableArea treats a null or empty list as
        /// no restriction.
        /// </summary>
        [SerializeField]
        private List<IW_GimmickSelectableArea> selectableArea = new List<IW_GimmickSelectableArea>();
        /// <summary>
        /// Areas the gimmick is currently inside, kept by RegistInSelectableArea and
        /// UnregistInSelectableArea. It is not serialized, so it starts empty each time the
        /// component loads.
        /// </summary>
        private List<IW_GimmickSelectableArea> selectableAreaEntering = new List<IW_GimmickSelectableArea>();
        [SerializeField] private string     actionControlTag = "";
        [SerializeField]
        private List<LaunthParameter>       launchParameter_ = new List<LaunthParameter>();
        /// <summary>
        /// GameObjects that each carry an IW_GimmickTriggerCluster. An entry's position here is its
        /// trigger index in GetGimmickActionListIdx, GetGimmickTrigger and GetGimmickAction.
        /// Entries may be null or lack the component, and most walkers skip those.
        /// </summary>
        [SerializeField]
        private List<GameObject>            gimmickTrigger_ = new List<GameObject>();
        private bool                        setWorld_ = false;                      // Gimmick is on Current World
        /// <summary>
        /// Colliders that OnUpdateExec tests against this object's BoxCollider. Both lists are
        /// cleared at the end of each check that reaches them.
        /// </summary>
        private List<Collider>              enter_trigger_ = new List<Collider>();
        private List<Collider>              exit_trigger_ = new List<Collider>();

        public ulong UUID
        {
            get { return uuid_; }
            set { uuid_ = value; }
        }

        public bool IsSetWorld
        {
            get { return setWorld_; }
            set { setWorld_ = value; }
        }

        /// <summary>
        /// One named Inspector parameter with a slot for each value kind. SearchLaunchParameter
        /// matches on paramName_.
        /// </summary>
        [Serializable]
        public class LaunthParameter
        {
            [SerializeField] public int intParam_ = 0;
            [SerializeField] public float floatParam_ = 0.0f;
            [SerializeField] public string stringParam_ = "";
            [SerializeField] public GameObject objectParam_ = null;
            [SerializeField] public string paramName_ = "";
        }

        /// <summary>
        /// Collision notification. Its bool result decides whether a trigger cluster's
        /// MarkColliderExecute is set on enter and stay.
        /// </summary>
        public delegate bool OnCollisionDelegate(IW_GimmickBase rThis, IW_GimmickTriggerType trigger);
        public delegate void OnTimerDelegate(IW_GimmickBase rThis, IW_GimmickTrigger_OnTimer timerTrigger);
        public delegate double ServerTimerDelegate();
        public delegate void ExternalExecutionDelegate(IW_GimmickBase rThis, IW_GimmickTriggerType trigger);
        public delegate void ExternalExecutionActionDelegate(IW_GimmickBase rThis, IW_GimmickActionCluster[] rActionArray);
        /// <summary>
        /// The ref int lets the delegate replace the dropdown value. CallUISupport_DropDownValue
        /// reports whether it ran.
        /// </summary>
        public delegate bool UISupportDelegate_DropDownValue(GameObject obj, ref int val);
        public delegate void OnEnableDelegate(IW_GimmickBase rThis);
        public delegate void UpdateFunction(IW_GimmickBase rThis);
        public delegate void LocalExecuteNotify(IW_GimmickBase rThis, IW_GimmickActionCluster[] rActionArray);
        public delegate IW_AuthorityType GetClientAuthority();

        /// <summary>
        /// Static hooks shared by all gimmicks. Each stays null until its setter runs, and every
        /// caller in this class checks for null before invoking.
        /// </summary>
        static private OnCollisionDelegate onCollision_ = null;
        static private OnTimerDelegate onTimer_ = null;
        static private ServerTimerDelegate getServerTime_ = null;
        static private OnTimerDelegate onTimerHolderSet_ = null;
        static private ExternalExecutionDelegate externalExecute_ = null;
        static private ExternalExecutionActionDelegate externalExecuteAction_ = null;
        static private UISupportDelegate_DropDownValue uiSupport_DropDownValue_ = null;
        static private OnEnableDelegate onEnable_ = null;
        static private GetClientAuthority getClientAutority_ = null;

        /// <summary>
        /// Per-instance hook, unlike the static ones above, so two gimmicks can report executions
        /// to different listeners.
        /// </summary>
        private LocalExecuteNotify localNotifyOnExecute_ = null;

        [SerializeField] private IW_AuthorityType authority;
        [SerializeField] private float distance;
        [SerializeField] private IW_CastType castType;
        [SerializeField] private PlatformGimmickId platformId;
        [SerializeField] private IW_ActionControlPolicy actionControlPolicy;
        [SerializeField] private bool interactChild = false;
        /// <summary>
        /// Parent for trigger clusters. MakeTriggerCluster parents new clusters directly under this
        /// gimmick while it is null.
        /// </summary>
        [SerializeField] private GameObject triggerRoot_ = null;
        /// <summary>
        /// Instance ID of the parent made by CreateGimmickParent, which OnReset uses to find and
        /// destroy that child. It is not serialized, so it stays 0 until CreateGimmickParent runs
        /// on this loaded instance. While it is 0, OnReset removes no child.
        /// </summary>
        private int triggerRootInstanceId_ = 0; 
        /// <summary>
        /// Set to 1 by OnReset and read through GimmickVersion.
        /// </summary>
        [SerializeField] [HideInInspector] private int gimmickVersion_ = 0;

        /// <summary>
        /// Gate for OnEnableExec: the onEnable_ hook can fire only after FirstCrawl has set this to
        /// true.
        /// </summary>
        private bool firstCrowl_ = false;

        /// <summary>
        /// Each setter replaces the previous hook for every gimmick at once, and passing null turns
        /// that hook off.
        /// </summary>
        static public void SetOnCollisionDelegate(OnCollisionDelegate delg)
        {
            onCollision_ = delg;
        }

        static public void SetOnTimerDelegate(OnTimerDelegate delg)
        {
            onTimer_ = delg;
        }

        static public void SetOnTimerHolderSetDelegate(OnTimerDelegate delg)
        {
            onTimerHolderSet_ = delg;
        }

        static public void SetServerTimeDelegate(ServerTimerDelegate delg)
        {
            getServerTime_ = delg;
        }

        static public void SetExternalExecuteDelegate(ExternalExecutionDelegate delg)
        {
            externalExecute_ = delg;
        }

        static public void SetExternalExecuteActionDelegate(ExternalExecutionActionDelegate delg)
        {
            externalExecuteAction_ = delg;
        }

        static public void SetUISupport_DropDownDelegate(IW_GimmickBase.UISupportDelegate_DropDownValue delg)
        {
            uiSupport_DropDownValue_ = delg;
        }

        public void SetLocalNotifyOnExecute(LocalExecuteNotify delg)
        {
            localNotifyOnExecute_ = delg;
        }

        static public void SetOnEnableDelegate(IW_GimmickBase.OnEnableDelegate delg)
        {
            onEnable_ = delg;
        }

        static public void SetClientAuthority(IW_GimmickBase.GetClientAuthority delg)
        {
            getClientAutority_ = delg;
        }

        /// <summary>
        /// Returns Nothing when no authority delegate is registered. Otherwise it returns whatever
        /// the delegate reports at the moment of the read, with no caching.
        /// </summary>
        static public IW_AuthorityType ClientAuthority
        {
            get
            {
                if (getClientAutority_ == null)
                {
                    return global::IwSdk.Common.Constant.IW_AuthorityType.Nothing;
                }
                return getClientAutority_.Invoke();
            }
        }

        /// <summary>
        /// Does nothing unless SetLocalNotifyOnExecute has registered a hook on this instance.
        /// </summary>
        public void ExecuteLocalNotifyOnExecute(IW_GimmickActionCluster[] rActionArray)
        {
            if (localNotifyOnExecute_ != null)
            {
                localNotifyOnExecute_(this, rActionArray);
            }
        }

        /// <summary>
        /// With no dropdown delegate registered, returns false and leaves val untouched. Otherwise
        /// returns the delegate's result after the delegate may have changed val.
        /// </summary>
        static public bool CallUISupport_DropDownValue(
            GameObject obj, ref int val
        )
        {
            bool bRet = false;
            if (uiSupport_DropDownValue_ != null)
            {
                bRet = uiSupport_DropDownValue_(obj, ref val);
            }
            return bRet;
        }

        public IW_AuthorityType GetAuthority()
        {
            return authority;
        }

        public List<string> AdditionalAuths
        {
            get { return this.additionalAuths; }
        }

        public float Distance
        {
            get { return distance; }
        }

        public IW_CastType CastType
        {
            get { return castType; }
        }

        /// <summary>
        /// Changes the cast type that AddHolderSynchronize and BuildSynchronize read, so it must be
        /// set before synchronization is built.
        /// </summary>
        public void SetCastType(IW_CastType tp)
        {
            castType = tp;
        }

        public PlatformGimmickId GetPlatformId()
        {
            return platformId;
        }

        /// <summary>
        /// Returns the serialized list itself, not a copy.
        /// </summary>
        public List<IW_GimmickSelectableArea> GetSelectableAreaList()
        {
            return selectableArea;
        }

        /// <summary>
        /// Adds an area only once, so a repeated registration is ignored and a single Unregist call
        /// removes it. Unregistering an area that was never added does nothing.
        /// </summary>
        public void RegistInSelectableArea(IW_GimmickSelectableArea entering)
        {
            if (!selectableAreaEntering.Contains(entering))
            {
                selectableAreaEntering.Add(entering);
            }
        }

        public void UnregistInSelectableArea(IW_GimmickSelectableArea leaving)
        {
            if (selectableAreaEntering.Contains(leaving))
            {
                selectableAreaEntering.Remove(leaving);
            }
        }

        public IW_ActionControlPolicy ActionControlPolicy
        {
            get { return actionControlPolicy; }
        }

        public string ActionControlTag
        {
            get { return this.actionControlTag; }
        }

        /// <summary>
        /// Called by OnUpdateExec every frame before the collider checks. Null means no per-frame
        /// client work.
        /// </summary>
        public UpdateFunction ClientUpdateFunction { get; set; } = null;

        /// <summary>
        /// Linear search for the first parameter whose paramName_ equals pname under ordinal string
        /// equality. Returns null when none matches, and the earlier entry wins when names repeat.
        /// </summary>
        public LaunthParameter SearchLaunchParameter(string pname)
        {
            foreach (LaunthParameter param in this.launchParameter_)
            {
                if (param.paramName_ == pname)
                {
                    return param;
                }
            }
            return null;
        }

        /// <summary>
        /// True when no areas are configured (null or empty list) or the gimmick is inside at least
        /// one area. False only when areas exist but none is entered. Example: two configured areas
        /// with none entered gives false, and entering either one gives true.
        /// </summary>
        public bool IsEnableSelectableArea() // enableを真偽で返す
        {
            if (selectableArea == null || selectableArea.Count == 0 || selectableAreaEntering.Count != 0)
            {
                return true;
            }
            return false;
        }

        public virtual bool IsExternalFactorForbidden() { return false; }

        public bool InteractChild
        {
            get { return interactChild; }
        }

        public GameObject TriggerRoot
        {
            get { return this.triggerRoot_; }
        }

        public int TriggerRootInstanceId
        {
            get { return this.triggerRootInstanceId_; }
        }

        public int GimmickVersion
        {
            get { return this.gimmickVersion_; }
        }

        /// <summary>
        /// Sets the flag that OnEnableExec passes to CallOnEnable. Before this call, enabling the
        /// component never fires the onEnable_ hook.
        /// </summary>
        public void FirstCrawl() 
        {
            firstCrowl_ = true;
        }


        /// <summary>
        /// Returns the live list rather than a copy, and MakeTriggerCluster appends to it through
        /// this getter.
        /// </summary>
        public List<GameObject> GetTriggerList()
        {
            return gimmickTrigger_;
        }

        /// <summary>
        /// Appends without checking for duplicates or null.
        /// </summary>
        public void AddTrigger(GameObject obj)
        {
            this.gimmickTrigger_.Add(obj);
        }

        /// <summary>
        /// Only empties the list. The trigger objects stay in the scene, unlike in OnReset, which
        /// destroys them.
        /// </summary>
        public void ResetTrigger()
        {
            this.gimmickTrigger_.Clear();
        }

        /// <summary>
        /// Unity calls Update and OnEnable, and both only forward to virtual methods that
        /// subclasses can override.
        /// </summary>
        void Update()
        {
            OnUpdateExec();
        }

        void OnEnable()
        {
            OnEnableExec();
        }

        /// <summary>
        /// Collects every trigger cluster of the requested type, skipping null entries and objects
        /// without the component. Returns an empty list, never null, when nothing matches.
        /// </summary>
        public List<IW_GimmickTriggerCluster> FindTrigger(IW_GimmickTriggerType type)
        {
            List<IW_GimmickTriggerCluster> ret_list = new List<IW_GimmickTriggerCluster>();
            foreach (var gimmick_trigger_obj in this.gimmickTrigger_)
            {
                if (gimmick_trigger_obj != null)
                {
                    IW_GimmickTriggerCluster gimmick_trigger;
                    if (gimmick_trigger_obj.TryGetComponent(out gimmick_trigger)) 
                    { 
                        if (type == gimmick_trigger.GetTriggerType())
                        {
                            ret_list.Add(gimmick_trigger);
                        }
                    }
                }
            }
            return ret_list;
        }

        /// <summary>
        /// Returns the action clusters of the given type across all triggers, in trigger order and
        /// then action order. Action objects without an IW_GimmickActionCluster are skipped.
        /// Inactive trigger objects are included, unlike in GetGimmickAction(IW_GimmickActionType).
        /// </summary>
        public List<IW_GimmickActionCluster> FindAction(IW_GimmickActionType type)
        {
            List<IW_GimmickActionCluster> ret_list = new List<IW_GimmickActionCluster>();
            foreach (var gimmick_trigger_obj in this.gimmickTrigger_)
            {
                if (gimmick_trigger_obj != null)
                {
                    IW_GimmickTriggerCluster gimmick_trigger;
                    if (gimmick_trigger_obj.TryGetComponent<IW_GimmickTriggerCluster>(out gimmick_trigger))
                    { 
                        foreach (var action_cluster_object in gimmick_trigger.GetActionList())
                        {
                            var action_cluster = action_cluster_object.GetComponent<IW_GimmickActionCluster>();
                            if (action_cluster != null)
                            {
                                if (action_cluster.GetActionType() == type)
                                {
                                    ret_list.Add(action_cluster);
                                }
                            }
                        }
                    }
                }
            }
            return ret_list;
        }

        /// <summary>
        /// Concatenates the actions of every OnKeyDown trigger whose key_ equals key, in trigger
        /// order. The cast assumes a cluster reporting OnKeyDown is an IW_GimmickTrigger_OnKeyDown,
        /// the pairing that MakeTriggerCluster creates.
        /// </summary>
        public List<IW_GimmickActionCluster> FindKeyDownTriggerAction(KeyCode key)
        {
            List<IW_GimmickActionCluster> ret_list = new List<IW_GimmickActionCluster>();
            foreach (var gimmick_trigger_obj in this.gimmickTrigger_)
            {
                var gimmick_trigger = gimmick_trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (gimmick_trigger == null) continue;
                if (gimmick_trigger.GetTriggerType() != IW_GimmickTriggerType.OnKeyDown) continue;
                IW_GimmickTrigger_OnKeyDown trigger = (IW_GimmickTrigger_OnKeyDown)gimmick_trigger;
                if (trigger.key_ != key) continue;
                ret_list.AddRange(trigger.GetActionListComponent());
            }
            return ret_list;
        }

        /// <summary>
        /// Same walk as FindKeyDownTriggerAction, applied to OnKeyUp triggers and their key_.
        /// </summary>
        public List<IW_GimmickActionCluster> FindKeyUpTriggerAction(KeyCode key)
        {
            List<IW_GimmickActionCluster> ret_list = new List<IW_GimmickActionCluster>();
            foreach (var gimmick_trigger_obj in this.gimmickTrigger_)
            {
                var gimmick_trigger = gimmick_trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (gimmick_trigger == null) continue;
                if (gimmick_trigger.GetTriggerType() != IW_GimmickTriggerType.OnKeyUp) continue;
                IW_GimmickTrigger_OnKeyUp trigger = (IW_GimmickTrigger_OnKeyUp)gimmick_trigger;
                if (trigger.key_ != key) continue;
                ret_list.AddRange(trigger.GetActionListComponent());
            }
            return ret_list;
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset from its menu. The
        /// work happens in the virtual OnReset.
        /// </summary>
        void Reset()
        {
            OnReset();
        }

        // 共通エラーチェック
        public void ErrorCheck(List<string> errorList)
        {
            // Gimmick-level checks run first and per-trigger action checks second, all appending
            // to one list, so errors come out in that order.
            GimmickErrorCheck(errorList);
            ActionErrorCheck(errorList);
        }

        /// <summary>
        /// Hook for subclass-specific checks. The base adds nothing.
        /// </summary>
        protected virtual void GimmickErrorCheck(List<string> errorList)
        {
        }

        /// <summary>
        /// Passes the list to each trigger cluster's own check, skipping null entries and objects
        /// without the component. ActionWarningCheck walks the list the same way.
        /// </summary>
        public void ActionErrorCheck(List<string> errorList)
        {
            foreach (var trigger_obj in GetTriggerList())
            {
                if (trigger_obj == null) continue;
                var trigger = trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (trigger == null) continue;
                trigger.ActionErrorCheck(errorList);
            }
        }

        public void ActionWarningCheck(List<string> warningList)
        {
            foreach (var trigger_obj in GetTriggerList())
            {
                if (trigger_obj == null) continue;
                var trigger = trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (trigger == null) continue;
                trigger.ActionWarningCheck(warningList);
            }
        }

        /// <summary>
        /// Unity's collision and trigger callbacks and the public Call methods all go through one
        /// private handler. Events forwarded from another object are therefore filtered exactly
        /// like physics events on this one.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            TriggerCollisionEnter(collision.gameObject, collision.collider, false);
        }

        void OnTriggerEnter(Collider other)
        {
            TriggerCollisionEnter(other.gameObject, other, true);
        }

        public void CallCollisionEnter(Collision collision)
        {
            TriggerCollisionEnter(collision.gameObject, collision.collider, false);
        }

        public void CallTriggerEnter(Collider collider)
        {
            TriggerCollisionEnter(collider.gameObject, collider, true);
        }

        /// <summary>
        /// For each trigger cluster, decides whether this hit matches it, then asks onCollision_
        /// and stores the answer in MarkColliderExecute. Clusters of non-collider types are
        /// skipped. A null trigger object logs a warning and a missing cluster logs an error, and
        /// neither stops the loop.
        /// </summary>
        private void TriggerCollisionEnter(GameObject hitObj, Collider collider, bool isTrigger)
        {
            foreach (var trigger_obj in gimmickTrigger_)
            {
                if (trigger_obj == null)
                {
                    IWLog.Warning(">. gimmick trigger object null: " + this.name + " , " + hitObj.name, 1UL << 32);
                    continue;
                }
                var trig = trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (trig == null)
                {
                    IWLog.Error("TriggerCollisionEnter: " + trigger_obj.name, 1UL << 32);
                    continue;
                }
                // Checked inside the loop, so with no delegate registered, each trigger object
                // logs its own error.
                if (onCollision_ == null)
                {
                    IWLog.Error("onCollision_ is null", 1UL << 32);
                    continue;
                }
                // オブジェクト衝突
                if (trig.GetTriggerType() == IW_GimmickTriggerType.OnEnterCollider)
                {
                    IW_GimmickTrigger_OnEnterCollider tgr = (IW_GimmickTrigger_OnEnterCollider)trig;
                    if (tgr == null) { continue; }
                    // Layer-mask test. Example: a hit on layer 8 gives bitFlag 1 << 8 = 256, and
                    // the cluster matches only if bit 8 is set in targetLayer_.
                    int bitFlag = 1 << hitObj.layer;
                    if ((tgr.targetLayer_ & bitFlag) != 0)
                    {
                        trig.IsLateJudge();
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (trig.GetTriggerType() == IW_GimmickTriggerType.OnEnterColliderAvatar)
                { // アバター衝突
                    if ((IW_GimmickTrigger_OnColliderEnterAvatar)trig == null) { continue; }
                    // NameToLayer returns -1 for an unknown layer name, and no object sits on
                    // layer -1, so in that case avatar clusters never match.
                    if (hitObj.layer != LayerMask.NameToLayer(IW_LayerNameList.GetPlayerLayer())) { continue; }
                    trig.IsLateJudge();
                }
                else
                {
                    continue;
                }
                // エディタ側にトリガー発生通知
                if (onCollision_(this, trig.GetTriggerType()) == true)
                {
                    trig.MarkColliderExecute = true;
                }
                else
                {
                    trig.MarkColliderExecute = false;
                }
            }
        }

        void OnCollisionStay(Collision collision)
        {
            TriggerCollisionStay(collision.gameObject, collision.collider, false);
        }

        void OnTriggerStay(Collider other)
        {
            TriggerCollisionStay(other.gameObject, other, true);
        }

        /// <summary>
        /// Runs on each physics step while contact lasts. It repeats the Enter filtering but skips
        /// clusters whose MarkColliderExecute is already true. Once the delegate has accepted an
        /// event for a cluster, later Stay calls leave that cluster alone.
        /// </summary>
        private void TriggerCollisionStay(GameObject hitObj, Collider collider, bool isTrigger)
        {
            foreach (var trigger_obj in gimmickTrigger_)
            {
                if (trigger_obj == null)
                {
                    IWLog.Warning(">. gimmick trigger object null: " + this.name + " , " + hitObj.name, 1UL << 32);
                    continue;
                }
                var trig = trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (trig == null)
                {
                    IWLog.Error("TriggerCollisionEnter: " + trigger_obj.name, 1UL << 32);
                    continue;
                }
                if (onCollision_ == null)
                {
                    IWLog.Error("onCollision_ is null", 1UL << 32);
                    continue;
                }
                if (trig.MarkColliderExecute == true) continue;
                // オブジェクト衝突
                if (trig.GetTriggerType() == IW_GimmickTriggerType.OnEnterCollider)
                {
                    IW_GimmickTrigger_OnEnterCollider tgr = (IW_GimmickTrigger_OnEnterCollider)trig;
                    if (tgr == null) { continue; }
                    int bitFlag = 1 << hitObj.layer;
                    if ((tgr.targetLayer_ & bitFlag) != 0)
                    {
                        trig.IsLateJudge();
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (trig.GetTriggerType() == IW_GimmickTriggerType.OnEnterColliderAvatar)
                { // アバター衝突
                    if ((IW_GimmickTrigger_OnColliderEnterAvatar)trig == null) { continue; }
                    if (hitObj.layer != LayerMask.NameToLayer(IW_LayerNameList.GetPlayerLayer())) { continue; }
                    trig.IsLateJudge();
                }
                else
                {
                    continue;
                }
                // エディタ側にトリガー発生通知
                if (onCollision_(this, trig.GetTriggerType()) == true)
                {
                    trig.MarkColliderExecute = true;
                }
            }
        }

        void OnCollisionExit(Collision collision)
        {
            TriggerCollisionExit(collision.gameObject, collision.collider, false);
        }

        void OnTriggerExit(Collider other)
        {
            TriggerCollisionExit(other.gameObject, other, true);
        }

        public void CallCollisionExit(Collision collision)
        {
            TriggerCollisionExit(collision.gameObject, collision.collider, false);
        }

        public void CallTriggerExit(Collider collider)
        {
            TriggerCollisionExit(collider.gameObject, collider, true);
        }

        /// <summary>
        /// Counterpart of the enter path for OnExitCollider and OnExitColliderAvatar clusters. Here
        /// null trigger objects and missing clusters are skipped without logging. The delegate's
        /// answer is ignored, and MarkColliderExecute is cleared only on the exit-type clusters
        /// this loop accepted.
        /// </summary>
        private void TriggerCollisionExit(GameObject hitObject, Collider collider, bool isTrigger)
        {
            foreach (var trigger_obj in GetTriggerList())
            {
                if (trigger_obj == null) continue;
                var trig = trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (trig == null)
                {
                    continue;
                }
                if (onCollision_ == null)
                {
                    IWLog.Error("onCollision_ is null", 1UL << 32);
                    continue;
                }
                IW_GimmickTriggerType triggerType = trig.GetTriggerType();
                switch (triggerType)
                {
                    case IW_GimmickTriggerType.OnExitCollider:
                        // GetComponent on the cluster searches the cluster's own GameObject, so
                        // the specific exit component must sit on that same object.
                        IW_GimmickTrigger_OnExitCollider tgr = trig.GetComponent<IW_GimmickTrigger_OnExitCollider>();
                        if (tgr == null) { continue; }
                        int bitFlag = 1 << hitObject.layer;
                        if ((tgr.targetLayer_ & bitFlag) != 0)
                        {
                            trig.IsLateJudge();
                        }
                        else
                        {
                            continue;
                        }
                        break;
                    case IW_GimmickTriggerType.OnExitColliderAvatar:
                        IW_GimmickTrigger_OnExitColliderAvatar tgr2 = trig.GetComponent<IW_GimmickTrigger_OnExitColliderAvatar>();
                        if (tgr2 == null) { continue; }
                        if (hitObject.layer != LayerMask.NameToLayer(IW_LayerNameList.GetPlayerLayer())) { continue; }
                        trig.IsLateJudge();
                        break;
                    default:
                        continue;
                }
                // エディタ側にトリガー発生通知
                onCollision_(this, trig.GetTriggerType());

                // ColierEnter検出を有効にするためのフラグ解除
                trig.MarkColliderExecute = false;
            }
        }

        /// <summary>
        /// The client update hook runs every frame first. The overlap check runs only when either
        /// collider list has entries. Without a BoxCollider on this object, the lists are cleared
        /// and no notification is sent.
        /// </summary>
        protected virtual void OnUpdateExec()
        {
            if (this.ClientUpdateFunction != null)
            {
                this.ClientUpdateFunction(this);
            }
            if (exit_trigger_.Count == 0 && enter_trigger_.Count == 0) return;
            BoxCollider boxCollider;
            if (TryGetComponent<BoxCollider>(out boxCollider))
            {
                Vector3 center_world = transform.TransformPoint(boxCollider.center);
                // Builds the box in world space: the center goes through TransformPoint, each axis
                // of size is multiplied by lossyScale, and the result is halved because OverlapBox
                // takes half-extents. Example: size (2,1,2) with lossyScale (3,1,0.5) gives
                // scaledSize (6,1,1) and half-extents (3,0.5,0.5).
                Vector3 scaledSize = new Vector3(
                    boxCollider.size.x * transform.lossyScale.x,
                    boxCollider.size.y * transform.lossyScale.y,
                    boxCollider.size.z * transform.lossyScale.z
                );
                Collider[] hitColliders = Physics.OverlapBox(
                    center_world, scaledSize / 2, transform.rotation);
                // Notifies OnEnterColliderAvatar once if any listed collider is still inside the
                // box. The inner break ends only the search for the current collider, but check
                // stays true.
                if (enter_trigger_.Count != 0)
                {
                    bool check = false;
                    foreach (Collider col in enter_trigger_)
                    {
                        foreach (Collider hit_col in hitColliders)
                        {
                            if (hit_col == col)
                            {
                                check = true;
                                break;
                            }
                        }
                    }
                    if (check)
                    {
                        if (onCollision_ != null)
                        {
                            onCollision_(this, IW_GimmickTriggerType.OnEnterColliderAvatar);
                        }
                    }
                }
                // The opposite test: OnExitColliderAvatar is reported once, and only when none of
                // the listed colliders remains inside the box.
                if (exit_trigger_.Count != 0)
                {
                    bool check = false;
                    foreach (Collider col in exit_trigger_)
                    {
                        foreach (Collider hit_col in hitColliders)
                        {
                            if (hit_col == col)
                            {
                                check = true;
                                break;
                            }
                        }
                    }
                    if (!check)
                    {
                        if (onCollision_ != null)
                        {
                            onCollision_(this, IW_GimmickTriggerType.OnExitColliderAvatar);
                        }
                    }
                }
            }
            // Clearing here means each list serves one check only, so colliders must be added
            // again before the next frame's check can see them.
            enter_trigger_.Clear();
            exit_trigger_.Clear();
        }

        /// <summary>
        /// Passes firstCrowl_ to CallOnEnable, so the onEnable_ hook stays silent until FirstCrawl
        /// has run.
        /// </summary>
        protected virtual void OnEnableExec()
        {
            CallOnEnable(this, firstCrowl_);
        }

        /// <summary>
        /// Base does nothing. Subclasses override it to handle the method and parameter arrays of a
        /// procedure call.
        /// </summary>
        public virtual void ReceiveProcedureCall(
            IW_GimmickAction_ProcedureCall.CallMethod method,
            int[] paramInt, float[] paramFloat, string[] paramStr
        )
        {
        }

        /// <summary>
        /// Hands an OnInteract trigger to the external execution hook. Nothing happens when no hook
        /// is registered.
        /// </summary>
        public void Interact()
        {
            if (externalExecute_ != null)
            {
                externalExecute_(this, IW_GimmickTriggerType.OnInteract);
            }
        }

        /// <summary>
        /// Forwards the given array unchanged to the external action hook, and does nothing without
        /// one.
        /// </summary>
        public void ExecuteAction(IW_GimmickActionCluster[] actions)
        {
            if (externalExecuteAction_ != null)
            {
                externalExecuteAction_(this, actions);
            }
        }

        /// <summary>
        /// Rebuilds the trigger hierarchy: sets version 1, destroys every trigger object and
        /// empties the list, then removes the old parent child identified by
        /// triggerRootInstanceId_. Children are scanned from last to first, and the loop stops at
        /// the first match. A new parent is then created in editor mode.
        /// </summary>
        protected virtual void OnReset()
        {
            gimmickVersion_ = 1;

            foreach (var trigger_obj in this.gimmickTrigger_)
            {
                // DestroyImmediate is needed because Reset runs in the editor, where Destroy
                // cannot be used outside play mode.
                DestroyImmediate(trigger_obj.gameObject);
            }
            this.gimmickTrigger_.Clear();
            if (triggerRootInstanceId_ != 0)
            {
                int childCount = this.gameObject.transform.childCount;
                for (int i = childCount - 1; i >= 0; i--)
                {
                    GameObject childObject = this.gameObject.transform.GetChild(i).gameObject;
                    //検索
                    if (childObject.GetInstanceID() == triggerRootInstanceId_)
                    {
                        DestroyImmediate(childObject);

                        //抜ける
                        break;
                    }
                }
            }
            this.triggerRoot_ = null;
            this.triggerRootInstanceId_ = 0;
            this.CreateGimmickParent(true);
        }

        /// <summary>
        /// Creates the child that trigger clusters hang under. In editor mode it instantiates the
        /// IW_EmptyGameObject resource. If that resource is missing, Instantiate throws, the
        /// exception is caught with a warning, and a plain new GameObject is used. The name is
        /// always forced and the local transform reset, so children sit at the gimmick's origin.
        /// The instance ID is recorded for OnReset.
        /// </summary>
        private void CreateGimmickParent(bool isEditor)
        {
            this.triggerRoot_ = null;
            try
            {
                this.triggerRoot_ = isEditor ? Instantiate(Resources.Load<GameObject>("IW_EmptyGameObject")) :
                   (new GameObject("IW_GimmickParent"));
            }
            catch { Debug.LogWarning("IW_EmptyGameObject is missing"); }
            if (this.triggerRoot_ == null) this.triggerRoot_ = new GameObject("IW_GimmickParent");
            this.triggerRoot_.name = "IW_GimmickParent";
            this.triggerRoot_.transform.parent = this.gameObject.transform;
            this.triggerRoot_.transform.localPosition = Vector3.zero;
            this.triggerRoot_.transform.localRotation = Quaternion.identity;
            this.triggerRoot_.transform.localScale = Vector3.one;

            this.triggerRoot_.AddComponent<IW_GimmickTriggerBundle>();

            this.triggerRootInstanceId_ = this.triggerRoot_.GetInstanceID();
        }

        /// <summary>
        /// Creates one trigger-cluster object and parents it under the trigger root, or directly
        /// under the gimmick when there is no root. It adds the component matching makeType and
        /// appends the object to the trigger list, so its index is the previous Count. Example:
        /// with three triggers already present, requesting OnTimer adds an object carrying
        /// IW_GimmickTrigger_OnTimer at index 3.
        /// </summary>
        public GameObject MakeTriggerCluster(IW_GimmickTriggerType makeType, bool isEditor = false)
        {
            GameObject gimmick_obj = isEditor ? Instantiate(Resources.Load<GameObject>("IW_EmptyGameObject")) :
                (new GameObject("IW_GimmickTriggerCluster"));
            gimmick_obj.name = "IW_GimmickTriggerCluster";
            if (this.triggerRoot_ != null)
            {
                gimmick_obj.transform.parent = this.triggerRoot_.transform;
            }
            else
            {
                gimmick_obj.transform.parent = this.gameObject.transform;
            }
            IW_GimmickTriggerCluster gt = null;
            switch (makeType)
            {
                case IW_GimmickTriggerType.OnInteract:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnInteract>();
                    break;
                case IW_GimmickTriggerType.OnEnterCollider:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnEnterCollider>();
                    break;
                case IW_GimmickTriggerType.OnTimer:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnTimer>();
                    break;
                // The enum name and the class name differ in word order here. Every switch in this
                // class uses this same pairing.
                case IW_GimmickTriggerType.OnEnterColliderAvatar:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnColliderEnterAvatar>();
                    break;
                case IW_GimmickTriggerType.OnPickUp:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnPickUp>();
                    break;
                case IW_GimmickTriggerType.OnDropOff:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnDropOff>();
                    break;
                case IW_GimmickTriggerType.OnExitCollider:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnExitCollider>();
                    break;
                case IW_GimmickTriggerType.OnExitColliderAvatar:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnExitColliderAvatar>();
                    break;
                case IW_GimmickTriggerType.OnKeyUp:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnKeyUp>();
                    break;
                case IW_GimmickTriggerType.OnKeyDown:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnKeyDown>();
                    break;
                case IW_GimmickTriggerType.OnSchedule:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnSchedule>();
                    break;
                case IW_GimmickTriggerType.OnValue:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnValue>();
                    break;
                case IW_GimmickTriggerType.OnGimmickEnable:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnGimmickEnable>();
                    break;
                case IW_GimmickTriggerType.OnAuto:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnAuto>();
                    break;
                case IW_GimmickTriggerType.OnCameraFrustum:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnCameraFrustum>();
                    break;
                case IW_GimmickTriggerType.OnCreate:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_OnCreate>();
                    break;
                // Unlisted types get IW_GimmickTrigger_None, but the assignment below still
                // records the requested type on it.
                default:
                    gt = gimmick_obj.AddComponent<IW_GimmickTrigger_None>();
                    break;
            }
            gt.trigger_ = makeType;
            // The local transform is reset after parenting so the cluster sits at its parent's
            // origin.
            gt.transform.localPosition = Vector3.zero;
            gt.transform.localRotation = Quaternion.identity;
            gt.transform.localScale = Vector3.one;
            this.GetTriggerList().Add(gimmick_obj);
            return gimmick_obj;
        }

        // OnTriggerGimmick
        public bool IsOnInteractGimmick()
        {
            // GetComponentsInChildren also finds clusters on active descendants of each listed
            // object. The method returns as soon as one OnInteract cluster is found.
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                foreach (var triggerCluster in gimmickTriggerParent.GetComponentsInChildren<IW_GimmickTriggerCluster>())
                {
                    if (triggerCluster != null)
                    {
                        if (triggerCluster is IW_GimmickTrigger_OnInteract)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // OnTriggerGimmick
        public bool IsOnScheduleGimmick()
        {
            // Same descendant search as IsOnInteractGimmick, looking for an OnSchedule cluster.
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                foreach (var triggerCluster in gimmickTriggerParent.GetComponentsInChildren<IW_GimmickTriggerCluster>())
                {
                    if (triggerCluster != null)
                    {
                        if (triggerCluster is IW_GimmickTrigger_OnSchedule)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // テンポラリ、CastType.Local　相当
        public void CallOnTimer(IW_GimmickTrigger_OnTimer trigger)
        {
            if (onTimer_ != null)
            {
                onTimer_(this, trigger);
            }
        }

        /// <summary>
        /// Fires onEnable_ for the given gimmick only when exec is true and a hook is registered.
        /// </summary>
        public void CallOnEnable(IW_GimmickBase gimmick, bool exec)
        {
            if (onEnable_ != null && exec == true)
            {
                onEnable_(gimmick);
            }
        }

        /// <summary>
        /// Returns 0 when no server-time delegate is registered.
        /// </summary>
        static public double GetServerTime()
        {
            if (getServerTime_ != null)
            {
                return getServerTime_();
            }
            return 0.0f;
        }

        public void CallonTimerHolderSetTimer(IW_GimmickTrigger_OnTimer trigger)
        {
            if (onTimerHolderSet_ != null)
            {
                onTimerHolderSet_(this, trigger);
            }
        }

        /// <summary>
        /// Collects the actions of every cluster of the requested type. GetComponents looks only at
        /// each listed object itself, not its descendants as IsOnInteractGimmick does. Any type
        /// without its own case matches IW_GimmickTrigger_None. Entries come from GetComponent
        /// without a check, so an action object lacking IW_GimmickActionCluster adds a null entry.
        /// </summary>
        public IW_GimmickActionCluster[] GetUnderTriggerAction(IW_GimmickTriggerType triggerType)
        {
            List<IW_GimmickActionCluster> arr = new List<IW_GimmickActionCluster>();
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                foreach (var triggerCluster in gimmickTriggerParent.GetComponents<IW_GimmickTriggerCluster>())
                {
                    if (triggerCluster == null) { continue; }
                    IW_GimmickTriggerCluster rTrigger = null;
                    switch (triggerType)
                    {
                        case IW_GimmickTriggerType.OnInteract:
                            if (triggerCluster is IW_GimmickTrigger_OnInteract) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnEnterCollider:
                            if (triggerCluster is IW_GimmickTrigger_OnEnterCollider) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnTimer:
                            if (triggerCluster is IW_GimmickTrigger_OnTimer) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnPickUp:
                            if (triggerCluster is IW_GimmickTrigger_OnPickUp) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnDropOff:
                            if (triggerCluster is IW_GimmickTrigger_OnDropOff) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnEnterColliderAvatar:
                            if (triggerCluster is IW_GimmickTrigger_OnColliderEnterAvatar) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnExitCollider:
                            if (triggerCluster is IW_GimmickTrigger_OnExitCollider) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnExitColliderAvatar:
                            if (triggerCluster is IW_GimmickTrigger_OnExitColliderAvatar) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnKeyUp:
                            if (triggerCluster is IW_GimmickTrigger_OnKeyUp) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnKeyDown:
                            if (triggerCluster is IW_GimmickTrigger_OnKeyDown) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnSchedule:
                            if (triggerCluster is IW_GimmickTrigger_OnSchedule) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnValue:
                            if (triggerCluster is IW_GimmickTrigger_OnValue) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnGimmickEnable:
                            if (triggerCluster is IW_GimmickTrigger_OnGimmickEnable) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnAuto:
                            if (triggerCluster is IW_GimmickTrigger_OnAuto) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnCameraFrustum:
                            if (triggerCluster is IW_GimmickTrigger_OnCameraFrustum) rTrigger = triggerCluster;
                            break;
                        case IW_GimmickTriggerType.OnCreate:
                            if (triggerCluster is IW_GimmickTrigger_OnCreate) rTrigger = triggerCluster;
                            break;
                        default:
                            if (triggerCluster is IW_GimmickTrigger_None) rTrigger = triggerCluster;
                            break;
                    }
                    if (rTrigger == null) continue;
                    foreach (GameObject actionObj in rTrigger.GetActionList())
                    {
                        arr.Add(actionObj.GetComponent<IW_GimmickActionCluster>());
                    }
                }
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Same walk without type filtering: actions of every cluster, in trigger order and then
        /// action order.
        /// </summary>
        public IW_GimmickActionCluster[] GetUnderTriggerAction()
        {
            List<IW_GimmickActionCluster> arr = new List<IW_GimmickActionCluster>();
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                foreach (var triggerCluster in gimmickTriggerParent.GetComponents<IW_GimmickTriggerCluster>())
                {
                    if (triggerCluster == null) { continue; }
                    foreach (GameObject actionObj in triggerCluster.GetActionList())
                    {
                        arr.Add(actionObj.GetComponent<IW_GimmickActionCluster>());
                    }
                }
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Like GetUnderTriggerAction(OnInteract), but it also searches the descendants of each
        /// listed object.
        /// </summary>
        public IW_GimmickActionCluster[] GetOnInteractAction()
        {
            List<IW_GimmickActionCluster> arr = new List<IW_GimmickActionCluster>();
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                foreach (var triggerCluster in gimmickTriggerParent.GetComponentsInChildren<IW_GimmickTriggerCluster>())
                {
                    if (triggerCluster != null)
                    {
                        if (triggerCluster is IW_GimmickTrigger_OnInteract)
                        {
                            IW_GimmickTrigger_OnInteract onInteract = (IW_GimmickTrigger_OnInteract)triggerCluster;
                            foreach (GameObject actionObj in onInteract.GetActionList())
                            {
                                arr.Add(actionObj.GetComponent<IW_GimmickActionCluster>());
                            }
                        }
                    }
                }
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Same descendant search as GetOnInteractAction, for OnEnterCollider clusters.
        /// </summary>
        public IW_GimmickActionCluster[] GetOnEnterColliderAction()
        {
            List<IW_GimmickActionCluster> arr = new List<IW_GimmickActionCluster>();
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                foreach (var triggerCluster in gimmickTriggerParent.GetComponentsInChildren<IW_GimmickTriggerCluster>())
                {
                    if (triggerCluster != null)
                    {
                        if (triggerCluster is IW_GimmickTrigger_OnEnterCollider)
                        {
                            IW_GimmickTrigger_OnEnterCollider onInteract = (IW_GimmickTrigger_OnEnterCollider)triggerCluster;
                            foreach (GameObject actionObj in onInteract.GetActionList())
                            {
                                arr.Add(actionObj.GetComponent<IW_GimmickActionCluster>());
                            }
                        }
                    }
                }
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Maps each matching cluster to its actions. Only the first cluster on each listed object
        /// is examined, and action objects without the component are left out rather than stored as
        /// null. A matching trigger with no actions still gets an entry with an empty array.
        /// Dictionary.Add throws if the same object appears twice in the trigger list.
        /// </summary>
        public Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]> GetUnderActionEachTrigger(IW_GimmickTriggerType triggerType)
        {
            Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]> ret_dic = 
                new Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]>();
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                var triggerCluster = gimmickTriggerParent.GetComponent<IW_GimmickTriggerCluster>();
                if (triggerCluster == null)
                {
                    continue;
                }

                IW_GimmickTriggerCluster rTrigger = null;
                switch (triggerType)
                {
                    case IW_GimmickTriggerType.OnInteract:
                        if (triggerCluster is IW_GimmickTrigger_OnInteract) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnEnterCollider:
                        if (triggerCluster is IW_GimmickTrigger_OnEnterCollider) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnTimer:
                        if (triggerCluster is IW_GimmickTrigger_OnTimer) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnPickUp:
                        if (triggerCluster is IW_GimmickTrigger_OnPickUp) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnDropOff:
                        if (triggerCluster is IW_GimmickTrigger_OnDropOff) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnEnterColliderAvatar:
                        if (triggerCluster is IW_GimmickTrigger_OnColliderEnterAvatar) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnExitCollider:
                        if (triggerCluster is IW_GimmickTrigger_OnExitCollider) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnExitColliderAvatar:
                        if (triggerCluster is IW_GimmickTrigger_OnExitColliderAvatar) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnKeyUp:
                        if (triggerCluster is IW_GimmickTrigger_OnKeyUp) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnKeyDown:
                        if (triggerCluster is IW_GimmickTrigger_OnKeyDown) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnSchedule:
                        if (triggerCluster is IW_GimmickTrigger_OnSchedule) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnValue:
                        if (triggerCluster is IW_GimmickTrigger_OnValue) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnGimmickEnable:
                        if (triggerCluster is IW_GimmickTrigger_OnGimmickEnable) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnAuto:
                        if (triggerCluster is IW_GimmickTrigger_OnAuto) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnCameraFrustum:
                        if (triggerCluster is IW_GimmickTrigger_OnCameraFrustum) rTrigger = triggerCluster;
                        break;
                    case IW_GimmickTriggerType.OnCreate:
                        if (triggerCluster is IW_GimmickTrigger_OnCreate) rTrigger = triggerCluster;
                        break;
                    default:
                        if (triggerCluster is IW_GimmickTrigger_None) rTrigger = triggerCluster;
                        break;
                }
                if (rTrigger == null) continue;
                List<IW_GimmickActionCluster> arr = new List<IW_GimmickActionCluster>();
                foreach (var actionObj in rTrigger.GetActionList())
                {
                    IW_GimmickActionCluster action;
                    if (actionObj.TryGetComponent<IW_GimmickActionCluster>(out action))
                    {
                        arr.Add(action);
                    }
                }
                ret_dic.Add(rTrigger, arr.ToArray());
            }
            return ret_dic;
        }

        /// <summary>
        /// Unfiltered version: every listed object that has a cluster gets an entry, under the same
        /// rule for duplicates.
        /// </summary>
        public Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]> GetUnderActionEachTrigger()
        {
            Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]> ret_dic =
                new Dictionary<IW_GimmickTriggerCluster, IW_GimmickActionCluster[]>();
            foreach (var gimmickTriggerParent in this.gimmickTrigger_)
            {
                var triggerCluster = gimmickTriggerParent.GetComponent<IW_GimmickTriggerCluster>();
                if (triggerCluster == null)
                {
                    continue;
                }
                List<IW_GimmickActionCluster> arr = new List<IW_GimmickActionCluster>();
                foreach (var actionObj in triggerCluster.GetActionList())
                {
                    IW_GimmickActionCluster action;
                    if (actionObj.TryGetComponent<IW_GimmickActionCluster>(out action))
                    {
                        arr.Add(action);
                    }
                }
                ret_dic.Add(triggerCluster, arr.ToArray());
            }
            return ret_dic;
        }

        /// <summary>
        /// Calls CorrectReceiver on every action, passing this gimmick and the trigger that owns
        /// the action. Null entries and missing components are skipped at both levels.
        /// </summary>
        public virtual void SetGimmickObjectReciever()
        {
			foreach (var trigger_obj in gimmickTrigger_) 
			{
                if (trigger_obj == null) continue;
                var trigger  = trigger_obj == null ? null : trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                if (trigger == null) continue;
				foreach( var action_obj in trigger.GetActionList() ) 
				{
                    if (action_obj == null) continue;
                    IW_GimmickActionCluster action = action_obj == null ? null : action_obj.GetComponent<IW_GimmickActionCluster>();
					if (action == null) continue;
                    action.CorrectReceiver(this, trigger);
				}
			}
        }

        /// <summary>
        /// Numbers synchronization holders from current, a counter the caller owns that keeps
        /// rising across gimmicks. Only holders whose UUID is still 0 get a number, so a holder
        /// reached twice is numbered once. Example: current at 5 with two new holders gives UUIDs 5
        /// and 6 and leaves current at 7. Each trigger runs in its own try block, so an exception
        /// is logged and the next trigger still runs.
        /// </summary>
        public virtual void AddHolderSynchronize(ref ulong current, ReceiverSizeList list=null)
        {
            foreach (var trigger_obj in gimmickTrigger_)
            {
                try
                {
                    if (trigger_obj == null) continue;
                    var trigger = trigger_obj.GetComponent<IW_GimmickTriggerCluster>();
                    if (trigger == null) continue;
                    /////////////////////////////////////////////////////////
                    // BoneのSynchro対策。
                    // トリガーが受け取り側(Gimmick)になっている場合の対策
                    /////////////////////////////////////////////////////////
                    if (trigger.NeedExtraReceiver)
                    {
                        // Trigger-side holders are added only for non-Local gimmicks, on the
                        // gimmick found from the trigger's transform. RequestHolderGlobal is true
                        // only for BroadCast.
                        if (this.CastType != IW_CastType.Local)
                        {
                            var synchro = IW_HolderSynchronize.AddHolderSynchronize(IW_GimmickTriggerCluster.FindGimmickBaseAttached(trigger.transform));
                            // The bare synchro test uses Unity's object truth check, so a missing
                            // or destroyed holder is skipped.
                            if (synchro && synchro.UUID == 0)
                            {
                                synchro.RequestHolderGlobal = (CastType == IW_CastType.BroadCast);
                                synchro.UUID = current;
                                current++;
                                if(list != null)
                                {
                                    list.ReceiverSize.Add(new ReceiverSize(
                                        synchro.UUID, synchro.TotalByte,
                                        synchro.gameObject.name, synchro.gameObject.tag,
                                        synchro.ActionTypes.ToArray(), synchro.EachByte.ToArray(),
                                        synchro.InitX, synchro.InitY, synchro.InitZ
                                    ));
                                }
                            }
                        }
                    }
                    
                    /////////////////////////////////////////////////////////
                    // BoneのSynchro対策。
                    // アクションが起動側(受け取り側)になっている場合の対策
                    /////////////////////////////////////////////////////////
                    int actionIdx = -1;
                    // actionIdx counts every entry, null ones included, so the logged index
                    // matches the entry's position in the action list.
                    foreach (var action_obj in trigger.GetActionList())
                    {
                        actionIdx++;
                        if (action_obj == null)
                        {
                            Debug.LogError("Null action found " + actionIdx);
                            continue; 
                        }
                        var action = action_obj.GetComponent<IW_GimmickActionCluster>();
                        if (action == null) continue;
                        // Receiver-side holders are added for every receiver of an action that
                        // reports IsExtraReceiverAction, with transform sync enabled. This branch
                        // does not consult CastType.
                        if (!action.IsExtraReceiverAction()) continue;
                        foreach (var receiver in action.GetReceiver())
                        {
                            var synchro = IW_HolderSynchronize.AddHolderSynchronize(receiver);
                            if (synchro != null && synchro.UUID == 0)
                            {
                                synchro.EnableSyncTransform();
                                synchro.UUID = current;
                                current++;
                                if (list != null)
                                {
                                    list.ReceiverSize.Add(new ReceiverSize(
                                        synchro.UUID, synchro.TotalByte,
                                        synchro.gameObject.name, synchro.gameObject.tag,
                                        synchro.ActionTypes.ToArray(), synchro.EachByte.ToArray(),
                                        synchro.InitX, synchro.InitY, synchro.InitZ
                                    ));
                                }
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Debug.LogError("Error occurred in AddHolderSynchronize " + trigger_obj.name + "  " + e.ToString());
                }

            }
        }

        /// <summary>
        /// Rebuilds synchronization for a whole object tree in a fixed order. First it removes
        /// every IW_GimmickSynchronize under obj, inactive ones included, and adds one to the root.
        /// Then, for each non-Local gimmick, it adds one to each action receiver that reports a
        /// positive data size and registers that action on it. Holders are numbered next, and
        /// finally every synchronize component gets UUID 0 and a CreateObject entry. A null obj
        /// returns at once.
        /// </summary>
        static public void BuildSynchronize(GameObject obj)
        {
            if (obj == null) return;
            // Starts at 0 for the whole tree and is passed by ref, so numbering continues from one
            // gimmick to the next.
            ulong current = 0;
            Array.ForEach(obj.GetComponentsInChildren<IW_GimmickSynchronize>(true), o => DestroyImmediate(o));
            IW_GimmickSynchronize.AddSynchronize<IW_GimmickSynchronize>(obj);
            // Includes inactive gimmicks, and the order of this array decides the order of holder
            // UUIDs.
            var gimmicks = obj.GetComponentsInChildren<IW_GimmickBase>(true);
            foreach(var gimmick in gimmicks)
            {
                if (gimmick.CastType != IW_CastType.Local)
                {
                    foreach (var trigger_obj in gimmick.GetTriggerList())
                    {
                        IW_GimmickTriggerCluster trigger;
                        if (trigger_obj != null && trigger_obj.TryGetComponent(out trigger))
                        {
                            Array.ForEach(trigger.GetActionListComponent().ToArray(), a =>
                            {
                                a.GetReceiver().ForEach(r =>
                                {
                                    if (a.GetSynchroDataSize(r) > 0)
                                    {
                                        var syncho = IW_GimmickSynchronize.AddSynchronize<IW_GimmickSynchronize>(r);
                                        if (a.GetSynchroDataSize(r) > 0)
                                        {
                                            syncho.AddAction(a.GetActionType(), a.GetSynchroDataSize(r));
                                        }
                                    }
                                });
                            });
                        }
                    }
                }
            }

            Array.ForEach(gimmicks, g => g.AddHolderSynchronize(ref current, null));
            // Runs after holder numbering and covers the root component as well as every receiver
            // component added above.
            Array.ForEach(obj.GetComponentsInChildren<IW_GimmickSynchronize>(true), n => { n.UUID = 0; n.AddAction(IW_GimmickActionType.CreateObject, IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.CreateObject)); });

        }

        // 与えられたアクションのトリガー上での位置を得る
        public bool GetGimmickActionListIdx(IW_GimmickActionCluster action, out Int32 trigIdx, out Int32 actIdx)
        {
            // Both outputs stay -1 unless a match is found, and the first occurrence wins.
            // Example: the action at the third entry of the second trigger gives trigIdx 1 and
            // actIdx 2.
            trigIdx = actIdx = -1;
            if (action == null) { return false; }

            for (int i = 0; i < this.gimmickTrigger_.Count; i++)
            {
                var t = this.gimmickTrigger_[i] == null ? null : this.gimmickTrigger_[i].GetComponent<IW_GimmickTriggerCluster>();
                if (t == null) continue; 
                var actionList = t.GetActionList();
                for (int j = 0; j < actionList.Count; j++)
                {
                    IW_GimmickActionCluster action2 = (actionList[j] == null ? null : actionList[j].GetComponent<IW_GimmickActionCluster>());
                    if (action2 == action)
                    {
                        trigIdx = i;
                        actIdx = j;
                        return true;
                    }
                }
            }

            return false;
        }

        // ギミックの持つトリガーで、指定したトリガーのタイプに合致する全てのトリガーを返す
        public IW_GimmickTriggerCluster[] GetGimmickTriggers(IW_GimmickTriggerType triggerType)
        {

            List<IW_GimmickTriggerCluster> result = new List<IW_GimmickTriggerCluster>();

            // Visits every position in the trigger list and compares each cluster's reported type
            // with triggerType.
            for (int i = 0; i < this.GetTriggerList().Count; i++)
            {
                IW_GimmickTriggerCluster trigger = this.GetGimmickTrigger(i);
                if (trigger.GetTriggerType() == triggerType)
                {
                    result.Add(trigger);
                }
            }

            return result.ToArray();

        }
        // ギミックの持つトリガーを返す
        public IW_GimmickTriggerCluster[] GetGimmickTriggers()
        {

            List<IW_GimmickTriggerCluster> result = new List<IW_GimmickTriggerCluster>();

            // Adds one element per trigger-list entry in order, so indices in the result match
            // trigger indices.
            for (int i = 0; i < this.GetTriggerList().Count; i++)
            {
                IW_GimmickTriggerCluster trigger = this.GetGimmickTrigger(i);
                result.Add(trigger);
            }

            return result.ToArray();

        }

        // 指定したギミックのactionListの中身を取得する
        public IW_GimmickActionCluster GetGimmickAction(int trigIdx, int actIdx)
        {
            // Returns null for a negative index, an index past either list's end, a null trigger
            // or action entry, or an action object without the component.
            if (trigIdx < 0 || actIdx < 0) { return null; }
            if (trigIdx < gimmickTrigger_.Count && gimmickTrigger_[trigIdx] != null)
            {
                IW_GimmickTriggerCluster trigger = gimmickTrigger_[trigIdx].GetComponent<IW_GimmickTriggerCluster>();
                if (trigger != null && actIdx < trigger.GetActionList().Count && trigger.GetActionList()[actIdx] != null)
                {
                    IW_GimmickActionCluster action = trigger.GetActionList()[actIdx].GetComponent<IW_GimmickActionCluster>();
                    return action;
                }
            }
            return null;
        }

        // ギミックの指定したActionTypeを持つアクションを返す
        public IW_GimmickActionCluster[] GetGimmickAction(IW_GimmickActionType actionType)
        {

            List<IW_GimmickActionCluster> result = new List<IW_GimmickActionCluster>();

            for (int i = 0; i < this.gimmickTrigger_.Count; i++)
            {
                if (this.gimmickTrigger_[i] == null) { continue; }
                // Unlike FindAction, this skips trigger objects that are not activeSelf, so
                // disabled triggers contribute no actions.
                if (!this.gimmickTrigger_[i].activeSelf) { continue; }
                List<GameObject> triggerActionList = this.gimmickTrigger_[i].GetComponent<IW_GimmickTriggerCluster>().GetActionList();
                for (int j = 0; j < triggerActionList.Count; j++)
                {
                    if (triggerActionList[j] != null)
                    {
                        IW_GimmickActionCluster action = triggerActionList[j].GetComponent<IW_GimmickActionCluster>();
                        if (action != null && action.GetActionType() == actionType)
                        {
                            result.Add(action);
                        }
                    }
                }
            }

            return result.ToArray();
        }

        // 指定したギミックのtriggerListでのインデックスを取得する
        public bool GetGimmickTriggerListIdx(IW_GimmickTriggerCluster trigger, out Int32 trigIdx)
        {
            // Gives -1 and false when the trigger is null or absent. Otherwise it gives the first
            // index that holds it.
            trigIdx = -1;
            if (trigger == null) { return false; }
            for (int i = 0; i < this.gimmickTrigger_.Count; i++)
            {
                var t =( this.gimmickTrigger_[i] == null ? null : this.gimmickTrigger_[i].GetComponent<IW_GimmickTriggerCluster>());
                if (trigger == t)
                {
                    trigIdx = i;
                    return true;
                }

            }
            return false;

        }

        // 指定したギミックのtriggerListの中身を取得する
        public IW_GimmickTriggerCluster GetGimmickTrigger(int trigIdx)
        {
            // Only the upper bound is checked, and an index at or past Count returns null.
            if (trigIdx < this.gimmickTrigger_.Count)
            {
                return this.gimmickTrigger_[trigIdx].GetComponent<IW_GimmickTriggerCluster>();
            }
            return null;

        }

        public bool IsContainActionControl()
        {
            // Returns true as soon as any action object under any trigger carries an
            // IW_GimmickAction_ActionControl component.
            foreach (var trigger_obj in gimmickTrigger_)
            {
                IW_GimmickTriggerCluster trigger;
                if (trigger_obj == null || !trigger_obj.TryGetComponent(out trigger))
                    continue;
                foreach (var action_obj in trigger.GetActionList())
                {
                    IW_GimmickAction_ActionControl actionControl;
                    if (action_obj == null || !action_obj.TryGetComponent(out actionControl))
                        continue;
                    return true;
                }
            }
            return false;
        }
    }
}
