// Stand-in for the engine's object world (UnityEngine): registries, component lifecycle (Awake/OnEnable/Start/Update/OnDisable/OnDestroy), destruction and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class World
    {
        internal sealed class Callbacks
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy;
        }

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<(Object target, float due)> destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<Type, Callbacks> callbackCache = new Dictionary<Type, Callbacks>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static bool hooked;
        private static float fixedAccumulator;
        internal static int suppressLifecycle;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.BehaviourStart += RunStarts;
            EngineLoop.BehaviourUpdate += RunUpdates;
            EngineLoop.BehaviourLateUpdate += RunLateUpdates;
            EngineLoop.BehaviourEndOfFrame += () => Coroutines.Tick(Coroutines.Phase.EndOfFrame);
            EngineLoop.FrameCleanup += Cleanup;
            EngineLoop.Resetting += Reset;
        }

        private static void Reset()
        {
            foreach (var go in gameObjects)
            {
                foreach (var c in go.components) c.isDestroyed = true;
                go.isDestroyed = true;
            }
            foreach (var so in scriptableObjects) so.isDestroyed = true;
            gameObjects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            scriptableObjects.Clear();
            destroyQueue.Clear();
            fixedAccumulator = 0;
            beforeSceneRan = afterSceneRan = false;
            suppressLifecycle = 0;
            Coroutines.Reset();
            Invoker.Reset();
            SceneManager.ResetScenes();
            Time.ResetTime();
            Resources.ResetCache();
            PlayerPrefs.ResetMemory();
            Application.ResetState();
            Input.ResetState();
            Debug.ResetCounts();
        }

        internal static IEnumerable<Type> SafeTypes(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // ---- registries ----

        internal static void RegisterGameObject(GameObject go)
        {
            Hook();
            gameObjects.Add(go);
        }

        /// <summary>Turns a new GameObject into a prefab-like asset: outside every scene and the object lists.</summary>
        internal static void MakeAsset(GameObject go)
        {
            SceneManager.DetachRoot(go);
            go.isAsset = true;
            gameObjects.Remove(go);
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            Hook();
            scriptableObjects.Add(so);
        }

        internal static IEnumerable<GameObject> LiveGameObjects() => gameObjects.Where(g => !g.isDestroyed).ToList();

        internal static IEnumerable<MonoBehaviour> LiveBehaviours() => behaviours.Where(b => !b.isDestroyed).ToList();

        internal static IEnumerable<GameObject> SelfAndDescendants(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject == null) continue;
                foreach (var d in SelfAndDescendants(child.gameObject)) yield return d;
            }
        }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject)) return LiveGameObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<Object>();
            var result = new List<Object>();
            if (type.IsAssignableFrom(typeof(GameObject)))
                result.AddRange(LiveGameObjects().Where(g => includeInactive || g.activeInHierarchy));
            foreach (var go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (var so in scriptableObjects)
                if (!so.isDestroyed && type.IsInstanceOfType(so)) result.Add(so);
            return result;
        }

        internal static IEnumerable<Component> InChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            foreach (var c in go.components.ToList())
                if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            foreach (var child in go.transform.children.ToList())
            {
                if (child.gameObject == null) continue;
                foreach (var c in InChildren(child.gameObject, type, includeInactive)) yield return c;
            }
        }

        internal static IEnumerable<Component> InParent(GameObject go, Type type, bool includeInactive)
        {
            for (var t = go.transform; t != null; t = t.parentField)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components.ToList())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- components ----

        internal static Component AddComponent(GameObject go, Type type, bool lifecycle)
        {
            if (go == null) throw new MissingReferenceException("The GameObject has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogError($"AddComponent: '{type}' is not a concrete Component type.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transformField is RectTransform)) ReplaceWithRectTransform(go);
                return type.IsInstanceOfType(go.transformField) ? go.transformField : null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.components.Any(c => !c.isDestroyed && c.GetType() == type))
            {
                Debug.LogWarning($"Can't add component '{type.Name}' to {go.name} because such a component is already added.");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && rt != type && go.GetComponent(rt) == null) AddComponent(go, rt, lifecycle);
            }
            var component = CreateRaw(go, type);
            SerializationRules.InitFields(component);
            if (component is MonoBehaviour mb && lifecycle) Refresh(mb);
            return component;
        }

        /// <summary>Creates and attaches a component: no required components, no field defaults, no lifecycle yet.</summary>
        internal static Component CreateRaw(GameObject go, Type type)
        {
            var component = (Component)NewComponent(type);
            component.gameObjectField = go;
            go.components.Add(component);
            if (component is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                pendingStart.Add(mb);
            }
            return component;
        }

        /// <summary>A script with only constructors taking arguments is made as the engine makes it: none of its own runs,
        /// the engine's base classes are set up.</summary>
        private static object NewComponent(Type type)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (type.GetConstructor(any, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            var component = RuntimeHelpers.GetUninitializedObject(type);
            var baseType = type.BaseType;
            while (baseType.GetConstructor(any, null, Type.EmptyTypes, null) == null)
                baseType = baseType.BaseType;
            baseType.GetConstructor(any, null, Type.EmptyTypes, null).Invoke(component, null);
            return component;
        }

        internal static void ReplaceWithRectTransform(GameObject go)
        {
            var old = go.transformField;
            var rt = new RectTransform
            {
                gameObjectField = go,
                parentField = old.parentField,
                localPositionField = old.localPositionField,
                localRotationField = old.localRotationField,
                localScaleField = old.localScaleField
            };
            rt.children.AddRange(old.children);
            foreach (var c in rt.children) c.parentField = rt;
            if (old.parentField != null)
            {
                var i = old.parentField.children.IndexOf(old);
                old.parentField.children[i] = rt;
            }
            go.components[go.components.IndexOf(old)] = rt;
            go.transformField = rt;
            old.isDestroyed = true;
        }

        // ---- lifecycle ----

        internal static Callbacks CallbacksOf(Type type)
        {
            if (callbackCache.TryGetValue(type, out var cb)) return cb;
            cb = new Callbacks
            {
                Awake = FindMethod(type, "Awake", 0),
                OnEnable = FindMethod(type, "OnEnable", 0),
                Start = FindMethod(type, "Start", 0),
                Update = FindMethod(type, "Update", 0),
                LateUpdate = FindMethod(type, "LateUpdate", 0),
                FixedUpdate = FindMethod(type, "FixedUpdate", 0),
                OnDisable = FindMethod(type, "OnDisable", 0),
                OnDestroy = FindMethod(type, "OnDestroy", 0)
            };
            callbackCache[type] = cb;
            return cb;
        }

        /// <summary>An instance method declared on the type or its bases (scripts only, not the engine's own bases).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (methodCache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        internal static object Call(object target, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }

        /// <summary>Brings a behaviour's callbacks in line with its state: Awake once active, OnEnable/OnDisable as it turns on/off.</summary>
        internal static void Refresh(MonoBehaviour b)
        {
            if (suppressLifecycle > 0 || b.isDestroyed || b.destroyCalled || b.gameObjectField == null) return;
            var cb = CallbacksOf(b.GetType());
            var active = b.gameObjectField.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, cb.Awake);
                if (b.isDestroyed || b.destroyCalled) return;
                active = b.gameObjectField.activeInHierarchy;
            }
            var want = active && b.enabledField;
            if (want && !b.enableCalled)
            {
                b.enableCalled = true;
                Call(b, cb.OnEnable);
            }
            else if (!want && b.enableCalled)
            {
                b.enableCalled = false;
                Call(b, cb.OnDisable);
            }
            if (!active) Coroutines.StopAll(b);
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (suppressLifecycle > 0 || go.isDestroyed) return;
            var list = new List<MonoBehaviour>();
            foreach (var g in SelfAndDescendants(go))
                foreach (var c in g.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            foreach (var mb in list) Refresh(mb);
            foreach (var g in SelfAndDescendants(go).ToList())
                foreach (var c in g.components.ToList())
                    if (c is Behaviour b && !(c is MonoBehaviour)) b.OnEnabledChanged();
        }

        internal static void StartScriptableObject(ScriptableObject so)
        {
            RegisterScriptableObject(so);
            var cb = CallbacksOf(so.GetType());
            Call(so, cb.Awake);
            so.enableCalled = true;
            Call(so, cb.OnEnable);
        }

        private static void RunStarts()
        {
            if (pendingStart.Count == 0) return;
            foreach (var b in pendingStart.ToList())
            {
                if (b.isDestroyed)
                {
                    pendingStart.Remove(b);
                    continue;
                }
                if (!b.enableCalled || b.started) continue;
                b.started = true;
                pendingStart.Remove(b);
                var result = Call(b, CallbacksOf(b.GetType()).Start);
                if (result is System.Collections.IEnumerator routine && !b.isDestroyed) b.StartCoroutine(routine);
            }
        }

        private static void RunUpdates()
        {
            var fixedStep = Time.fixedDeltaTime > 0 ? Time.fixedDeltaTime : 0.02f;
            fixedAccumulator += Math.Min(Time.deltaTime, Time.maximumDeltaTime);
            var snapshot = behaviours.ToArray();
            while (fixedAccumulator >= fixedStep)
            {
                fixedAccumulator -= fixedStep;
                Time.inFixedTimeStep = true;
                foreach (var b in snapshot) Tick(b, CallbacksOf(b.GetType()).FixedUpdate);
                Time.inFixedTimeStep = false;
                Coroutines.Tick(Coroutines.Phase.Fixed);
            }
            foreach (var b in snapshot) Tick(b, CallbacksOf(b.GetType()).Update);
            Invoker.Tick();
            Coroutines.Tick(Coroutines.Phase.Update);
        }

        private static void RunLateUpdates()
        {
            foreach (var b in behaviours.ToArray()) Tick(b, CallbacksOf(b.GetType()).LateUpdate);
        }

        private static void Tick(MonoBehaviour b, MethodInfo m)
        {
            if (m == null || b.isDestroyed || !b.started || !b.enableCalled) return;
            Call(b, m);
        }

        /// <summary>Sends an application message (OnApplicationQuit/Pause/Focus) to every live script that has it.</summary>
        internal static void Broadcast(string methodName, params object[] args)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.isDestroyed || !b.awoken) continue;
                var m = FindMethod(b.GetType(), methodName, args.Length);
                if (m != null) Call(b, m, args);
            }
        }

        internal static bool SendMessage(GameObject go, string methodName, object value)
        {
            var any = false;
            foreach (var c in go.components.ToList())
            {
                if (!(c is MonoBehaviour mb) || mb.isDestroyed) continue;
                var m = value != null ? FindMethod(mb.GetType(), methodName, 1) : null;
                if (m != null)
                {
                    any = true;
                    Call(mb, m, value);
                    continue;
                }
                m = FindMethod(mb.GetType(), methodName, 0);
                if (m == null && value == null)
                {
                    m = FindMethod(mb.GetType(), methodName, 1);
                    if (m != null)
                    {
                        any = true;
                        var p = m.GetParameters()[0].ParameterType;
                        Call(mb, m, p.IsValueType ? Activator.CreateInstance(p) : null);
                        continue;
                    }
                }
                if (m != null)
                {
                    any = true;
                    Call(mb, m);
                }
            }
            return any;
        }

        // ---- destruction ----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.isDestroyed || obj.destroyQueued) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Hook();
            obj.destroyQueued = true;
            destroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        private static void Cleanup()
        {
            if (destroyQueue.Count > 0)
            {
                var now = Time.time;
                var due = destroyQueue.Where(e => e.due <= now).ToList();
                destroyQueue.RemoveAll(e => e.due <= now);
                foreach (var e in due) DestroyNow(e.target);
            }
            SceneManager.ProcessPending();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    var cb = CallbacksOf(so.GetType());
                    if (so.enableCalled)
                    {
                        so.enableCalled = false;
                        Call(so, cb.OnDisable);
                    }
                    Call(so, cb.OnDestroy);
                    so.isDestroyed = true;
                    scriptableObjects.Remove(so);
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = SelfAndDescendants(go).ToList();
            foreach (var g in all) g.destroyQueued = true;
            foreach (var g in all)
                foreach (var c in g.components.ToList())
                    if (c is MonoBehaviour mb && mb.enableCalled && !mb.isDestroyed)
                    {
                        mb.enableCalled = false;
                        Call(mb, CallbacksOf(mb.GetType()).OnDisable);
                    }
            foreach (var g in all)
                foreach (var c in g.components.ToList())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyCalled && !mb.isDestroyed)
                    {
                        mb.destroyCalled = true;
                        Call(mb, CallbacksOf(mb.GetType()).OnDestroy);
                    }
            if (go.isDestroyed) return;
            var t = go.transformField;
            var parent = t.parentField;
            if (parent != null) parent.children.Remove(t);
            else SceneManager.DetachRoot(go);
            foreach (var g in all)
            {
                foreach (var c in g.components.ToList()) Forget(c);
                g.isDestroyed = true;
                gameObjects.Remove(g);
            }
            if (parent != null) NotifyChildrenChanged(parent.gameObject);
        }

        /// <summary>OnTransformChildrenChanged on the scripts of a GameObject whose children changed.</summary>
        internal static void NotifyChildrenChanged(GameObject go)
        {
            if (suppressLifecycle > 0 || go == null || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToList())
            {
                if (!(c is MonoBehaviour mb) || mb.isDestroyed || !mb.awoken) continue;
                var m = FindMethod(mb.GetType(), "OnTransformChildrenChanged", 0);
                if (m != null) Call(mb, m);
            }
        }

        private static List<(MethodInfo method, RuntimeInitializeLoadType when)> initializers;
        private static bool beforeSceneRan, afterSceneRan;

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] static methods once, around the first scene load.</summary>
        internal static void RunInitializers(bool afterScene)
        {
            if (afterScene ? afterSceneRan : beforeSceneRan) return;
            if (afterScene) afterSceneRan = true;
            else beforeSceneRan = true;
            if (initializers == null)
            {
                initializers = new List<(MethodInfo, RuntimeInitializeLoadType)>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var n = asm.GetName().Name ?? "";
                    if (asm.IsDynamic || n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal) ||
                        n.StartsWith("Newtonsoft", StringComparison.Ordinal) || n.StartsWith("xunit", StringComparison.Ordinal) || n == "netstandard" || n == "mscorlib") continue;
                    foreach (var type in SafeTypes(asm))
                    {
                        if (type.ContainsGenericParameters) continue;
                        foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                            if (attr != null && m.GetParameters().Length == 0) initializers.Add((m, attr.loadType));
                        }
                    }
                }
            }
            // Every load type other than AfterSceneLoad runs in the before-scene pass here, while
            // Unity calls its earlier load types, such as the subsystem-registration and
            // assemblies-loaded ones, at their own points ahead of the scene load.
            foreach (var (m, when) in initializers)
                if ((when == RuntimeInitializeLoadType.AfterSceneLoad) == afterScene) Call(null, m);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                var cb = CallbacksOf(mb.GetType());
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Call(mb, cb.OnDisable);
                }
                if (mb.awoken && !mb.destroyCalled)
                {
                    mb.destroyCalled = true;
                    Call(mb, cb.OnDestroy);
                }
            }
            c.gameObjectField?.components.Remove(c);
            Forget(c);
        }

        private static void Forget(Component c)
        {
            c.isDestroyed = true;
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                pendingStart.Remove(mb);
                Coroutines.StopAll(mb);
                Invoker.Cancel(mb, null);
            }
        }
    }
}
