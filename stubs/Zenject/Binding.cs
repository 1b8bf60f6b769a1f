// Stand-in for Zenject's bindings and providers: one binding statement, how it makes its instances and how they are scoped.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum ProviderKind
    {
        New,
        Instance,
        Resolve,
        ResolveGetter,
        NewComponentOnNewGameObject,
        ComponentInHierarchy,
        ComponentsInHierarchy,
        ComponentInNewPrefab,
        Resource,
        Factory
    }

    internal enum ScopeKind
    {
        Unset,
        Transient,
        Cached,
        Single
    }

    internal readonly struct TypeValue
    {
        public readonly Type Type;
        public readonly object Value;

        public TypeValue(Type type, object value)
        {
            Type = type;
            Value = value;
        }

        public static List<TypeValue> FromObjects(IEnumerable<object> args)
        {
            var list = new List<TypeValue>();
            if (args == null) return list;
            foreach (var a in args) list.Add(new TypeValue(a?.GetType() ?? typeof(object), a));
            return list;
        }
    }

    internal sealed class Binding
    {
        public readonly DiContainer Owner;
        public readonly List<Type> Contracts = new List<Type>();
        public Type Concrete;
        public object Id;
        public Func<InjectContext, bool> Condition;
        public ScopeKind Scope;
        public bool NonLazy;
        public readonly List<TypeValue> Arguments = new List<TypeValue>();
        public ProviderKind Kind = ProviderKind.New;
        public object Instance;
        public object ResolveId;
        public Type SourceType;
        public Func<object, object> Getter;
        public bool IncludeInactive = true;
        public string ResourcePath;
        public Func<DiContainer, object> FactoryCreator;
        public int Order;

        public Binding(DiContainer owner)
        {
            Owner = owner;
        }

        public Type ConcreteType => Concrete ?? Contracts[0];

        private object ScopeKey
        {
            get
            {
                // AsSingle shares one instance between bindings of the same concrete type in a container.
                switch (Kind)
                {
                    case ProviderKind.New:
                    case ProviderKind.NewComponentOnNewGameObject:
                    case ProviderKind.Factory:
                        return (Kind, ConcreteType);
                    case ProviderKind.ComponentInNewPrefab:
                        return (Kind, ConcreteType, Instance);
                    default:
                        return this;
                }
            }
        }

        public List<object> GetInstances(InjectContext context)
        {
            if (Scope != ScopeKind.Cached && Scope != ScopeKind.Single) return Create(context, null);

            var key = Scope == ScopeKind.Single ? ScopeKey : this;
            if (Owner.Singletons.TryGetValue(key, out var cached)) return cached;
            if (!Owner.Creating.Add(key))
                throw new ZenjectException($"Circular dependency while creating '{ConcreteType}': a constructor needs an instance that is still being built (being built: {string.Join(", ", Owner.Creating)}).");
            try
            {
                var made = Create(context, list => Owner.Singletons[key] = list);
                Owner.Singletons[key] = made;
                return made;
            }
            finally
            {
                Owner.Creating.Remove(key);
            }
        }

        private List<object> Create(InjectContext context, Action<List<object>> constructed)
        {
            var type = ConcreteType;
            switch (Kind)
            {
                case ProviderKind.Instance:
                    if (Instance != null) Owner.InjectIfNeeded(Instance, null);
                    return new List<object> { Instance };

                case ProviderKind.New:
                {
                    if (typeof(Component).IsAssignableFrom(type))
                        throw new ZenjectException($"'{type}' is a component: bind it with FromNewComponentOnNewGameObject, FromComponentInHierarchy or FromComponentInNewPrefab.");
                    object obj = typeof(ScriptableObject).IsAssignableFrom(type)
                        ? ScriptableObject.CreateInstance(type)
                        : Owner.Construct(type, Arguments, context);
                    var list = new List<object> { obj };
                    constructed?.Invoke(list);
                    Owner.InjectMembers(obj, Arguments);
                    return list;
                }

                case ProviderKind.Resolve:
                {
                    var ctx = context.With(type, ResolveId);
                    ctx.Container = Owner;
                    return new List<object> { Owner.ResolveInContext(ctx) };
                }

                case ProviderKind.ResolveGetter:
                {
                    var ctx = context.With(SourceType, ResolveId);
                    ctx.Container = Owner;
                    var source = Owner.ResolveInContext(ctx);
                    return new List<object> { source == null ? null : Getter(source) };
                }

                case ProviderKind.NewComponentOnNewGameObject:
                {
                    var go = Owner.NewGameObject(type.Name);
                    var active = go.activeSelf;
                    go.SetActive(false);
                    var component = go.AddComponent(type);
                    var list = new List<object> { component };
                    constructed?.Invoke(list);
                    Owner.InjectMembers(component, Arguments);
                    go.SetActive(active);
                    return list;
                }

                case ProviderKind.ComponentInHierarchy:
                {
                    var found = Owner.FindInHierarchy(type, IncludeInactive).FirstOrDefault();
                    // Zenject fails to resolve when the hierarchy holds no such component, unless
                    // the dependency is optional. Here a new inactive placeholder component is
                    // made instead; it and its children are injected, and only then is it
                    // activated.
                    var placeholder = found == null;
                    if (placeholder) found = Owner.MakePlaceholderComponent(type);
                    var list = new List<object> { found };
                    constructed?.Invoke(list);
                    Owner.InjectIfNeeded(found, Arguments);
                    if (placeholder) Owner.InjectPlaceholderChildren(found);
                    if (placeholder) found.gameObject.SetActive(true);
                    return list;
                }

                case ProviderKind.ComponentsInHierarchy:
                {
                    var found = Owner.FindInHierarchy(type, IncludeInactive).ToList();
                    // Where Zenject would yield no components, an empty search here still yields
                    // one placeholder. A collection dependency therefore gets a single blank entry
                    // rather than an empty list.
                    var placeholder = found.Count == 0;
                    if (placeholder) found.Add(Owner.MakePlaceholderComponent(type));
                    var list = found.Cast<object>().ToList();
                    constructed?.Invoke(list);
                    foreach (var f in found) Owner.InjectIfNeeded(f, Arguments);
                    if (placeholder) Owner.InjectPlaceholderChildren(found[0]);
                    if (placeholder) found[0].gameObject.SetActive(true);
                    return list;
                }

                case ProviderKind.ComponentInNewPrefab:
                {
                    var component = Owner.InstantiatePrefabInternal((Object)Instance, null, type, Arguments, out _);
                    return new List<object> { component };
                }

                case ProviderKind.Resource:
                {
                    var loaded = Resources.Load(ResourcePath, type);
                    if (loaded == null)
                        throw new ZenjectException($"Could not find resource at path '{ResourcePath}' with type '{type}'.");
                    return new List<object> { loaded };
                }

                case ProviderKind.Factory:
                {
                    var list = new List<object> { FactoryCreator(Owner) };
                    constructed?.Invoke(list);
                    return list;
                }
            }
            throw new ZenjectException($"Unsupported binding for '{type}'.");
        }
    }
}
