using System;
using IwSdk.Component.Area;
using UnityEngine;

namespace IwSdk.Component
{
    /// <summary>
    /// An area only players of the set authorities may enter: for the others its colliders stay solid.
    /// </summary>
    public class IW_EntryAuthorityArea : IW_AreaBase
    {
        /// <summary>The app's check whether the local player may enter.</summary>
        public static Func<IW_EntryAuthorityArea, bool> GlobalAuthoritySelfCheck;

        [SerializeField] private int enableAuthorityType_ = 0;

        public Int32 EnableAuthorityType_s32 { get { return enableAuthorityType_; } set { enableAuthorityType_ = value; } }

        public bool IsEnterable { get; private set; }

        /// <summary>Asks the app again and opens or closes the area's colliders.</summary>
        public void StartAuthorityCheck()
        {
            IsEnterable = GlobalAuthoritySelfCheck != null && GlobalAuthoritySelfCheck(this);
            foreach (var col in GetComponents<Collider>())
            {
                col.isTrigger = IsEnterable;
            }
        }
    }
}
