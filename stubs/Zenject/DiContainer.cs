// Stand-in for Zenject.DiContainer: bindings, resolution through parent containers, constructor/field/method injection, prefab instantiation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        private static readonly ConditionalWeakTable<object, object> injected = new ConditionalWeakTable<object, object>();

        private readonly List<Binding> bindings = new List<Binding>();
        private readonly Dictionary<Type, List<Binding>> byContract = new Dictionary<Type, List<Binding>>();
        internal readonly Dictionary<object, List<object>> Singletons = new Dictionary<object, List<object>>();
        internal readonly HashSet<object> Creating = new HashSet<object>();
        private int depth;

        public DiContainer() : this(null) { }

        public DiContainer(DiContainer parent)
        {
            ParentContainer = parent;
            BindInstance(this);
        }

        public DiContainer ParentContainer { get; }

        /// <summary>Where new objects of this container go when no parent is given (the project context's object).</summary>
        public Transform DefaultParent { get; set; }

        /// <summary>The scene whose content this container injects (scene contexts only).</summary>
        public Scene? ContextScene { get; set; }

        // ---- binding ----

        internal Binding AddBinding(IEnumerable<Type> contracts, Type concrete)
        {
            var b = new Binding(this) { Concrete = concrete, Order = bindings.Count };
            b.Contracts.AddRange(contracts.Distinct());
            bindings.Add(b);
            foreach (var c in b.Contracts)
            {
                if (!byContract.TryGetValue(c, out var list)) byContract[c] = list = new List<Binding>();
                list.Add(b);
            }
            return b;
        }

        public ConcreteIdBinderGeneric<TContract> Bind<TContract>() =>
            new ConcreteIdBinderGeneric<TContract>(AddBinding(new[] { typeof(TContract) }, null));

        public ConcreteIdBinderGeneric<TContract> BindInstance<TContract>(TContract instance)
        {
            var b = AddBinding(new[] { typeof(TContract) }, null);
            b.Kind = ProviderKind.Instance;
            b.Instance = instance;
            return new ConcreteIdBinderGeneric<TContract>(b);
        }

        public ConcreteIdBinderGeneric<T> BindInterfacesTo<T>() =>
            new ConcreteIdBinderGeneric<T>(AddBinding(typeof(T).GetInterfaces(), typeof(T)));

        public ConcreteIdBinderGeneric<T> BindInterfacesAndSelfTo<T>() =>
            new ConcreteIdBinderGeneric<T>(AddBinding(typeof(T).GetInterfaces().Append(typeof(T)), typeof(T)));

        public FactoryBinder BindFactory<TValue, TFactory>() where TFactory : PlaceholderFactory<TValue> =>
            BindFactoryOf(typeof(TValue), typeof(TFactory), Type.EmptyTypes);

        public FactoryBinder BindFactory<TParam1, TValue, TFactory>() where TFactory : PlaceholderFactory<TParam1, TValue> =>
            BindFactoryOf(typeof(TValue), typeof(TFactory), new[] { typeof(TParam1) });

        public FactoryBinder BindFactory<TParam1, TParam2, TValue, TFactory>() where TFactory : PlaceholderFactory<TParam1, TParam2, TValue> =>
            BindFactoryOf(typeof(TValue), typeof(TFactory), new[] { typeof(TParam1), typeof(TParam2) });

        public FactoryBinder BindFactory<TParam1, TParam2, TParam3, TValue, TFactory>() where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TValue> =>
            BindFactoryOf(typeof(TValue), typeof(TFactory), new[] { typeof(TParam1), typeof(TParam2), typeof(TParam3) });

        public FactoryBinder BindFactory<TParam1, TParam2, TParam3, TParam4, TValue, TFactory>() where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue> =>
            BindFactoryOf(typeof(TValue), typeof(TFactory), new[] { typeof(TParam1), typeof(TParam2), typeof(TParam3), typeof(TParam4) });

        private FactoryBinder BindFactoryOf(Type valueType, Type factoryType, Type[] paramTypes)
        {
            var b = AddBinding(new[] { factoryType }, factoryType);
            b.Kind = ProviderKind.Factory;
            var binder = new FactoryBinder(b, valueType, paramTypes);
            b.FactoryCreator = binder.CreateFactory;
            return binder;
        }

        /// <summary>Runs another installer's bindings into this container.</summary>
        public void Install<TInstaller>() where TInstaller : Installer => Instantiate<TInstaller>().InstallBindings();

        // ---- resolving ----

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        public object Resolve(Type contractType) => ResolveInContext(NewContext(contractType, null, false));

        public TContract ResolveId<TContract>(object identifier) => (TContract)ResolveId(typeof(TContract), identifier);

        public object ResolveId(Type contractType, object identifier) => ResolveInContext(NewContext(contractType, identifier, false));

        public TContract TryResolve<TContract>() where TContract : class => (TContract)TryResolve(typeof(TContract));

        public object TryResolve(Type contractType) => ResolveInContext(NewContext(contractType, null, true));

        public List<TContract> ResolveAll<TContract>() => ResolveAll(typeof(TContract)).Cast<TContract>().ToList();

        public IList ResolveAll(Type contractType)
        {
            var ctx = NewContext(contractType, null, true);
            return GetMatches(ctx, true, false).SelectMany(b => b.GetInstances(ctx)).ToList();
        }

        public bool HasBinding<TContract>() => HasBinding(typeof(TContract));

        public bool HasBinding(Type contractType) => GetMatches(NewContext(contractType, null, true), false, false).Count > 0;

        private InjectContext NewContext(Type type, object id, bool optional) =>
            new InjectContext { MemberType = type, Identifier = id, Optional = optional, Container = this };

        /// <summary>All instances bound in this container only (not its parents); the contexts use it for their
        /// IInitializable/ITickable/IDisposable lists.</summary>
        internal List<T> ResolveAllLocal<T>(object owner)
        {
            var ctx = NewContext(typeof(T), null, true);
            ctx.ObjectType = owner?.GetType();
            ctx.ObjectInstance = owner;
            return GetMatches(ctx, true, true).SelectMany(b => b.GetInstances(ctx)).OfType<T>().ToList();
        }

        /// <summary>Creates the instances of this container's NonLazy bindings, in binding order.</summary>
        internal void ResolveNonLazy()
        {
            foreach (var b in bindings.Where(b => b.NonLazy).ToList())
                b.GetInstances(NewContext(b.Contracts[0], b.Id, false));
        }

        private List<Binding> GetMatches(InjectContext ctx, bool all, bool localOnly)
        {
            var result = new List<Binding>();
            for (var c = this; c != null; c = c.ParentContainer)
            {
                var local = new List<Binding>();
                if (c.byContract.TryGetValue(ctx.MemberType, out var list))
                {
                    foreach (var b in list)
                        if (Equals(b.Id, ctx.Identifier) && (b.Condition == null || b.Condition(ctx)))
                            local.Add(b);
                }
                if (!all && local.Count > 0)
                {
                    // A binding with a condition that holds is preferred over an unconditional one at the same level.
                    var conditional = local.Where(b => b.Condition != null).ToList();
                    return conditional.Count > 0 ? conditional : local;
                }
                result.AddRange(local);
                if (localOnly) break;
            }
            return result;
        }

        internal object ResolveInContext(InjectContext ctx)
        {
            if (++depth > 300)
            {
                depth = 0;
                throw new ZenjectException($"Resolving '{ctx.MemberType}' recursed too deep: circular dependency between transient bindings?");
            }
            try
            {
                var matches = GetMatches(ctx, false, false);
                if (matches.Count == 0)
                {
                    var element = CollectionElementType(ctx.MemberType);
                    if (element != null) return MakeCollection(ctx, element);
                    if (ctx.Optional) return DefaultOf(ctx.MemberType);
                    throw new ZenjectException(
                        $"Unable to resolve '{Describe(ctx.MemberType)}'{(ctx.Identifier != null ? $" with ID '{ctx.Identifier}'" : "")}" +
                        (ctx.ObjectType != null ? $" while injecting '{ctx.MemberName}' of '{Describe(ctx.ObjectType)}'" : "") +
                        ": no binding for it in this container or its parents.");
                }
                var instances = matches.SelectMany(b => b.GetInstances(ctx)).ToList();
                if (instances.Count != 1)
                {
                    if (instances.Count == 0 && ctx.Optional) return DefaultOf(ctx.MemberType);
                    throw new ZenjectException(
                        $"Found {instances.Count} matches for '{Describe(ctx.MemberType)}'{(ctx.Identifier != null ? $" with ID '{ctx.Identifier}'" : "")}" +
                        (ctx.ObjectType != null ? $" while injecting '{ctx.MemberName}' of '{Describe(ctx.ObjectType)}'" : "") +
                        " when only one was expected.");
                }
                return instances[0];
            }
            finally
            {
                if (depth > 0) depth--;
            }
        }

        private static string Describe(Type t)
        {
            if (!t.IsGenericType) return t.FullName ?? t.Name;
            var name = t.Name.Substring(0, t.Name.IndexOf('`'));
            return $"{t.Namespace}.{name}<{string.Join(", ", t.GetGenericArguments().Select(Describe))}>";
        }

        private static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        private static Type CollectionElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (!t.IsGenericType) return null;
            var def = t.GetGenericTypeDefinition();
            if (def == typeof(List<>) || def == typeof(IList<>) || def == typeof(IEnumerable<>) ||
                def == typeof(IReadOnlyList<>) || def == typeof(ICollection<>) || def == typeof(IReadOnlyCollection<>))
                return t.GetGenericArguments()[0];
            return null;
        }

        private object MakeCollection(InjectContext ctx, Type element)
        {
            var inner = ctx.With(element, ctx.Identifier);
            var items = GetMatches(inner, true, false).SelectMany(b => b.GetInstances(inner)).ToList();
            if (ctx.MemberType.IsArray)
            {
                var array = Array.CreateInstance(element, items.Count);
                for (var i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (var item in items) list.Add(item);
            return list;
        }

        // ---- creating and injecting ----

        public T Instantiate<T>() => (T)Instantiate(typeof(T), null);

        public T Instantiate<T>(IEnumerable<object> extraArgs) => (T)Instantiate(typeof(T), extraArgs);

        public object Instantiate(Type concreteType) => Instantiate(concreteType, null);

        public object Instantiate(Type concreteType, IEnumerable<object> extraArgs) =>
            InstantiateExplicit(concreteType, TypeValue.FromObjects(extraArgs));

        internal object InstantiateExplicit(Type concreteType, List<TypeValue> args)
        {
            if (typeof(Component).IsAssignableFrom(concreteType))
                throw new ZenjectException($"Use InstantiateComponent or InstantiatePrefabForComponent for the component '{concreteType}'.");
            var obj = typeof(ScriptableObject).IsAssignableFrom(concreteType)
                ? ScriptableObject.CreateInstance(concreteType)
                : Construct(concreteType, args, null);
            InjectMembers(obj, args);
            return obj;
        }

        public void Inject(object injectable) => InjectMembers(injectable, new List<TypeValue>());

        public void Inject(object injectable, IEnumerable<object> extraArgs) => InjectMembers(injectable, TypeValue.FromObjects(extraArgs));

        internal void InjectIfNeeded(object obj, List<TypeValue> args)
        {
            if (obj == null || obj.GetType().IsValueType || obj is string) return;
            if (injected.TryGetValue(obj, out _)) return;
            InjectMembers(obj, args ?? new List<TypeValue>());
        }

        internal static bool WasInjected(object obj) => injected.TryGetValue(obj, out _);

        internal object Construct(Type type, List<TypeValue> args, InjectContext parent)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new ZenjectException($"Cannot instantiate '{Describe(type)}': it is abstract or an interface. Bind it To<> a concrete type.");
            var info = InjectTypeInfo.Get(type);
            if (info.Constructor == null)
            {
                if (type.IsValueType) return Activator.CreateInstance(type);
                throw new ZenjectException($"'{Describe(type)}' has no constructor the container can use.");
            }
            var remaining = new List<TypeValue>(args ?? new List<TypeValue>());
            var ps = info.Constructor.GetParameters();
            var values = new object[ps.Length];
            for (var i = 0; i < ps.Length; i++)
            {
                var attr = ps[i].GetCustomAttribute<InjectAttribute>();
                var optional = (attr?.Optional ?? false) || ps[i].HasDefaultValue;
                if (!TryTakeArg(remaining, ps[i].ParameterType, attr?.Id, out values[i]))
                {
                    var ctx = new InjectContext
                    {
                        MemberType = ps[i].ParameterType, Identifier = attr?.Id, Optional = optional,
                        ObjectType = type, MemberName = ps[i].Name, Container = this
                    };
                    values[i] = ResolveInContext(ctx);
                    if (values[i] == null && ps[i].HasDefaultValue) values[i] = ps[i].DefaultValue;
                }
            }
            try
            {
                return info.Constructor.Invoke(values);
            }
            catch (TargetInvocationException e)
            {
                throw new ZenjectException($"Constructor of '{Describe(type)}' threw: {e.InnerException?.Message}", e.InnerException ?? e);
            }
        }

        private static bool TryTakeArg(List<TypeValue> args, Type type, object id, out object value)
        {
            value = null;
            if (id != null || args == null) return false;
            for (var i = 0; i < args.Count; i++)
            {
                if (!type.IsAssignableFrom(args[i].Type)) continue;
                value = args[i].Value;
                args.RemoveAt(i);
                return true;
            }
            return false;
        }

        /// <summary>Fills the [Inject] fields and properties, then calls the [Inject] methods, base class first.</summary>
        internal void InjectMembers(object obj, List<TypeValue> args)
        {
            if (obj == null) return;
            if (!obj.GetType().IsValueType && !(obj is string)) injected.AddOrUpdate(obj, null);
            var info = InjectTypeInfo.Get(obj.GetType());
            if (info.Members.Count == 0 && info.Methods.Count == 0) return;
            var remaining = new List<TypeValue>(args ?? new List<TypeValue>());
            foreach (var m in info.Members)
            {
                if (!TryTakeArg(remaining, m.Type, m.Attribute.Id, out var value))
                {
                    var ctx = new InjectContext
                    {
                        MemberType = m.Type, Identifier = m.Attribute.Id, Optional = m.Attribute.Optional,
                        ObjectType = obj.GetType(), ObjectInstance = obj, MemberName = m.Name, Container = this
                    };
                    value = ResolveInContext(ctx);
                    if (value == null && m.Attribute.Optional) continue;
                }
                m.Set(obj, value);
            }
            foreach (var method in info.Methods)
            {
                var ps = method.GetParameters();
                var values = new object[ps.Length];
                for (var i = 0; i < ps.Length; i++)
                {
                    var attr = ps[i].GetCustomAttribute<InjectAttribute>();
                    if (TryTakeArg(remaining, ps[i].ParameterType, attr?.Id, out values[i])) continue;
                    var ctx = new InjectContext
                    {
                        MemberType = ps[i].ParameterType, Identifier = attr?.Id,
                        Optional = (attr?.Optional ?? false) || ps[i].HasDefaultValue,
                        ObjectType = obj.GetType(), ObjectInstance = obj, MemberName = ps[i].Name, Container = this
                    };
                    values[i] = ResolveInContext(ctx);
                    if (values[i] == null && ps[i].HasDefaultValue) values[i] = ps[i].DefaultValue;
                }
                try
                {
                    method.Invoke(obj, values);
                }
                catch (TargetInvocationException e)
                {
                    throw new ZenjectException($"[Inject] method {method.Name} of '{Describe(obj.GetType())}' threw: {e.InnerException?.Message}", e.InnerException ?? e);
                }
            }
        }

        // ---- game objects ----

        public GameObject InstantiatePrefab(Object prefab) => InstantiatePrefab(prefab, null);

        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            InstantiatePrefabInternal(prefab, parentTransform, null, new List<TypeValue>(), out var clone);
            return clone;
        }

        public T InstantiatePrefabForComponent<T>(Object prefab) => (T)(object)InstantiatePrefabInternal(prefab, null, typeof(T), new List<TypeValue>(), out _);

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform) =>
            (T)(object)InstantiatePrefabInternal(prefab, parentTransform, typeof(T), new List<TypeValue>(), out _);

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parentTransform, IEnumerable<object> extraArgs) =>
            (T)(object)InstantiatePrefabInternal(prefab, parentTransform, typeof(T), TypeValue.FromObjects(extraArgs), out _);

        /// <summary>Clones the prefab inactive, injects every MonoBehaviour in the clone, then restores its active state
        /// (so injection comes before Awake). With a component type, returns that component, adding it when the
        /// placeholder prefab lacks it.</summary>
        internal Component InstantiatePrefabInternal(Object prefab, Transform parent, Type componentType, List<TypeValue> args, out GameObject clone)
        {
            // Zenject rejects a null prefab. Here, when a concrete component type is asked for, a
            // placeholder asset holding that component stands in for the missing prefab.
            var prefabGo = prefab as GameObject ?? (prefab as Component)?.gameObject;
            // A prefab field of an abstract type gets no placeholder; the bound type tells what the prefab held.
            if (prefabGo == null && componentType != null && !componentType.IsAbstract && typeof(Component).IsAssignableFrom(componentType))
                prefabGo = Placeholders.MakeAsset(componentType, componentType.Name);
            if (prefabGo == null)
                throw new ZenjectException($"Cannot instantiate a null prefab{(componentType != null ? $" for '{Describe(componentType)}'" : "")}.");

            parent ??= DefaultParent;
            var wasActive = prefabGo.activeSelf;
            if (wasActive) prefabGo.SetActive(false);
            try
            {
                clone = parent != null ? Object.Instantiate(prefabGo, parent) : Object.Instantiate(prefabGo);
            }
            finally
            {
                if (wasActive) prefabGo.SetActive(true);
            }
            if (parent == null) MoveToContextScene(clone);

            Component target = null;
            if (componentType != null)
            {
                target = clone.GetComponentInChildren(componentType, true);
                if (target == null)
                {
                    // Zenject fails when the prefab lacks the requested component. Here a concrete
                    // component type is added to the clone and filled with placeholders; only
                    // abstract or non-component types throw.
                    if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                        throw new ZenjectException($"The prefab '{prefabGo.name}' has no component '{Describe(componentType)}'.");
                    target = clone.AddComponent(componentType);
                    Placeholders.Fill(target);
                }
            }
            foreach (var mb in clone.GetComponentsInChildren<MonoBehaviour>(true))
                InjectMembers(mb, mb == target ? args : new List<TypeValue>());
            if (target != null && !(target is MonoBehaviour)) InjectMembers(target, args);

            clone.SetActive(wasActive);
            return target;
        }

        internal GameObject NewGameObject(string name, bool rectTransform = false)
        {
            var go = new GameObject(name, rectTransform);
            if (DefaultParent != null) go.transform.SetParent(DefaultParent, false);
            else MoveToContextScene(go);
            return go;
        }

        private void MoveToContextScene(GameObject go)
        {
            if (ContextScene is Scene scene && scene.IsValid() && go.scene != scene)
                SceneManager.MoveGameObjectToScene(go, scene);
        }

        internal IEnumerable<Component> FindInHierarchy(Type type, bool includeInactive)
        {
            IEnumerable<GameObject> roots;
            if (DefaultParent != null) roots = new[] { DefaultParent.gameObject };
            else if (ContextScene is Scene scene && scene.IsValid()) roots = scene.GetRootGameObjects();
            else roots = Enumerable.Empty<GameObject>();
            foreach (var root in roots)
            foreach (var c in root.GetComponentsInChildren(type, includeInactive))
                yield return c;
        }

        /// <summary>What the scene would have held (contract 4): a new object with the component, its serialized
        /// references filled with blank placeholders. It is left inactive; the caller injects, then activates it.</summary>
        internal Component MakePlaceholderComponent(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ZenjectException($"No '{Describe(type)}' found in the hierarchy, and no placeholder can be made for it.");
            var go = NewGameObject(type.Name, true);
            go.SetActive(false);
            var component = go.AddComponent(type);
            Placeholders.Fill(component);
            return component;
        }

        /// <summary>The placeholder's own child objects stand in for scene objects too, which the scene context
        /// injects (those it cannot, it logs, as for the other scene objects).</summary>
        internal void InjectPlaceholderChildren(Component placeholder)
        {
            foreach (var mb in placeholder.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == placeholder) continue;
                try
                {
                    InjectIfNeeded(mb, null);
                }
                catch (ZenjectException e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal sealed class InjectMember
    {
        public string Name;
        public Type Type;
        public InjectAttribute Attribute;
        public Action<object, object> Set;
    }

    internal sealed class InjectTypeInfo
    {
        private static readonly Dictionary<Type, InjectTypeInfo> cache = new Dictionary<Type, InjectTypeInfo>();
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public ConstructorInfo Constructor;
        public readonly List<InjectMember> Members = new List<InjectMember>();
        public readonly List<MethodInfo> Methods = new List<MethodInfo>();

        public static InjectTypeInfo Get(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var info)) cache[type] = info = Build(type);
                return info;
            }
        }

        private static InjectTypeInfo Build(Type type)
        {
            var info = new InjectTypeInfo();
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            info.Constructor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), true))
                               ?? ctors.Where(c => c.IsPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault()
                               ?? ctors.OrderBy(c => c.GetParameters().Length).FirstOrDefault();

            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Add(t);
            chain.Reverse();
            foreach (var t in chain)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    var attr = f.GetCustomAttribute<InjectAttribute>(true);
                    if (attr == null) continue;
                    var field = f;
                    info.Members.Add(new InjectMember { Name = f.Name, Type = f.FieldType, Attribute = attr, Set = field.SetValue });
                }
                foreach (var p in t.GetProperties(Declared))
                {
                    var attr = p.GetCustomAttribute<InjectAttribute>(true);
                    if (attr == null) continue;
                    Action<object, object> set;
                    if (p.SetMethod != null) set = p.SetValue;
                    else
                    {
                        var backing = t.GetField($"<{p.Name}>k__BackingField", Declared);
                        if (backing == null) continue;
                        set = backing.SetValue;
                    }
                    info.Members.Add(new InjectMember { Name = p.Name, Type = p.PropertyType, Attribute = attr, Set = set });
                }
                foreach (var m in t.GetMethods(Declared))
                {
                    if (!m.IsDefined(typeof(InjectAttribute), true) || m.IsAbstract || m.ContainsGenericParameters) continue;
                    // An override of an [Inject] method is called once, through the virtual call of the base one.
                    if (info.Methods.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition())) continue;
                    info.Methods.Add(m);
                }
            }
            return info;
        }
    }
}
