// Stand-in for Ninject (StandardKernel, IKernel, NinjectSettings, ActivationException; Get<T>/Get(Type) are
// instance methods here): the app's object graph. Bindings made by the modules; singletons cached per binding
// of one kernel, transient otherwise; a concrete class without a binding binds itself (transient); constructor
// injection picks the public constructor with the most parameters that can all be resolved; the kernel
// resolves itself; a missing binding or a cycle ends in an ActivationException naming the activation path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface INinjectSettings
    {
    }

    public class NinjectSettings : INinjectSettings
    {
        /// <summary>
        /// The kernel never reads this, so no extensions are loaded either way; Ninject loads
        /// extension assemblies when it is true.
        /// </summary>
        public bool LoadExtensions { get; set; } = true;
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public interface IResolutionRoot
    {
        T Get<T>();

        object Get(Type service);
    }

    public interface IKernel : IResolutionRoot
    {
        INinjectSettings Settings { get; }

        IBindingToSyntax<T> Bind<T>();

        IBindingToSyntax<object> Bind(Type service);
    }

    public class StandardKernel : IKernel
    {
        // The requests being activated on this thread, outermost first: cycle detection and error messages.
        [ThreadStatic] static List<(Type Service, string Label)> activationPath;

        readonly List<KernelBinding> bindings = new List<KernelBinding>();

        public StandardKernel(INinjectSettings settings, params INinjectModule[] modules)
        {
            Settings = settings;
            foreach (var module in modules)
                module.OnLoad(this);
        }

        public INinjectSettings Settings { get; }

        public IBindingToSyntax<T> Bind<T>() => new BindingBuilder<T>(Add(typeof(T)));

        public IBindingToSyntax<object> Bind(Type service) => new BindingBuilder<object>(Add(service));

        public T Get<T>() => (T)Get(typeof(T));

        public object Get(Type service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            if (service == typeof(IKernel) || service == typeof(IResolutionRoot))
                return this;
            var matches = Matches(service);
            if (matches.Count > 1)
                throw Error(service, $"more than one matching binding is available ({matches.Count}).");
            var binding = matches.FirstOrDefault();
            if (binding == null)
            {
                if (!IsSelfBindable(service))
                    throw Error(service, "no matching binding is available, and the type is not self-bindable.");
                binding = new KernelBinding(service) { Implementation = service };
            }
            if (!binding.Singleton)
                return Activate(binding);
            lock (binding)
            {
                if (!binding.HasInstance)
                {
                    binding.Instance = Activate(binding);
                    binding.HasInstance = true;
                }
                return binding.Instance;
            }
        }

        KernelBinding Add(Type service)
        {
            var binding = new KernelBinding(service);
            lock (bindings)
                bindings.Add(binding);
            return binding;
        }

        List<KernelBinding> Matches(Type service)
        {
            lock (bindings)
                return bindings.Where(b => b.Service == service).ToList();
        }

        object Activate(KernelBinding binding)
        {
            var path = activationPath ??= new List<(Type, string)>();
            if (path.Any(p => p.Service == binding.Service))
                throw Error(binding.Service, "a cyclical dependency was detected: the type needs itself, directly or through its dependencies.");
            var implementation = binding.Implementation;
            path.Add((binding.Service, implementation != null && implementation != binding.Service
                ? $"{Name(binding.Service)} ({Name(implementation)})" : Name(binding.Service)));
            try
            {
                if (binding.Provider == null)
                    return Construct(implementation ?? binding.Service);
                return binding.Provider(new Context(this)) ?? throw Error(binding.Service, "the method given to ToMethod returned null.");
            }
            finally
            {
                path.RemoveAt(path.Count - 1);
            }
        }

        object Construct(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw Error(type, "the type is an interface or abstract and has no binding to a concrete type.");
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToList();
            if (constructors.Count == 0)
                throw Error(type, "the type has no public constructor.");
            ConstructorInfo chosen = null;
            var best = -1;
            foreach (var constructor in constructors)
            {
                var score = 0;
                foreach (var parameter in constructor.GetParameters())
                {
                    if (CanResolve(parameter.ParameterType))
                        score++;
                    else if (!parameter.HasDefaultValue)
                    {
                        score = -1;
                        break;
                    }
                }
                if (score > best)
                {
                    chosen = constructor;
                    best = score;
                }
            }
            // When no constructor can be satisfied, resolving the longest one reports the first missing dependency.
            chosen ??= constructors[0];
            var arguments = chosen.GetParameters()
                .Select(p => !CanResolve(p.ParameterType) && p.HasDefaultValue ? p.DefaultValue : Get(p.ParameterType))
                .ToArray();
            try
            {
                return chosen.Invoke(arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        bool CanResolve(Type type) =>
            type == typeof(IKernel) || type == typeof(IResolutionRoot) || Matches(type).Count > 0 || IsSelfBindable(type);

        /// <summary>
        /// Arrays are never self-bindable and there is no multi-injection here, so a T[] parameter
        /// without its own binding cannot be resolved; Ninject instead injects every binding of T.
        /// </summary>
        static bool IsSelfBindable(Type type) =>
            type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters
            && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type);

        static ActivationException Error(Type service, string reason)
        {
            var path = (activationPath ?? new List<(Type Service, string Label)>()).Select(p => p.Label).Append(Name(service));
            return new ActivationException($"Error activating {Name(service)}: {reason}{Environment.NewLine}Activation path: {string.Join(" -> ", path)}");
        }

        static string Name(Type type) => type.IsGenericType
            ? type.Name.Split('`')[0] + "<" + string.Join(", ", type.GetGenericArguments().Select(Name)) + ">"
            : type.Name;

        sealed class Context : IContext
        {
            public Context(IKernel kernel) => Kernel = kernel;

            public IKernel Kernel { get; }
        }
    }
}

namespace Ninject.Activation
{
    /// <summary>
    /// It has no members, so a ToMethod callback cannot reach the kernel, request or parameters
    /// through it, as it can through Ninject's IContext.
    /// </summary>
    public interface IContext
    {
    }
}
