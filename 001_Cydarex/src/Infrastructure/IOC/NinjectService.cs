using System;
using Ninject;

namespace Cydarex.Infrastructure.IOC
{
    /// <summary>
    /// Resolves services, pages and view models from the app's Ninject kernel
    /// </summary>
    public class NinjectService : INinjectService
    {
        private readonly IKernel _kernel;

        public NinjectService(IKernel kernel)
        {
            _kernel = kernel;
        }

        public T Get<T>() => _kernel.Get<T>();

        public object Get(Type type) => _kernel.Get(type);
    }
}
