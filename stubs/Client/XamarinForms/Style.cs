// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Style and Setter (style-level values, BasedOn chains, implicit
// styles), DataTrigger (a binding watched per element; its setters apply above local values while the bound value
// equals Value, and are removed when it stops), and the visual state manager's containers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>Names the XAML attribute that supplies a constructor parameter (Style and DataTrigger take TargetType).</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        readonly ConditionalWeakTable<BindableObject, List<BindableProperty>> applied = new ConditionalWeakTable<BindableObject, List<BindableProperty>>();

        public Style([Parameter("TargetType")] Type targetType)
        {
            TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
        }

        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public string Class { get; set; }

        IEnumerable<Setter> AllSetters(BindableObject target)
        {
            var chain = new List<Style>();
            for (var s = this; s != null && !chain.Contains(s); s = s.BasedOn ?? s.BaseStyleByKey(target))
                chain.Insert(0, s);
            return chain.SelectMany(s => s.Setters);
        }

        Style BaseStyleByKey(BindableObject target) =>
            BaseResourceKey != null && target is Element e && e.TryFindResource(BaseResourceKey, out var v) ? v as Style : null;

        internal void Apply(BindableObject target)
        {
            var properties = new List<BindableProperty>();
            foreach (var setter in AllSetters(target))
            {
                if (setter.Property == null)
                    continue;
                target.SetStyleValue(setter.Property, setter.Value);
                properties.Add(setter.Property);
            }
            applied.AddOrUpdate(target, properties);
            if (target is VisualElement ve)
                foreach (var trigger in Triggers)
                    trigger.AttachTo(ve);
        }

        internal void Unapply(BindableObject target)
        {
            if (target is VisualElement ve)
                foreach (var trigger in Triggers)
                    trigger.DetachFrom(ve);
            if (!applied.TryGetValue(target, out var properties))
                return;
            applied.Remove(target);
            foreach (var property in properties.Distinct())
                target.ClearStyleValue(property);
        }
    }

    public abstract class TriggerBase : BindableObject
    {
        internal TriggerBase(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; }

        internal abstract void AttachTo(BindableObject target);
        internal abstract void DetachFrom(BindableObject target);
    }

    /// <summary>
    /// Xamarin.Forms triggers also carry EnterActions and ExitActions, declared on TriggerBase, but
    /// this stub has neither, so only the Setters of a DataTrigger take effect.
    /// </summary>
    [ContentProperty(nameof(Setters))]
    public sealed class DataTrigger : TriggerBase
    {
        readonly Dictionary<BindableObject, Watcher> watchers = new Dictionary<BindableObject, Watcher>();

        public DataTrigger([Parameter("TargetType")] Type targetType) : base(targetType) { }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal override void AttachTo(BindableObject target)
        {
            if (watchers.ContainsKey(target) || Binding == null)
                return;
            var watcher = new Watcher(this, target);
            watchers[target] = watcher;
            watcher.Start();
        }

        internal override void DetachFrom(BindableObject target)
        {
            if (!watchers.TryGetValue(target, out var watcher))
                return;
            watchers.Remove(target);
            watcher.Stop();
        }

        void Evaluate(BindableObject target, object boundValue)
        {
            bool on = ValuesMatch(boundValue, Value);
            foreach (var setter in Setters)
            {
                if (setter.Property == null)
                    continue;
                if (on)
                    target.AddTriggerValue(setter.Property, setter, setter.Value);
                else
                    target.RemoveTriggerValue(setter.Property, setter);
            }
        }

        internal static bool ValuesMatch(object bound, object expected)
        {
            if (Equals(bound, expected))
                return true;
            if (bound == null || expected == null)
                return false;
            return expected is string text && ValueConversion.TryConvert(text, bound.GetType(), out var converted) && Equals(bound, converted);
        }

        /// <summary>Evaluates the trigger's binding in the binding context of one element.</summary>
        sealed class Watcher : BindableObject
        {
            static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(Watcher), null,
                propertyChanged: (b, o, n) => ((Watcher)b).Changed());

            readonly DataTrigger trigger;
            readonly BindableObject target;
            bool started;

            public Watcher(DataTrigger trigger, BindableObject target)
            {
                this.trigger = trigger;
                this.target = target;
            }

            public void Start()
            {
                target.BindingContextChanged += TargetContextChanged;
                BindingContext = target.BindingContext;
                SetBinding(ValueProperty, trigger.Binding);
                started = true;
                Changed();
            }

            public void Stop()
            {
                started = false;
                target.BindingContextChanged -= TargetContextChanged;
                RemoveBinding(ValueProperty);
                foreach (var setter in trigger.Setters)
                    if (setter.Property != null)
                        target.RemoveTriggerValue(setter.Property, setter);
            }

            void TargetContextChanged(object sender, EventArgs e) => BindingContext = target.BindingContext;

            void Changed()
            {
                if (started)
                    trigger.Evaluate(target, GetValue(ValueProperty));
            }
        }
    }

    /// <summary>
    /// Xamarin.Forms' VisualStateManager also has GoToState, which applies the setters of a named
    /// state, but this stub has no GoToState and only stores the groups attached to an element.
    /// </summary>
    public static class VisualStateManager
    {
        public class CommonStates
        {
            public const string Normal = "Normal";
            public const string Disabled = "Disabled";
            public const string Focused = "Focused";
            public const string Selected = "Selected";
        }

        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups",
            typeof(VisualStateGroupList), typeof(VisualElement), null, defaultValueCreator: b => new VisualStateGroupList());

        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement) =>
            (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);

        public static void SetVisualStateGroups(VisualElement visualElement, VisualStateGroupList value) =>
            visualElement.SetValue(VisualStateGroupsProperty, value);
    }

    public class VisualStateGroupList : Collection<VisualStateGroup> { }

    [ContentProperty(nameof(States))]
    [Xaml.RuntimeNameProperty(nameof(Name))]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
    }

    [ContentProperty(nameof(Setters))]
    [Xaml.RuntimeNameProperty(nameof(Name))]
    public sealed class VisualState
    {
        public string Name { get; set; }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }
}
