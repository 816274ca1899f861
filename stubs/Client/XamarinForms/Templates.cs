// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): DataTemplate, DataTemplateSelector and ControlTemplate — factories
// that build a fresh view each time CreateContent is called (from a Func, a type, or a XAML subtree), and
// Internals.IDataTemplate whose LoadTemplate the app's hand-written template loaders set.
using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}

namespace Xamarin.Forms
{
    public class ElementTemplate : IDataTemplate
    {
        Func<object> loadTemplate;

        internal ElementTemplate() { }

        internal ElementTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        Func<object> IDataTemplate.LoadTemplate
        {
            get => loadTemplate;
            set => loadTemplate = value;
        }

        public object CreateContent()
        {
            if (loadTemplate == null)
                throw new InvalidOperationException("LoadTemplate should not be null");
            var content = loadTemplate();
            SetupContent(content);
            return content;
        }

        internal virtual void SetupContent(object content) { }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        /// <summary>
        /// Xamarin.Forms also has a DataTemplate(Type) constructor that creates the view from its
        /// type, but this stub has only this Func form, so a template for a type needs a function
        /// that constructs it.
        /// </summary>
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

        public void SetBinding(BindableProperty property, BindingBase binding)
        {
            Values.Remove(property);
            Bindings[property] = binding ?? throw new ArgumentNullException(nameof(binding));
        }

        public void SetValue(BindableProperty property, object value)
        {
            Bindings.Remove(property);
            Values[property] = value;
        }

        internal override void SetupContent(object content)
        {
            if (!(content is BindableObject bindable))
                return;
            foreach (var value in Values)
                bindable.SetValue(value.Key, value.Value);
            foreach (var binding in Bindings)
                bindable.SetBinding(binding.Key, binding.Value);
        }

        /// <summary>The template to use for one item (a selector chooses; a plain template is itself).</summary>
        internal DataTemplate Select(object item, BindableObject container) =>
            this is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : this;
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector)
                throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
        public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }
    }
}
