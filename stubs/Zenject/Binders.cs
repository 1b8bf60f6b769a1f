// Stand-in for Zenject's fluent binders (Bind<T>().To<U>().FromX().AsSingle().WithId().WhenInjectedInto<V>().NonLazy()).
using System;
using System.Linq;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>One binder for the whole chain; TValue is what the From* methods produce.</summary>
    public class ConcreteIdBinderGeneric<TValue>
    {
        /// <summary>
        /// Zenject narrows the binder type at each step, so Bind, To, From, As, WithArguments, When
        /// and NonLazy must come in that order. Here every method writes to this one Binding and
        /// returns a binder on it, so any order or repetition compiles. A repeated From or As call
        /// overwrites the earlier one, while WithArguments adds to the list.
        /// </summary>
        internal readonly Binding Binding;

        internal ConcreteIdBinderGeneric(Binding binding)
        {
            Binding = binding;
        }

        public ConcreteIdBinderGeneric<TConcrete> To<TConcrete>() where TConcrete : TValue
        {
            Binding.Concrete = typeof(TConcrete);
            return new ConcreteIdBinderGeneric<TConcrete>(Binding);
        }

        public ConcreteIdBinderGeneric<TValue> ToSelf()
        {
            Binding.Concrete = null;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromInstance(TValue instance)
        {
            Binding.Kind = ProviderKind.Instance;
            Binding.Instance = instance;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromResolve() => FromResolve(null);

        public ConcreteIdBinderGeneric<TValue> FromResolve(object subIdentifier)
        {
            Binding.Kind = ProviderKind.Resolve;
            Binding.ResolveId = subIdentifier;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromResolveGetter<TObj>(Func<TObj, TValue> method) => FromResolveGetter(null, method);

        public ConcreteIdBinderGeneric<TValue> FromResolveGetter<TObj>(object subIdentifier, Func<TObj, TValue> method)
        {
            Binding.Kind = ProviderKind.ResolveGetter;
            Binding.SourceType = typeof(TObj);
            Binding.ResolveId = subIdentifier;
            Binding.Getter = o => method((TObj)o);
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromNewComponentOnNewGameObject()
        {
            Binding.Kind = ProviderKind.NewComponentOnNewGameObject;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromComponentInHierarchy(bool includeInactive = true)
        {
            Binding.Kind = ProviderKind.ComponentInHierarchy;
            Binding.IncludeInactive = includeInactive;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromComponentsInHierarchy(bool includeInactive = true)
        {
            Binding.Kind = ProviderKind.ComponentsInHierarchy;
            Binding.IncludeInactive = includeInactive;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromComponentInNewPrefab(Object prefab)
        {
            Binding.Kind = ProviderKind.ComponentInNewPrefab;
            Binding.Instance = prefab;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> FromResource(string resourcePath)
        {
            Binding.Kind = ProviderKind.Resource;
            Binding.ResourcePath = resourcePath;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> AsSingle()
        {
            Binding.Scope = ScopeKind.Single;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> AsCached()
        {
            Binding.Scope = ScopeKind.Cached;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> AsTransient()
        {
            Binding.Scope = ScopeKind.Transient;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> WithId(object identifier)
        {
            Binding.Id = identifier;
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> WithArguments(params object[] args)
        {
            Binding.Arguments.AddRange(TypeValue.FromObjects(args));
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> WhenInjectedInto<T>() => WhenInjectedInto(typeof(T));

        public ConcreteIdBinderGeneric<TValue> WhenInjectedInto(params Type[] targets)
        {
            Binding.Condition = ctx => ctx.ObjectType != null && targets.Any(t => t.IsAssignableFrom(ctx.ObjectType));
            return this;
        }

        public ConcreteIdBinderGeneric<TValue> NonLazy()
        {
            Binding.NonLazy = true;
            return this;
        }
    }
}
