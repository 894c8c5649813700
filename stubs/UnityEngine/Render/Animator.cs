// Stand-in for UnityEngine's Animator: it remembers the state last played and animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, string> _states = new Dictionary<int, string>();

        public void Play(string stateName, int layer, float normalizedTime = float.NegativeInfinity) => _states[layer] = stateName;

        public void StopPlayback() { }

        /// <summary>
        /// Parameter values are dropped here, unlike Unity, which stores them.
        /// </summary>
        public void SetFloat(string name, float value) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(_states.TryGetValue(layerIndex, out string s) ? s : null);
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name) { _name = name; }

        public bool IsName(string name) => _name == name;
    }
}
