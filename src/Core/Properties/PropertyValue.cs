/*
 * Wraps a settable stored value of type T and exposes it as U, with a HasValue test and an
 * optional localizable label. The int, Guid, DateTime, bool and double subclasses store T? and
 * return the type's default from Value when nothing is set, so callers must check HasValue to tell
 * an unset value from a real zero, empty Guid or false. The string subclass treats an empty string
 * as no value, and the multiline subclass rewrites line breaks to HTML on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldabex.Core.Properties
{
    public abstract class PropertyValue<T, U>
    {
        /// <summary>
        /// Raw stored value; each subclass decides how it maps to Value and what counts as present.
        /// </summary>
        protected T _value;

        public abstract U Value { get; }

        public abstract bool HasValue { get; }


        /// <summary>
        /// Use SetProperty instead.
        /// Only use in case you know what you are doing.
        /// </summary>
        public abstract void SetValue(T value);

        protected PropertyValue()
        {

        }

        public Resources Label { get; set; }

        /// <summary>
        /// Carries a resource key plus display text; Text starts empty and is filled in separately,
        /// and ToString returns only Text, never the key.
        /// </summary>
        public class Resources
        {
            private string _key;

            public Resources(string key)
            {
                _key = key;
                Text = string.Empty;
            }

            public string Text { get; set; }

            public string TextKey
            {
                get { return _key; }
            }

            public override string ToString()
            {
                return Text;
            }
        }
    }

    public class StringPropertyValue : PropertyValue<string, string>
    {
        public override string Value
        {
            get { return _value; }
        }

        public override bool HasValue => !string.IsNullOrEmpty(Value);

        public override void SetValue(string value)
        {
            // A null argument is ignored, so once a value is set it cannot be cleared back to null
            // through this method.
            if (value != null)
                _value = value.ToString();
        }
    }

    public class MultilinePropertyValue : StringPropertyValue
    {
        /// <summary>
        /// Maps substrings to their HTML replacements; it is exposed through HtmlReplacements, so
        /// callers can add further pairs.
        /// </summary>
        private Dictionary<string, string> _replacements = new Dictionary<string, string>();

        public MultilinePropertyValue()
        {
            _replacements.Add(Environment.NewLine, "</br>");
        }

        public Dictionary<string, string> HtmlReplacements => _replacements;

        public override string Value
        {
            get
            {
                if (_value == null)
                    return null;
                // Applies each replacement to the result of the one before, so "a" + NewLine + "b"
                // becomes "a</br>b"; HasValue also reads this rewritten text.
                return _replacements.Aggregate(_value, (current, values) => current.Replace(values.Key, values.Value));
            }
        }
    }

    public class IntPropertyValue : PropertyValue<int?, int>
    {
        public override int Value
        {
            // Returns 0 when nothing is set; check HasValue to tell that case apart from a stored
            // 0.
            get { return _value.GetValueOrDefault(); }
        }

        public override bool HasValue => _value.HasValue;

        public override void SetValue(int? value)
        {
            _value = value;
        }
    }

    public class GuidPropertyValue : PropertyValue<Guid?, Guid>
    {
        public override Guid Value
        {
            get { return _value.GetValueOrDefault(); }
        }

        public override bool HasValue => _value.HasValue;

        public override void SetValue(Guid? value)
        {
            _value = value;
        }
    }

    public class DateTimePropertyValue : PropertyValue<DateTime?, DateTime>
    {
        public override DateTime Value
        {
            get { return _value.GetValueOrDefault(); }
        }

        public override bool HasValue => _value.HasValue;

        public override void SetValue(DateTime? value)
        {
            _value = value;
        }
    }

    public class BoolPropertyValue : PropertyValue<bool?, bool>
    {
        public override bool HasValue => _value.HasValue;

        public override bool Value
        {
            get { return _value.GetValueOrDefault(); }
        }

        public override void SetValue(bool? value)
        {
            _value = value;
        }
    }

    public class DoublePropertyValue : PropertyValue<double?, double>
    {
        public override bool HasValue => _value.HasValue;

        public override double Value
        {
            get { return _value.GetValueOrDefault(); }
        }

        public override void SetValue(double? value)
        {
            _value = value;
        }
    }
}
