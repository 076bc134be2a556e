using System;
using System.Collections.Generic;
using System.Linq;

namespace Abbyy.Connectors.Dms.Models
{
    /// <summary>
    /// The values of one DMS field.
    /// </summary>
    public abstract class FieldValue
    {
        public string Name { get; set; }

        /// <summary>
        /// Appends the values of another value of the same type.
        /// </summary>
        public abstract void Add(FieldValue fieldValue);

        /// <summary>
        /// A copy with its own list of values.
        /// </summary>
        public abstract FieldValue Clone();
    }

    public abstract class FieldValue<T> : FieldValue
    {
        public List<T> Values { get; set; } = new List<T>();

        public T FirstValue
        {
            get { return Values.FirstOrDefault(); }
            set { Values = new List<T> { value }; }
        }

        public override void Add(FieldValue fieldValue)
        {
            Values.AddRange(((FieldValue<T>)fieldValue).Values);
        }

        public override FieldValue Clone()
        {
            var clone = (FieldValue<T>)MemberwiseClone();
            clone.Values = new List<T>(Values);
            return clone;
        }

        public override string ToString()
        {
            return $"{Name} = [{string.Join(", ", Values)}]";
        }
    }

    public class StringFieldValue : FieldValue<string>
    {
    }

    public class DecimalFieldValue : FieldValue<decimal>
    {
    }

    public class DateTimeFieldValue : FieldValue<DateTime?>
    {
    }

    public class BooleanFieldValue : FieldValue<bool>
    {
    }
}
