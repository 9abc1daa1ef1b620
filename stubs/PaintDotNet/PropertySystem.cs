// Stand-in for the host program's property system (PaintDotNet.PropertySystem): a plain
// replacement with only the members that the plugin and example/PastelHost call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PaintDotNet.PropertySystem
{
    /// <summary>
    /// A named value; while ReadOnly it refuses a new value, and each change applies the rules of
    /// the collection that holds it.
    /// </summary>
    public class Property
    {
        private object value;

        public Property(object name, object defaultValue)
        {
            Name = name.ToString();
            value = defaultValue;
        }

        public string Name { get; }
        public bool ReadOnly { get; set; }
        internal PropertyCollection? Owner { get; set; }

        public object Value
        {
            get => value;
            set
            {
                if (ReadOnly)
                {
                    throw new InvalidOperationException(Name + " is read-only");
                }

                this.value = Validate(value);
                Owner?.ApplyRules();
            }
        }

        protected virtual object Validate(object newValue)
        {
            return newValue;
        }

        internal Property Clone()
        {
            return (Property)MemberwiseClone();
        }
    }

    /// <summary>
    /// A number that refuses a value outside MinValue..MaxValue.
    /// </summary>
    public abstract class ScalarProperty<T> : Property where T : struct, IComparable<T>
    {
        protected ScalarProperty(object name, T defaultValue, T minValue, T maxValue)
            : base(name, defaultValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public new T Value
        {
            get => (T)base.Value;
            set => base.Value = value;
        }

        protected override object Validate(object newValue)
        {
            T number = (T)Convert.ChangeType(newValue, typeof(T), CultureInfo.InvariantCulture);
            if (number.CompareTo(MinValue) < 0 || number.CompareTo(MaxValue) > 0)
            {
                throw new ArgumentOutOfRangeException(Name, newValue, Name + " must be from " + MinValue + " to " + MaxValue);
            }

            return number;
        }
    }

    public sealed class Int32Property : ScalarProperty<int>
    {
        public Int32Property(object name, int defaultValue, int minValue, int maxValue)
            : base(name, defaultValue, minValue, maxValue)
        {
        }
    }

    public sealed class DoubleProperty : ScalarProperty<double>
    {
        public DoubleProperty(object name, double defaultValue, double minValue, double maxValue)
            : base(name, defaultValue, minValue, maxValue)
        {
        }
    }

    public abstract class PropertyCollectionRule
    {
        public abstract void Apply(PropertyCollection props);
    }

    /// <summary>
    /// The target is read-only while the source's value is one of the values; the reverse when
    /// inverse.
    /// </summary>
    public sealed class ReadOnlyBoundToValueRule<TValue, TProperty> : PropertyCollectionRule
        where TProperty : Property
    {
        private readonly object target;
        private readonly object source;
        private readonly TValue[] values;
        private readonly bool inverse;

        public ReadOnlyBoundToValueRule(object targetPropertyName, object sourcePropertyName, TValue[] valuesForReadOnly, bool inverse)
        {
            target = targetPropertyName;
            source = sourcePropertyName;
            values = valuesForReadOnly;
            this.inverse = inverse;
        }

        public override void Apply(PropertyCollection props)
        {
            object sourceValue = ((TProperty)props[source]).Value;
            props[target].ReadOnly = values.Contains((TValue)sourceValue) != inverse;
        }
    }

    /// <summary>
    /// Properties by name, in the order given; the rules are applied whenever a value changes.
    /// </summary>
    public sealed class PropertyCollection : IEnumerable<Property>
    {
        private readonly List<Property> props;
        private readonly List<PropertyCollectionRule> rules;

        public PropertyCollection(IEnumerable<Property> props, IEnumerable<PropertyCollectionRule>? rules = null)
        {
            this.props = props.ToList();
            this.rules = rules?.ToList() ?? new List<PropertyCollectionRule>();
            this.props.ForEach(p => p.Owner = this);
            ApplyRules();
        }

        public Property this[object name] => props.Single(p => p.Name == name.ToString());

        internal void ApplyRules()
        {
            rules.ForEach(r => r.Apply(this));
        }

        /// <summary>
        /// A copy with its own values and the same rules.
        /// </summary>
        internal PropertyCollection Clone()
        {
            return new PropertyCollection(props.Select(p => p.Clone()), rules);
        }

        public IEnumerator<Property> GetEnumerator() => props.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
