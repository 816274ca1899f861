using System;
using Cydarex.Enums;

namespace Cydarex.Services
{
    /// <summary>
    /// One page / view model pair of <see cref="PageFactory.PageBindingsMap"/> and the scope both are bound in.
    /// </summary>
    public class PageBindingsInstanceTypeMapItem
    {
        public PageBindingsInstanceTypeMapItem(Type pageType, Type viewModelType, InstanceScope instanceScope)
        {
            PageType = pageType;
            ViewModelType = viewModelType;
            InstanceScope = instanceScope;
        }

        public Type PageType { get; }

        public Type ViewModelType { get; }

        public InstanceScope InstanceScope { get; }
    }
}
