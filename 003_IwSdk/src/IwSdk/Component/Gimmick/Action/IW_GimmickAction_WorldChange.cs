/*
 * World-change action data kept in public serialized fields: an id, a name, a shutdown flag and
 * message, a target world key and name, an exit flag and a spawn point name. Beyond reporting its
 * type, it adds no behavior.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    public class IW_GimmickAction_WorldChange : IW_GimmickActionCluster
    {
        [SerializeField]
        public int parallelId_ = -1;
        [SerializeField]
        public string gimmickName_ = "";
        [SerializeField]
        public bool isShutdown_ = false;
        /// <summary>
        /// This and the later strings default to null, unlike gimmickName_, which defaults to
        /// empty, so code reading them must handle null.
        /// </summary>
        [SerializeField]
        public string shutdownMessage_ = null;
        [SerializeField]
        public string changeWorldKey_ = null;
        [SerializeField]
        public string changeWorldName_ = null;
        [SerializeField]
        public bool isExitWorld_ = false;
        [SerializeField]
        public string spawnPointName_ = null;


        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.WorldChange;
        }

        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
