// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Element, VisualElement and View — the element tree (Parent,
// LogicalChildren, binding context inherited down the tree, name scopes, templated parents, dynamic resources and
// implicit styles looked up through the ancestors), gesture recognizers and effects. Nothing is measured or drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A collection whose items are hooked to (and unhooked from) an owner as they come and go.</summary>
    public class HookedCollection<T> : ObservableCollection<T>
    {
        readonly Action<T> added;
        readonly Action<T> removed;

        public HookedCollection(Action<T> added, Action<T> removed)
        {
            this.added = added;
            this.removed = removed;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            removed?.Invoke(old);
            added?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            removed?.Invoke(old);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old)
                removed?.Invoke(item);
        }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element; }
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);
        public static readonly BindableProperty ClassIdProperty = BindableProperty.Create(nameof(ClassId), typeof(string), typeof(Element), null);
        public static readonly BindableProperty StyleIdProperty = BindableProperty.Create(nameof(StyleId), typeof(string), typeof(Element), null);

        static readonly IReadOnlyList<Element> none = new Element[0];
        static readonly List<WeakReference<Element>> dynamicResourceUsers = new List<WeakReference<Element>>();

        Element parent;
        readonly List<Element> attached = new List<Element>();
        ObservableCollection<Effect> effects;

        public string AutomationId { get => (string)GetValue(AutomationIdProperty); set => SetValue(AutomationIdProperty, value); }
        public string ClassId { get => (string)GetValue(ClassIdProperty); set => SetValue(ClassIdProperty, value); }
        public string StyleId { get => (string)GetValue(StyleIdProperty); set => SetValue(StyleIdProperty, value); }
        public Guid Id { get; } = Guid.NewGuid();

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                    return;
                OnPropertyChanging();
                parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged();
                OnAncestryChanged();
            }
        }

        /// <summary>The elements this one contains, in order (layout children, content, templated root, item views ...).</summary>
        public virtual IReadOnlyList<Element> LogicalChildren => none;

        /// <summary>Every element that takes this one as parent: logical children, gesture recognizers, spans ...</summary>
        internal IEnumerable<Element> AllChildren => attached.Where(a => a.parent == this).ToList();

        public IList<Effect> Effects
        {
            get
            {
                if (effects == null)
                {
                    // Effects attach as soon as they are added, by a direct call to OnAttached,
                    // with no platform renderer and no lookup by effect id; in Xamarin.Forms an
                    // effect is resolved by its id and is attached only once the element has a
                    // renderer to attach it to.
                    effects = new HookedCollection<Effect>(e => e.Attach(this), e => e.Detach());
                }
                return effects;
            }
        }

        protected virtual void OnParentSet() { }

        protected virtual void OnChildAdded(Element child) => ChildAdded?.Invoke(this, new ElementEventArgs(child));

        protected virtual void OnChildRemoved(Element child, int oldLogicalIndex) => ChildRemoved?.Invoke(this, new ElementEventArgs(child));

        /// <summary>Makes this element the parent of a child (logical or attached, like a gesture recognizer).</summary>
        internal void Adopt(Element child)
        {
            if (child == null)
                return;
            if (!attached.Contains(child))
                attached.Add(child);
            child.Parent = this;
            OnChildAdded(child);
        }

        internal void Release(Element child)
        {
            if (child == null)
                return;
            attached.Remove(child);
            if (child.parent == this)
            {
                child.Parent = null;
                // Always passes -1 as the old logical index, where Xamarin.Forms passes the
                // child's former position among the logical children.
                OnChildRemoved(child, -1);
            }
        }

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in AllChildren.ToList())
                SetInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }

        /// <summary>The page or view whose ControlTemplate created this element (null outside templates).</summary>
        public Element TemplatedParent
        {
            get
            {
                Element child = this;
                for (var p = parent; p != null; child = p, p = p.parent)
                {
                    if (p is ContentPresenter presenter && presenter.Content == child)
                        return null;
                    if (p is ITemplatedOwner owner && owner.TemplateRoot == child)
                        return p;
                }
                return null;
            }
        }

        /// <summary>This element's place in the tree changed: relative bindings, dynamic resources and implicit styles
        /// of it and of everything below it are resolved again.</summary>
        internal void OnAncestryChanged()
        {
            foreach (var binding in Bindings)
                if (binding.UsesRelativeSource)
                    binding.Apply();
            foreach (var (property, key) in DynamicResources)
                ResolveDynamicResource(property, key);
            OnResourceScopeChanged();
            foreach (var child in AllChildren.ToList())
                child.OnAncestryChanged();
        }

        internal virtual void OnResourceScopeChanged() { }

        public object FindByName(string name) => NameScopeOf()?.FindByName(name);

        internal INameScope NameScopeOf()
        {
            for (Element e = this; e != null; e = e.parent)
                if (NameScope.GetNameScope(e) is INameScope scope)
                    return scope;
            return null;
        }

        /// <summary>Looks a resource up through this element, its ancestors and the application.</summary>
        internal bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.parent)
                if (e is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value))
                    return true;
            value = null;
            return Application.Current?.Resources.TryGetValue(key, out value) == true;
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            SetDynamicResourceKey(property, key);
            lock (dynamicResourceUsers)
            {
                dynamicResourceUsers.RemoveAll(w => !w.TryGetTarget(out _));
                if (!dynamicResourceUsers.Any(w => w.TryGetTarget(out var e) && e == this))
                    dynamicResourceUsers.Add(new WeakReference<Element>(this));
            }
            ResolveDynamicResource(property, key);
        }

        void ResolveDynamicResource(BindableProperty property, string key)
        {
            if (TryFindResource(key, out var value))
                SetLocal(property, value, clearBindings: true, fromBinding: null, fromDynamicResource: true);
        }

        /// <summary>A resource dictionary's key was (re)set: the elements using it as a DynamicResource follow.</summary>
        internal static void OnResourceChanged(string key) => BindingExpression.OnUiThread(() => ResourceChanged(key));

        static void ResourceChanged(string key)
        {
            List<Element> users;
            lock (dynamicResourceUsers)
                users = dynamicResourceUsers.Select(w => w.TryGetTarget(out var e) ? e : null).Where(e => e != null).ToList();
            foreach (var user in users)
                foreach (var (property, k) in user.DynamicResources)
                    if (k == key)
                        user.ResolveDynamicResource(property, key);
        }

        internal interface ITemplatedOwner
        {
            Element TemplateRoot { get; }
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    public class VisualElement : Element, IResourcesProvider
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
            coerceValue: (b, v) => { var e = (VisualElement)b; e.isEnabledExplicit = (bool)v; return e.isEnabledExplicit && e.IsEnabledCore; });
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyles());
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        bool isEnabledExplicit = true;
        ResourceDictionary resources;
        ObservableCollection<TriggerBase> triggers;
        Style implicitStyle;
        Style appliedStyle;

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        // Nothing is laid out: the size is -1 until code calls Layout.
        public double X { get; private set; }
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;

        public event EventHandler SizeChanged;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        public INavigation Navigation => Internals.NavigationFinder.For(this);

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set
            {
                if (resources == value)
                    return;
                OnPropertyChanging();
                resources = value;
                OnPropertyChanged();
                OnAncestryChanged();
            }
        }

        bool IResourcesProvider.IsResourcesCreated => resources != null;

        public IList<TriggerBase> Triggers => triggers ??= new HookedCollection<TriggerBase>(t => t.AttachTo(this), t => t.DetachFrom(this));

        /// <summary>Whether this element may be enabled besides its IsEnabled value (command elements: CanExecute).</summary>
        protected virtual bool IsEnabledCore => true;

        protected void RefreshIsEnabledProperty() => SetLocalKeepingBindings(IsEnabledProperty, isEnabledExplicit);

        /// <summary>A command element follows its command's CanExecuteChanged, and the one that replaces it.</summary>
        protected void CommandChanged(ICommand oldCommand, ICommand newCommand)
        {
            if (oldCommand != null)
                oldCommand.CanExecuteChanged -= CanExecuteChanged;
            if (newCommand != null)
                newCommand.CanExecuteChanged += CanExecuteChanged;
            RefreshIsEnabledProperty();
        }

        void CanExecuteChanged(object sender, EventArgs e) => RefreshIsEnabledProperty();

        void SetLocalKeepingBindings(BindableProperty property, object value) => SetLocal(property, value, clearBindings: false, fromBinding: GetBinding(property));

        /// <summary>
        /// Sets IsFocused at once, raises Focused and always returns true; Xamarin.Forms instead
        /// asks the renderer through FocusChangeRequested, returns false when nothing answers, and
        /// raises Focused only when the platform actually sets IsFocused.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused)
                return true;
            SetValue(IsFocusedProperty, true);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// Clears IsFocused and raises Unfocused directly; Xamarin.Forms only sends an unfocus
        /// request to the renderer and raises Unfocused when the platform reports the change.
        /// </summary>
        public void Unfocus()
        {
            if (!IsFocused)
                return;
            SetValue(IsFocusedProperty, false);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>
        /// Gives back WidthRequest and HeightRequest as they stand (-1 each when unset), where
        /// Xamarin.Forms asks the platform renderer for the native size of the view.
        /// </summary>
        protected virtual SizeRequest OnMeasure(double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(WidthRequest, HeightRequest));

        internal override void OnResourceScopeChanged()
        {
            implicitStyle = FindImplicitStyle();
            ApplyStyles();
        }

        Style FindImplicitStyle()
        {
            for (var type = GetType(); type != null && type != typeof(Element); type = type.BaseType)
                if (TryFindResource(type.FullName, out var value) && value is Style style && (type == GetType() || style.ApplyToDerivedTypes))
                    return style;
            return null;
        }

        void ApplyStyles()
        {
            var effective = Style ?? implicitStyle;
            if (effective == appliedStyle)
                return;
            appliedStyle?.Unapply(this);
            appliedStyle = effective;
            effective?.Apply(this);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        ObservableCollection<IGestureRecognizer> gestureRecognizers;

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers =>
            gestureRecognizers ??= new HookedCollection<IGestureRecognizer>(g => Adopt(g as Element), g => Release(g as Element));
    }

    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        /// <summary>A person's tap on the view carrying this recognizer: the command (when it can execute), then Tapped.</summary>
        public void SendTapped(View sender)
        {
            var command = Command;
            var parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
            Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
    }

    public abstract class Effect
    {
        public Element Element { get; private set; }
        public bool IsAttached { get; private set; }

        internal void Attach(Element element)
        {
            Element = element;
            IsAttached = true;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetached();
            IsAttached = false;
            Element = null;
        }

        protected abstract void OnAttached();
        protected abstract void OnDetached();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResolutionGroupNameAttribute : Attribute
    {
        public ResolutionGroupNameAttribute(string name) { ShortName = name; }
        public string ShortName { get; }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            var found = element.FindByName(name);
            return found is T t ? t : default;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name) => name != null && names.TryGetValue(name, out var found) ? found : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null)
                bindable.SetValue(NameScopeProperty, value);
        }
    }

    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }
}
