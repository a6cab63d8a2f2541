// Stand-in for Unity's animation: an Animator keeps the parameters it is given and a current state hash;
// clips have a length and sample nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
        /// <summary>The state the stand-in reports as playing; the host may set it.</summary>
        [NonSerialized] public int stateHash;
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = 23;
                foreach (var ch in name) h = h * 31 + ch;
                return h;
            }
        }
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetTrigger(string name) => triggers.Add(name);
        public bool IsTriggered(string name) => triggers.Contains(name);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { nameHash = stateHash };
    }

    public class AnimationClip : Object
    {
        public float length = 1;
        public void SampleAnimation(GameObject go, float time) { }
    }
}
