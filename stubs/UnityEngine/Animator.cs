// Stand-in for UnityEngine.Animator: keeps parameters, the played state per layer (at first its controller's starting state) and IK goals; moves no bones.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<int, (int hash, float start)> states = new Dictionary<int, (int, float)>();
        private readonly Dictionary<AvatarIKGoal, (Vector3 p, Quaternion r, float pw, float rw)> ik = new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool isHuman { get { return avatar != null && avatar.isHuman; } }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public Vector3 bodyPosition { get; set; }
        public Vector3 deltaPosition { get { return Vector3.zero; } }

        public static int StringToHash(string name)
        {
            // FNV-1a: a stable hash of the name, as the engine's name hashes are stable.
            unchecked
            {
                // The values differ from Unity's, whose hash is CRC32-based, so hash constants
                // taken from the engine will not match names here.
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }
        private int Key(string name) { int h = StringToHash(name); names[h] = name; return h; }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = runtimeAnimatorController != null ? runtimeAnimatorController.parameters.ToList() : new List<AnimatorControllerParameter>();
                // A name that was only set, and not declared by the controller, shows up as a
                // parameter here; Unity warns that it does not exist and keeps no value for it.
                foreach (var kv in values)
                    if (names.ContainsKey(kv.Key) && !list.Any(p => p.nameHash == kv.Key))
                        list.Add(new AnimatorControllerParameter
                        {
                            name = names[kv.Key],
                            type = kv.Value is bool ? AnimatorControllerParameterType.Bool : kv.Value is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Float
                        });
                return list.ToArray();
            }
        }
        public int parameterCount { get { return parameters.Length; } }
        public AnimatorControllerParameter GetParameter(int index) { return parameters[index]; }

        private T Get<T>(int id)
        {
            if (values.TryGetValue(id, out object v) && v is T t) return t;
            var p = runtimeAnimatorController?.parameters.FirstOrDefault(x => x.nameHash == id);
            if (p == null) return default;
            object d = typeof(T) == typeof(bool) ? p.defaultBool : typeof(T) == typeof(int) ? p.defaultInt : (object)p.defaultFloat;
            return (T)d;
        }
        public void SetBool(string name, bool value) { values[Key(name)] = value; }
        public void SetBool(int id, bool value) { values[id] = value; }
        public bool GetBool(string name) { return Get<bool>(Key(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { values[Key(name)] = value; }
        public void SetFloat(int id, float value) { values[id] = value; }
        /// <summary>
        /// dampTime and deltaTime are ignored: the value is set at once instead of being eased
        /// toward.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return Get<float>(Key(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { values[Key(name)] = value; }
        public void SetInteger(int id, int value) { values[id] = value; }
        public int GetInteger(string name) { return Get<int>(Key(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        /// <summary>
        /// Nothing consumes the trigger here, so it stays true until ResetTrigger; in Unity a
        /// transition that uses it resets it.
        /// </summary>
        public void SetTrigger(string name) { values[Key(name)] = true; }
        public void SetTrigger(int id) { values[id] = true; }
        public void ResetTrigger(string name) { values[Key(name)] = false; }
        public void ResetTrigger(int id) { values[id] = false; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            float n = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            // Layer -1 always means layer 0 here. The normalized time is taken as seconds already
            // played, with no scaling by clip length.
            states[System.Math.Max(layer, 0)] = (stateNameHash, Time.time - n);
        }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float transitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void Rebind() { values.Clear(); states.Clear(); }
        /// <summary>
        /// Does nothing here: neither time nor states advance, unlike Unity's manual update.
        /// </summary>
        public void Update(float deltaTime) { }
        /// <summary>
        /// Always false here, since no transitions run.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!states.TryGetValue(layerIndex, out var s)) s = (StringToHash(runtimeAnimatorController?.defaultState ?? "Idle"), 0f);
            // normalizedTime counts seconds times speed, not the share of the clip that has
            // played. Example: Play(h, 0, 0.5f) at time 10, read at time 11, gives (11 - 9.5) * 1
            // = 1.5, whatever the clip's length. A layer that was never played reports its
            // starting state with a start of 0.
            return new AnimatorStateInfo(s.hash, (Time.time - s.start) * speed, 1f);
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clips = runtimeAnimatorController?.animationClips;
            // A layer that was never played has no clips here, although its state info names the
            // starting state; Unity would list that state's clips.
            if (clips == null || !states.TryGetValue(layerIndex, out var s)) return new AnimatorClipInfo[0];
            var clip = clips.FirstOrDefault(c => c != null && StringToHash(c.name) == s.hash);
            return clip != null ? new[] { new AnimatorClipInfo(clip, 1f) } : new AnimatorClipInfo[0];
        }

        // Finds the humanoid bone among the children by its name (e.g. "LeftHand", "mixamorig:LeftHand").
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (!isHuman) return null;
            string bone = humanBoneId.ToString();
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == bone || t.name.EndsWith(":" + bone) || t.name.EndsWith("_" + bone) || t.name.EndsWith(" " + bone));
        }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { var g = IK(goal); ik[goal] = (goalPosition, g.r, g.pw, g.rw); }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { var g = IK(goal); ik[goal] = (g.p, goalRotation, g.pw, g.rw); }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { var g = IK(goal); ik[goal] = (g.p, g.r, value, g.rw); }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { var g = IK(goal); ik[goal] = (g.p, g.r, g.pw, value); }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return IK(goal).p; }
        private (Vector3 p, Quaternion r, float pw, float rw) IK(AvatarIKGoal goal) { return ik.TryGetValue(goal, out var g) ? g : (Vector3.zero, Quaternion.identity, 0f, 0f); }
        public Vector3 lookAtPosition { get; private set; }
        public void SetLookAtPosition(Vector3 lookAtPosition) { this.lookAtPosition = lookAtPosition; }
        /// <summary>
        /// Every weight is ignored here.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
    }

    public struct AnimatorStateInfo
    {
        private readonly int hash;
        /// <summary>
        /// length is always 1, speed 1 and loop false here, whatever the clip.
        /// </summary>
        public AnimatorStateInfo(int hash, float normalizedTime, float length) { this.hash = hash; this.normalizedTime = normalizedTime; this.length = length; speed = 1f; loop = false; }
        public int shortNameHash { get { return hash; } }
        public int nameHash { get { return hash; } }
        public float normalizedTime { get; }
        public float length { get; }
        public float speed { get; }
        public bool loop { get; }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash || name != null && name.Contains('.') && Animator.StringToHash(name.Substring(name.LastIndexOf('.') + 1)) == hash; }
    }

    public struct AnimatorClipInfo
    {
        public AnimatorClipInfo(AnimationClip clip, float weight) { this.clip = clip; this.weight = weight; }
        public AnimationClip clip { get; }
        public float weight { get; }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
}
