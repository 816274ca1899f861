// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): BindableProperty and BindableObject, the property engine
// the app's controls are written on. Each property keeps layered values (default < inherited binding context
// < style < local value or binding < trigger), calls propertyChanging/propertyChanged only on a real change,
// and pushes TwoWay/OneWayToSource bindings back to their source.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public sealed class BindableProperty
    {
        public static readonly object UnsetValue = new object();

        MemberInfo member;
        bool memberResolved;

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isAttached, bool isReadOnly = false)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            // Here a default of another type is converted, or kept as it is if conversion fails.
            // Xamarin.Forms instead throws ArgumentException when the default does not match the
            // return type, for example 0 given for a double property.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && ValueConversion.TryConvert(defaultValue, returnType, out var converted))
                defaultValue = converted;
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsAttached = isAttached;
            IsReadOnly = isReadOnly;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        /// <summary>The CLR property (or the static Get method of an attached property) whose attributes name a type converter.</summary>
        internal MemberInfo Member
        {
            get
            {
                if (!memberResolved && DeclaringType != null)
                {
                    member = (MemberInfo)DeclaringType.GetProperty(PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                             ?? DeclaringType.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == PropertyName)
                             ?? (MemberInfo)DeclaringType.GetMethod("Get" + PropertyName, BindingFlags.Public | BindingFlags.Static);
                    memberResolved = true;
                }
                return member;
            }
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        /// <summary>Converts a value to the property's type; null for a value type becomes the type's default.</summary>
        internal bool TryConvert(ref object value)
        {
            if (value == null && ReturnType.IsValueType && Nullable.GetUnderlyingType(ReturnType) == null)
            {
                value = Activator.CreateInstance(ReturnType);
                return true;
            }
            return ValueConversion.TryConvert(value, ReturnType, out value, Member);
        }

        public override string ToString() => (DeclaringType?.Name + ".") + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextPropertyChanged());

        internal sealed class Slot
        {
            public object Value;                 // the effective value, as last announced
            public bool HasDefault;
            public object Default;
            public bool HasInherited;
            public object Inherited;
            public bool HasStyle;
            public object StyleValue;
            public bool HasLocal;
            public object Local;
            public List<(object owner, object value)> Triggers;
            public BindingExpression Binding;
            public string DynamicResourceKey;
        }

        readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        Slot Find(BindableProperty property) => slots.TryGetValue(property, out var slot) ? slot : null;

        Slot SlotOf(BindableProperty property)
        {
            if (!slots.TryGetValue(property, out var slot))
            {
                slot = new Slot();
                slots[property] = slot;
                slot.Value = DefaultOf(property, slot);
            }
            return slot;
        }

        object DefaultOf(BindableProperty property, Slot slot)
        {
            if (!slot.HasDefault)
            {
                slot.HasDefault = true;
                slot.Default = property.DefaultValue;
                if (property.DefaultValueCreator != null)
                {
                    var created = property.DefaultValueCreator(this);
                    property.TryConvert(ref created);
                    slot.Default = created;
                }
            }
            return slot.Default;
        }

        internal object DefaultValueOf(BindableProperty property) => DefaultOf(property, SlotOf(property));

        static object Effective(Slot s) =>
            s.Triggers != null && s.Triggers.Count > 0 ? s.Triggers[s.Triggers.Count - 1].value
            : s.HasLocal ? s.Local
            : s.HasStyle ? s.StyleValue
            : s.HasInherited ? s.Inherited
            : s.Default;

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            var slot = Find(property);
            if (slot != null)
                return slot.Value;
            return property.DefaultValueCreator != null ? SlotOf(property).Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value) => SetLocal(property, value, clearBindings: true, fromBinding: null);

        internal void SetLocal(BindableProperty property, object value, bool clearBindings, BindingExpression fromBinding, bool fromDynamicResource = false)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (!property.TryConvert(ref value))
            {
                if (fromBinding != null)
                    return;
                // Here an unconvertible value set directly throws. Xamarin.Forms' SetValue instead
                // logs a warning and leaves the property unchanged.
                throw new ArgumentException($"Value \"{value}\" ({value?.GetType().Name}) is not assignable to {property}");
            }
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                if (fromBinding != null)
                    return;
                throw new ArgumentException($"Value \"{value}\" is an invalid value for {property}");
            }
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            var slot = SlotOf(property);
            if (clearBindings)
            {
                if (!fromDynamicResource)
                    slot.DynamicResourceKey = null;
                var mode = slot.Binding?.RealizedMode;
                if (mode == BindingMode.OneWay || mode == BindingMode.OneTime)
                    RemoveBinding(property);
            }
            slot.HasLocal = true;
            slot.Local = value;
            Announce(property, slot, fromBinding);
        }

        /// <summary>Recomputes the effective value and, when it changed, raises the callbacks and events.</summary>
        void Announce(BindableProperty property, Slot slot, BindingExpression fromBinding)
        {
            var old = slot.Value;
            var now = Effective(slot);
            bool same = property == BindingContextProperty ? ReferenceEquals(old, now) : Equals(old, now);
            if (same)
                return;
            property.PropertyChanging?.Invoke(this, old, now);
            OnPropertyChanging(property.PropertyName);
            slot.Value = now;
            if (slot.Binding != null && slot.Binding != fromBinding)
                slot.Binding.ApplyToSource();
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, now);
        }

        internal void SetStyleValue(BindableProperty property, object value)
        {
            property.TryConvert(ref value);
            var slot = SlotOf(property);
            slot.HasStyle = true;
            slot.StyleValue = value;
            Announce(property, slot, null);
        }

        internal void ClearStyleValue(BindableProperty property)
        {
            var slot = Find(property);
            if (slot == null || !slot.HasStyle)
                return;
            slot.HasStyle = false;
            slot.StyleValue = null;
            Announce(property, slot, null);
        }

        internal void AddTriggerValue(BindableProperty property, object owner, object value)
        {
            property.TryConvert(ref value);
            var slot = SlotOf(property);
            slot.Triggers ??= new List<(object, object)>();
            slot.Triggers.RemoveAll(t => t.owner == owner);
            slot.Triggers.Add((owner, value));
            Announce(property, slot, null);
        }

        internal void RemoveTriggerValue(BindableProperty property, object owner)
        {
            var slot = Find(property);
            if (slot?.Triggers == null || slot.Triggers.RemoveAll(t => t.owner == owner) == 0)
                return;
            Announce(property, slot, null);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            RemoveBinding(targetProperty);
            var expression = binding.CreateExpression(this, targetProperty);
            SlotOf(targetProperty).Binding = expression;
            expression.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = Find(property);
            if (slot?.Binding == null)
                return;
            slot.Binding.Detach();
            slot.Binding = null;
        }

        internal BindingExpression GetBinding(BindableProperty property) => Find(property)?.Binding;

        internal IEnumerable<BindingExpression> Bindings =>
            slots.Values.Where(s => s.Binding != null).Select(s => s.Binding).ToList();

        /// <summary>Stops every binding of this object listening to its sources (a discarded item view).</summary>
        internal void DetachBindings()
        {
            foreach (var binding in Bindings)
                binding.Detach();
        }

        internal object InheritedBindingContext => Find(BindingContextProperty) is Slot s && s.HasInherited ? s.Inherited : null;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            var slot = bindable.SlotOf(BindingContextProperty);
            if (slot.HasInherited && ReferenceEquals(slot.Inherited, value))
                return;
            slot.HasInherited = true;
            slot.Inherited = value;
            if (slot.Binding != null)
                slot.Binding.Apply();
            bindable.Announce(BindingContextProperty, slot, null);
        }

        void BindingContextPropertyChanged()
        {
            foreach (var binding in Bindings)
                if (binding.Property != BindingContextProperty && binding.UsesContext)
                    binding.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        internal void SetDynamicResourceKey(BindableProperty property, string key)
        {
            var slot = SlotOf(property);
            RemoveBinding(property);
            slot.DynamicResourceKey = key;
        }

        internal IEnumerable<(BindableProperty property, string key)> DynamicResources =>
            slots.Where(kv => kv.Value.DynamicResourceKey != null).Select(kv => (kv.Key, kv.Value.DynamicResourceKey)).ToList();
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
