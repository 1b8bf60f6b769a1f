// Stand-in for Zenject's factories: IFactory, PlaceholderFactory (bound with BindFactory), PrefabFactory and the factory binder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public interface IFactory
    {
    }

    public interface IFactory<out TValue> : IFactory
    {
        TValue Create();
    }

    public interface IFactory<in TParam1, out TValue> : IFactory
    {
        TValue Create(TParam1 param);
    }

    public interface IFactory<in TParam1, in TParam2, out TValue> : IFactory
    {
        TValue Create(TParam1 param1, TParam2 param2);
    }

    public interface IFactory<in TParam1, in TParam2, in TParam3, out TValue> : IFactory
    {
        TValue Create(TParam1 param1, TParam2 param2, TParam3 param3);
    }

    public interface IFactory<in TParam1, in TParam2, in TParam3, in TParam4, out TValue> : IFactory
    {
        TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4);
    }

    /// <summary>Base of the placeholder factories: the binding gives it the way to make its value.</summary>
    public abstract class PlaceholderFactoryBase : IFactory
    {
        internal Func<List<TypeValue>, object> Creator;

        internal object CreateInternal(List<TypeValue> args)
        {
            if (Creator == null)
                throw new ZenjectException($"'{GetType()}' was not created by the container: bind it with BindFactory.");
            return Creator(args);
        }
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase, IFactory<TValue>
    {
        public virtual TValue Create() => (TValue)CreateInternal(new List<TypeValue>());
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 param) =>
            (TValue)CreateInternal(new List<TypeValue> { new TypeValue(typeof(TParam1), param) });
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TParam2, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2) =>
            (TValue)CreateInternal(new List<TypeValue> { new TypeValue(typeof(TParam1), param1), new TypeValue(typeof(TParam2), param2) });
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3) =>
            (TValue)CreateInternal(new List<TypeValue>
            {
                new TypeValue(typeof(TParam1), param1), new TypeValue(typeof(TParam2), param2), new TypeValue(typeof(TParam3), param3)
            });
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TParam2, TParam3, TParam4, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4) =>
            (TValue)CreateInternal(new List<TypeValue>
            {
                new TypeValue(typeof(TParam1), param1), new TypeValue(typeof(TParam2), param2),
                new TypeValue(typeof(TParam3), param3), new TypeValue(typeof(TParam4), param4)
            });
    }

    /// <summary>Instantiates the given prefab through the container and returns its T component.</summary>
    public class PrefabFactory<T> : IFactory<Object, T>
    {
        [Inject] private DiContainer container;

        public virtual T Create(Object prefab) => container.InstantiatePrefabForComponent<T>(prefab);
    }

    public class FactoryBinder
    {
        private readonly Binding binding;
        private readonly Type valueType;
        private readonly Type[] paramTypes;
        private Type customFactoryType;

        internal FactoryBinder(Binding binding, Type valueType, Type[] paramTypes)
        {
            this.binding = binding;
            this.valueType = valueType;
            this.paramTypes = paramTypes;
        }

        /// <summary>Calls go to an IFactory of the same parameters, made by the container once per factory.</summary>
        public FactoryBinder FromFactory<TFactory>() where TFactory : IFactory
        {
            customFactoryType = typeof(TFactory);
            return this;
        }

        public FactoryBinder AsSingle()
        {
            binding.Scope = ScopeKind.Single;
            return this;
        }

        public FactoryBinder AsCached()
        {
            binding.Scope = ScopeKind.Cached;
            return this;
        }

        public FactoryBinder AsTransient()
        {
            binding.Scope = ScopeKind.Transient;
            return this;
        }

        public FactoryBinder WithId(object identifier)
        {
            binding.Id = identifier;
            return this;
        }

        public FactoryBinder NonLazy()
        {
            binding.NonLazy = true;
            return this;
        }

        internal object CreateFactory(DiContainer container)
        {
            var factory = (PlaceholderFactoryBase)container.InstantiateExplicit(binding.ConcreteType, new List<TypeValue>());
            if (customFactoryType == null)
            {
                factory.Creator = args => container.InstantiateExplicit(valueType, args);
                return factory;
            }

            object custom = null;
            MethodInfo create = null;
            factory.Creator = args =>
            {
                if (custom == null)
                {
                    custom = container.InstantiateExplicit(customFactoryType, new List<TypeValue>());
                    create = customFactoryType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.Name == "Create" && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(paramTypes));
                    if (create == null)
                        throw new ZenjectException($"'{customFactoryType}' has no Create method taking ({string.Join(", ", paramTypes.Select(t => t.Name))}).");
                }
                try
                {
                    return create.Invoke(custom, args.Select(a => a.Value).ToArray());
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                    throw;
                }
            };
            return factory;
        }
    }
}
