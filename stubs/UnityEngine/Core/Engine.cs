// The headless engine: boot (runtime-initialize hooks), frame loop, lifecycle messages, coroutines, destroys, shutdown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.Headless
{
    public static partial class Engine
    {
        public static string[] Args = new string[0];
        public static bool QuitRequested { get; internal set; }
        public static event Action BeforeUpdate;
        public static event Action EndOfFrame;

        enum M { Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit }
        static readonly string[] names = Enum.GetNames(typeof(M));
        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();
        static readonly List<Component> updaters = new List<Component>();
        static readonly List<(Object obj, float due)> pending = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static bool dirty, booted;

        public static void Boot(Assembly game, string[] args, string persistentDataPath = null)
        {
            if (booted) Shutdown();
            booted = true;
            Args = args ?? new string[0];
            Application.Setup(game, persistentDataPath);
            var hooks = new List<MethodInfo>();
            Type[] types;
            try { types = game.GetTypes(); } catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
            foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) hooks.Add(m);
            // Every load type other than AfterSceneLoad runs in the first pass, in reflection
            // order. Unity instead runs SubsystemRegistration, AfterAssembliesLoaded and
            // BeforeSplashScreen in that order ahead of BeforeSceneLoad. Only the game assembly is
            // searched here, while Unity searches every loaded script assembly.
            foreach (bool after in new[] { false, true })
                foreach (var m in hooks)
                    if ((m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == RuntimeInitializeLoadType.AfterSceneLoad) == after)
                        try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            SceneManager.RaiseLoaded();
        }

        public static void Step(float dt)
        {
            Time.Advance(dt);
            BeforeUpdate?.Invoke();
            for (int i = 0; i < updaters.Count; i++)
            {
                var c = updaters[i];
                if (!c.started && c.onEnabled && !c.destroyed) { c.started = true; Send(c, M.Start); }
            }
            Each(M.Update);
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = coroutines[i];
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (Ready(co)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
            Each(M.LateUpdate);
            if (!Application.isBatchMode) Each(M.OnGUI);
            var due = pending.FindAll(p => p.due <= Time.time);
            pending.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) if (p.obj) Kill(p.obj);
            if (dirty) { dirty = false; updaters.RemoveAll(c => c.destroyed); GameObject.all.RemoveAll(g => g.destroyed); }
            EndOfFrame?.Invoke();
        }

        static void Each(M m)
        {
            int n = updaters.Count;
            for (int i = 0; i < n; i++) { var c = updaters[i]; if (c.started && c.onEnabled && !c.destroyed) Send(c, m); }
        }

        public static void Run(int fps = 60)
        {
            var regs = new List<PosixSignalRegistration>();
            foreach (var s in new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM })
                regs.Add(PosixSignalRegistration.Create(s, ctx => { ctx.Cancel = true; QuitRequested = true; }));
            var sw = Stopwatch.StartNew();
            double period = 1.0 / Math.Max(1, fps), next = period, last = 0;
            while (!QuitRequested)
            {
                double now = sw.Elapsed.TotalSeconds;
                if (now < next) { Thread.Sleep(TimeSpan.FromSeconds(next - now)); continue; }
                next += period;
                if (next < now) next = now;
                Step((float)(now - last));
                last = now;
            }
            foreach (var r in regs) r.Dispose();
        }

        public static void Shutdown()
        {
            foreach (var g in GameObject.all.ToArray())
                foreach (var c in g.components.ToArray()) if (!c.destroyed) Send(c, M.OnApplicationQuit);
            foreach (var g in GameObject.all.ToArray()) if (g.transform.parentT == null) Kill(g);
            foreach (var g in GameObject.all.ToArray()) Kill(g);
            GameObject.all.Clear(); updaters.Clear(); pending.Clear(); coroutines.Clear();
            PlayerPrefs.Unload(); SceneManager.Reset(); Time.Reset(); Screen.Reset(); AudioListener.volume = 1f;
            QuitRequested = false; dirty = false; booted = false;
        }

        internal static void Register(Component c)
        {
            var t = c.GetType();
            if (!cache.TryGetValue(t, out var ms))
            {
                cache[t] = ms = new MethodInfo[names.Length];
                for (int i = 0; i < names.Length; i++)
                    for (var b = t; b != typeof(Component) && ms[i] == null; b = b.BaseType)
                    {
                        var m = b.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        // Only parameterless methods that return void are bound, so an IEnumerator
                        // Start is never run, whereas Unity starts it as a coroutine.
                        if (m != null && m.ReturnType == typeof(void)) ms[i] = m;
                    }
            }
            for (int i = 0; i < ms.Length; i++)
                if (ms[i] != null) (c.msg ??= new Action[ms.Length])[i] = (Action)ms[i].CreateDelegate(typeof(Action), c);
            if (c.msg != null && (c.msg[2] ?? c.msg[3] ?? c.msg[4] ?? c.msg[5]) != null) updaters.Add(c);
        }

        static void Send(Component c, M m)
        {
            var a = c.msg?[(int)m];
            if (a != null) try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.gone || c.gameObject is null) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true; Send(c, M.Awake);
                if (c.destroyed) return;
                active = c.gameObject.activeInHierarchy;
            }
            bool on = active && c.On;
            if (on == c.onEnabled) return;
            c.onEnabled = on;
            if (!active) foreach (var co in coroutines) if (ReferenceEquals(co.owner, c)) co.done = true;
            Send(c, on ? M.OnEnable : M.OnDisable);
        }

        internal static void Refresh(GameObject g)
        {
            if (g.destroyed) return;
            foreach (var c in g.components.ToArray()) Refresh(c);
            foreach (var t in g.transform.children.ToArray()) Refresh(t.gameObject);
        }

        internal static void DestroyLater(Object o, float t) => pending.Add((o, Time.time + Math.Max(0f, t)));

        internal static void Kill(Object o)
        {
            if (o.destroyed) return;
            dirty = true;
            if (o is GameObject g)
            {
                foreach (var c in g.GetComponentsInChildren<Component>(true)) c.gone = true;
                Off(g);
                g.transform.parentT?.children.Remove(g.transform);
                Mark(g);
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component c) { c.gone = true; Off(c); c.gameObject.components.Remove(c); c.destroyed = true; }
            else o.destroyed = true;
        }
        static void Off(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Off(c);
            foreach (var t in g.transform.children.ToArray()) Off(t.gameObject);
        }
        static void Off(Component c)
        {
            if (c.onEnabled) { c.onEnabled = false; Send(c, M.OnDisable); }
            if (c.awoken) Send(c, M.OnDestroy);
        }
        static void Mark(GameObject g)
        {
            foreach (var c in g.components) c.destroyed = true;
            foreach (var t in g.transform.children) Mark(t.gameObject);
            g.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb };
            co.stack.Push(routine);
            Advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var it = co.stack.Peek();
                bool more;
                try { more = it.MoveNext(); } catch (Exception e) { Debug.LogException(e); break; }
                if (!more) { co.stack.Pop(); continue; }
                var y = it.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.until = y is WaitForSeconds w ? Time.time + w.seconds : y is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.waitTime : 0f;
                return;
            }
            co.done = true;
        }

        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitForSeconds _ => Time.time >= co.until,
            WaitForSecondsRealtime _ => Time.realtimeSinceStartup >= co.until,
            AsyncOperation a => a.isDone,
            Coroutine c => c.done,
            _ => true
        };
    }
}
