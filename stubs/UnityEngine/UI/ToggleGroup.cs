// Stand-in for UnityEngine.UI.ToggleGroup: at most one of its toggles is on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        /// <summary>
        /// A toggle that is not registered here is accepted without error in this stub, unlike
        /// Unity, which throws an ArgumentException.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in toggles.ToArray())
                if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count > 0) toggles[0].isOn = true;
            var on = ActiveToggles().ToList();
            for (int i = 1; i < on.Count; i++) on[i].isOn = false;
        }
        public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return toggles.Where(t => t.isOn).ToArray(); }
        protected override void Start() { EnsureValidState(); }
    }
}
