// Host-only driver standing in for Unity's player loop (scene load, frames, messages, coroutines, triggers, destroys); not a Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Set by Application.Quit().</summary>
        public static bool quitRequested;

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Component> s_Components = new List<Component>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static string[] s_Layers = DefaultLayers();

        static int s_DeferDepth;
        static readonly List<KeyValuePair<Object, float>> s_DelayedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Object> s_PendingDestroys = new List<Object>();
        static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_Contacts = new Dictionary<long, KeyValuePair<Collider, Collider>>();
        static readonly List<AnimationEventCall> s_AnimationEvents = new List<AnimationEventCall>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();

        struct AnimationEventCall
        {
            public Animator animator;
            public float time;
            public string message;
        }

        static string[] DefaultLayers() => new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>Objects created until EndScene are the scene; their Awake waits for EndScene.</summary>
        public static void BeginScene() { s_DeferDepth++; }

        /// <summary>Runs Awake on every active component of the scene, in creation order.</summary>
        public static void EndScene()
        {
            s_DeferDepth--;
            WakePending();
        }

        /// <summary>Marks a hierarchy as an asset: never updated or found, no messages; Instantiate makes live copies.</summary>
        public static void MakePrefab(GameObject root)
        {
            root.m_IsPrefab = true;
            foreach (Transform child in root.m_Transform.m_Children) MakePrefab(child.m_GameObject);
        }

        /// <summary>The layer table: index = layer number.</summary>
        public static void SetLayers(params string[] namesByIndex) { s_Layers = (string[])namesByIndex.Clone(); }

        /// <summary>Destroys everything and clears time, input, layers, bundles and the PlayerPrefs cache.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects) go.m_Destroyed = true;
            foreach (Component c in s_Components) c.m_Destroyed = true;
            s_Objects.Clear();
            s_Components.Clear();
            s_Coroutines.Clear();
            s_DelayedDestroys.Clear();
            s_PendingDestroys.Clear();
            s_Contacts.Clear();
            s_AnimationEvents.Clear();
            s_DeferDepth = 0;
            s_Layers = DefaultLayers();
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            AssetBundle.ResetAll();
            PlayerPrefs.ResetCache();
            Screen.Reset();
            QualitySettings.Reset();
            AudioListener.volume = 1f;
            ServiceStandIns.Reset();
        }

        /// <summary>One frame of dt unscaled seconds.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (Component c in s_Components)
                if (c is MonoBehaviour mb && !mb.m_GameObject.m_IsPrefab) behaviours.Add(mb);

            foreach (MonoBehaviour mb in behaviours)
                if (!mb.m_Started && mb.m_Awoken && !mb.m_Destroyed && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Call(mb, "Start", null);
                }
            // Only Start and Update are sent each frame here, while Unity also sends FixedUpdate
            // and LateUpdate.
            foreach (MonoBehaviour mb in behaviours)
                if (mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) Call(mb, "Update", null);

            RunCoroutines();
            // Triggers are checked once per frame here, after Update and coroutines, while in
            // Unity they come from the physics step, which runs before Update.
            RunTriggers();
            RunAnimationEvents();
            RunDestroys();
            Input.EndFrame();
        }

        // ---- Messages ----

        /// <summary>Calls a method by name (any visibility, declared on the script's own classes); false if there is none.</summary>
        internal static bool Call(Component target, string method, object arg)
        {
            MethodInfo mi = FindMethod(target.GetType(), method, arg != null);
            if (mi == null) return false;
            // An exception from the method is not caught here, so it leaves Step and ends the rest
            // of that frame's work. Unity logs a script's exception and goes on with the next
            // script.
            mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, mi.GetParameters().Length == 0 ? null : new[] { arg }, null);
            return true;
        }

        // Without an argument only a method without parameters fits (as Unity); with one, a one-parameter method first.
        static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            (Type, string, bool) key = (type, name, withArg);
            if (s_Methods.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo none = null, one = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 && none == null) none = m;
                    if (n == 1 && one == null) one = m;
                }
            return s_Methods[key] = withArg ? one ?? none : none;
        }

        // ---- Awake / activation ----

        static void Wake(Component c)
        {
            c.m_Awoken = true;
            if (c is MonoBehaviour mb) Call(mb, "Awake", null);
        }

        static bool CanWake(Component c) => !c.m_Awoken && !c.m_Destroyed && !c.m_GameObject.m_IsPrefab && c.m_GameObject.activeInHierarchy;

        static void WakePending()
        {
            if (s_DeferDepth > 0) return;
            foreach (Component c in s_Components.ToArray())
                if (CanWake(c)) Wake(c);
        }

        /// <summary>Runs f with Awake deferred until it returns (for assets the host makes on demand).</summary>
        internal static T Deferred<T>(Func<T> f)
        {
            s_DeferDepth++;
            try { return f(); }
            finally { s_DeferDepth--; WakePending(); }
        }

        internal static void ComponentAdded(Component c)
        {
            if (s_DeferDepth == 0 && CanWake(c)) Wake(c);
        }

        internal static void WakeNew(List<Component> created)
        {
            if (s_DeferDepth > 0) return;
            foreach (Component c in created)
                if (CanWake(c)) Wake(c);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (go.m_IsPrefab || s_DeferDepth > 0) return;
            List<GameObject> affected = new List<GameObject>();
            CollectActiveSelf(go, affected);
            foreach (GameObject g in affected)
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    // No OnEnable or OnDisable is sent here, unlike Unity.
                    if (active && !c.m_Awoken) Wake(c);
                    else if (!active && c is MonoBehaviour mb) StopCoroutines(mb);
                }
        }

        static void CollectActiveSelf(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
                if (child.m_GameObject.m_ActiveSelf) CollectActiveSelf(child.m_GameObject, list);
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine };
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == mb) co.m_Done = true;
        }

        static void Advance(Coroutine co)
        {
            if (!co.m_Routine.MoveNext())
            {
                co.m_Done = true;
                return;
            }
            object wait = co.m_Routine.Current;
            co.m_WaitFrame = Time.frameCount;
            if (wait is WaitForSeconds ws) co.m_ResumeTime = Time.time + ws.m_Seconds;
            co.m_Wait = wait;
        }

        static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co.m_WaitFrame) return false;
            switch (co.m_Wait)
            {
                case WaitForSeconds _: return Time.time >= co.m_ResumeTime;
                case Coroutine c: return c.m_Done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                // Any other value, a nested IEnumerator included, resumes on the next frame here,
                // while Unity runs a yielded IEnumerator as a nested coroutine and waits for it.
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy) co.m_Done = true;
                else if (Ready(co)) Advance(co);
            }
            s_Coroutines.RemoveAll(co => co.m_Done);
        }

        // ---- Triggers ----

        static bool Live(Collider c) => !c.m_Destroyed && !c.m_GameObject.m_IsPrefab && c.m_GameObject.activeInHierarchy && !DestroyPending(c);

        // Destroyed this frame: gone before the next physics step in Unity, so it makes no contact.
        static bool DestroyPending(Collider c)
        {
            if (s_PendingDestroys.Contains(c)) return true;
            for (Transform t = c.transform; t != null; t = t.parent)
                if (s_PendingDestroys.Contains(t.gameObject)) return true;
            return false;
        }

        static void RunTriggers()
        {
            List<Collider> colliders = new List<Collider>();
            foreach (Component c in s_Components)
                if (c is Collider col && Live(col)) colliders.Add(col);

            Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            Bounds[] bounds = colliders.ConvertAll(c => c.bounds).ToArray();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Overlapping bounding boxes with a trigger on either side make contact here.
                    // Unity also needs a Rigidbody on one of them, applies the layer collision
                    // matrix and tests the real shapes.
                    if ((a.m_IsTrigger || b.m_IsTrigger) && a.m_GameObject != b.m_GameObject && bounds[i].Intersects(bounds[j]))
                    {
                        if (a.m_InstanceId > b.m_InstanceId) { Collider t = a; a = b; b = t; }
                        now[((long)a.m_InstanceId << 32) | (uint)b.m_InstanceId] = new KeyValuePair<Collider, Collider>(a, b);
                    }
                }

            List<KeyValuePair<Collider, Collider>> exits = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> kv in s_Contacts)
                if (!now.ContainsKey(kv.Key)) exits.Add(kv.Value);
            List<KeyValuePair<Collider, Collider>> enters = new List<KeyValuePair<Collider, Collider>>();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> kv in now)
                if (!s_Contacts.ContainsKey(kv.Key)) enters.Add(kv.Value);
            s_Contacts.Clear();
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> kv in now) s_Contacts.Add(kv.Key, kv.Value);

            // A contact whose collider was destroyed or deactivated ends silently.
            foreach (KeyValuePair<Collider, Collider> pair in exits)
                if (Live(pair.Key) && Live(pair.Value)) SendContact(pair, "OnTriggerExit");
            // Only enter and exit are sent here, while Unity also sends OnTriggerStay on each
            // physics step while a contact lasts.
            foreach (KeyValuePair<Collider, Collider> pair in enters)
                if (Live(pair.Key) && Live(pair.Value)) SendContact(pair, "OnTriggerEnter");
        }

        // Every MonoBehaviour on each object gets the message with the other collider (Unity sends to disabled ones too).
        static void SendContact(KeyValuePair<Collider, Collider> pair, string message)
        {
            foreach (Component c in pair.Key.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && Live(pair.Value)) Call(mb, message, pair.Value);
            foreach (Component c in pair.Value.m_GameObject.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && Live(pair.Key)) Call(mb, message, pair.Key);
        }

        // ---- Animation events ----

        internal static void ScheduleAnimationEvent(Animator animator, float delay, string message)
            => s_AnimationEvents.Add(new AnimationEventCall { animator = animator, time = Time.unscaledTime + delay, message = message });

        static void RunAnimationEvents()
        {
            List<AnimationEventCall> due = s_AnimationEvents.FindAll(e => e.time <= Time.unscaledTime);
            s_AnimationEvents.RemoveAll(e => e.time <= Time.unscaledTime);
            foreach (AnimationEventCall e in due)
                if (!e.animator.m_Destroyed && e.animator.isActiveAndEnabled)
                    e.animator.m_GameObject.SendMessage(e.message);
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) s_DelayedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else s_PendingDestroys.Add(obj);
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in s_DelayedDestroys)
                if (d.Value <= Time.time) s_PendingDestroys.Add(d.Key);
            s_DelayedDestroys.RemoveAll(d => d.Value <= Time.time);
            foreach (Object obj in s_PendingDestroys) DestroyNow(obj);
            s_PendingDestroys.Clear();
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                CollectAll(go, all);
                Transform t = go.m_Transform;
                if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                foreach (GameObject g in all)
                {
                    // No OnDestroy is sent here, while Unity sends it to each script of a
                    // destroyed object.
                    g.m_Destroyed = true;
                    foreach (Component c in g.m_Components) c.m_Destroyed = true;
                }
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                c.m_GameObject.m_Components.Remove(c);
                c.m_Destroyed = true;
            }
            else obj.m_Destroyed = true;
        }

        static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) CollectAll(child.m_GameObject, list);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>The sum of the host's steps, so runs repeat.</summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // deltaTime is dt times timeScale with no upper limit here, while Unity caps it at
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
