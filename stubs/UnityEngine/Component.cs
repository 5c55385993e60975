// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour and the coroutine yield types.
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

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        /// <summary>
        /// Only flips the flag here, while Unity also sends OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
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

    /// <summary>
    /// Unlike Unity's, this is not an IEnumerator, and only EngineHost's keepWaiting check drives
    /// it.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
}
