// Stand-in for Unity's UnityEngine.Animator: bool and int parameters only, plus host-given animation events (no clips play).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [Serializable]
        internal class Parameter
        {
            public string name;
            public float value;
        }

        [Serializable]
        internal class AnimationEventRule
        {
            public string parameter;
            public float value;
            public float delay;
            public string message;
        }

        [SerializeField] internal List<Parameter> m_Parameters = new List<Parameter>();
        [SerializeField] internal List<AnimationEventRule> m_Events = new List<AnimationEventRule>();

        /// <summary>Host only: when the parameter is set to value (bool or int),
        /// after delaySeconds of unscaled time the animator's GameObject gets SendMessage(message).</summary>
        public void AddEvent(string parameter, object value, float delaySeconds, string message)
            => m_Events.Add(new AnimationEventRule { parameter = parameter, value = ToFloat(value), delay = delaySeconds, message = message });

        static float ToFloat(object value) => value is bool b ? (b ? 1f : 0f) : Convert.ToSingle(value);

        float Get(string name)
        {
            Parameter p = m_Parameters.Find(x => x.name == name);
            return p == null ? 0f : p.value;
        }

        void Set(string name, float value)
        {
            Parameter p = m_Parameters.Find(x => x.name == name);
            // An unknown name is created here, while Unity's Animator has only the parameters its
            // controller defines and logs a warning for any other name.
            if (p == null) m_Parameters.Add(p = new Parameter { name = name });
            p.value = value;
            foreach (AnimationEventRule e in m_Events)
                if (e.parameter == name && e.value == value) EngineHost.ScheduleAnimationEvent(this, e.delay, e.message);
        }

        public bool GetBool(string name) => Get(name) != 0f;
        public void SetBool(string name, bool value) => Set(name, value ? 1f : 0f);
        public int GetInteger(string name) => (int)Get(name);
        public void SetInteger(string name, int value) => Set(name, value);
    }
}
