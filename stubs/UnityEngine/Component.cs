// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour and the coroutine yield types.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.m_Transform;
        public override string name { get => m_GameObject.m_Name; set => m_GameObject.m_Name = value; }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string t) => m_GameObject.tag == t;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                EngineHost.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.m_Done = true; }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in EngineHost.s_Coroutines)
                if (c.m_Owner == this && c.m_Routine == routine) c.m_Done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.s_Coroutines)
                if (c.m_Owner == this && c.m_InvokeName == null) c.m_Done = true;
        }

        /// <summary>Calls the method after time seconds of game time.</summary>
        public void Invoke(string methodName, float time)
            => EngineHost.StartCoroutine(this, InvokeLater(methodName, time), methodName);

        IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            EngineHost.Call(this, methodName, null);
        }

        public void CancelInvoke()
        {
            foreach (Coroutine c in EngineHost.s_Coroutines)
                if (c.m_Owner == this && c.m_InvokeName != null) c.m_Done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_InvokeName;
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_ResumeTime;
        internal bool m_Done;
    }

    /// <summary>Waits in scaled game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
}
