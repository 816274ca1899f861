// Stand-in for Ninject.Modules (NinjectModule, INinjectModule) and the binding syntax of Ninject.Syntax:
// a module's Load() adds its bindings to the kernel that loads it.
using System;
using Ninject.Activation;
using Ninject.Syntax;

namespace Ninject.Modules
{
    /// <summary>
    /// Only OnLoad is declared, so modules here cannot be unloaded; Ninject's INinjectModule also
    /// has Name, OnUnloading and OnVerifyRequiredModules.
    /// </summary>
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public abstract void Load();

        public IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public IBindingToSyntax<object> Bind(Type service) => Kernel.Bind(service);
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;

        IBindingWhenInNamedWithOrOnSyntax<T> ToSelf();

        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    /// <summary>
    /// Only the two scopes are offered; Ninject's syntax also has When, Named, With and On members.
    /// </summary>
    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();

        IBindingWhenInNamedWithOrOnSyntax<T> InTransientScope();
    }

    /// <summary>One binding: the service, what provides it, and whether one instance is kept.</summary>
    sealed class KernelBinding
    {
        public KernelBinding(Type service) => Service = service;

        public Type Service { get; }

        /// <summary>The class constructed for the service (null: the service itself, or Provider).</summary>
        public Type Implementation { get; set; }

        public Func<IContext, object> Provider { get; set; }

        public bool Singleton { get; set; }

        public bool HasInstance { get; set; }

        public object Instance { get; set; }
    }

    sealed class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        readonly KernelBinding binding;

        public BindingBuilder(KernelBinding binding) => this.binding = binding;

        public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T
        {
            binding.Implementation = typeof(TImplementation);
            return new BindingBuilder<TImplementation>(binding);
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToSelf()
        {
            binding.Implementation = binding.Service;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            binding.Provider = context => method(context);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            binding.Singleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InTransientScope()
        {
            binding.Singleton = false;
            return this;
        }
    }
}
