using Cydarex.Enums;
using System;

namespace Cydarex.Infrastructure.IOC
{
    /// <summary>
    /// Service locator. The Type overload serves callers that only know the type at runtime.
    /// </summary>
    public interface INinjectService
    {
        /// <summary>
        /// Gets the instance of the specific service.
        /// </summary>
        T Get<T>();

        /// <summary>
        /// Gets the instance of the specific service.
        /// </summary>
        object Get(Type type);
    }
}
