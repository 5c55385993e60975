// Stand-in for Unity's UnityEngine.Events.UnityEvent: runtime listeners only (not copied by Instantiate, as Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Listeners.Add(call);
    }
}
