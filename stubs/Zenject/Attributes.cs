// Stand-in for Zenject's attributes, exception and lifecycle interfaces (IInitializable, ITickable, ...).
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        /// <summary>
        /// Zenject's attribute also carries a Source that picks local, parent or any containers.
        /// This stub has only Id and Optional, and its container walks the whole parent chain for
        /// every constructor, member and method injection.
        /// </summary>
        public object Id { get; set; }
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : InjectAttribute
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }

        public ZenjectException(string message, Exception inner) : base(message, inner) { }
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public interface ILateDisposable
    {
        void LateDispose();
    }

    public interface IInstaller
    {
        void InstallBindings();
    }

    public enum LoadSceneRelationship
    {
        None,
        Child,
        Sibling
    }

    /// <summary>What is being injected and into what: conditions (WhenInjectedInto) read it.</summary>
    public class InjectContext
    {
        public Type MemberType { get; internal set; }
        public object Identifier { get; internal set; }
        public bool Optional { get; internal set; }
        public Type ObjectType { get; internal set; }
        public object ObjectInstance { get; internal set; }
        public string MemberName { get; internal set; }
        public DiContainer Container { get; internal set; }

        internal InjectContext With(Type memberType, object id)
        {
            var copy = (InjectContext)MemberwiseClone();
            copy.MemberType = memberType;
            copy.Identifier = id;
            return copy;
        }
    }
}
