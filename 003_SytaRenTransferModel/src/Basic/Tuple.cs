/*
 * Generic pair and triple that serialize to JSON as first, second and third, and that also act as
 * their own TypeConverter, turning themselves into text and back. ToString writes the type names
 * and the values between fixed markers, joined by '|'. ConvertFrom splits such text, looks up each
 * type by name and converts each value string with that type's converter. It then builds a new
 * tuple through reflection. The triple repeats the pair's text format with a third slot.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Globalization;

namespace SytaRen.TransferModel.Basic
{
    public class JsonTuple<T1, T2> : TypeConverter
    {
        [JsonProperty("first")]
        public T1 First { get; set; }
        [JsonProperty("second")]
        public T2 Second { get; set; }

        public JsonTuple(T1 first, T2 second)
        {
            this.First = first;
            this.Second = second;
        }

        public JsonTuple()
        {
        }

        /// <summary>
        /// Separates both the type names and the values in the text form.
        /// </summary>
        static readonly char SEPARATOR_CHAR = '|';

        public override string ToString()
        {
            // For a pair of ints 1 and 2 this yields Tuple<System.Int32|System.Int32>(1|2); null
            // values are written as the word null.
            return "Tuple<" + typeof(T1) + SEPARATOR_CHAR + typeof(T2) + ">(" +
                SafeString(First) + SEPARATOR_CHAR + SafeString(Second) + ")";
        }

        public override bool Equals(object obj)
        {
            // A triple whose first two values match also passes this check, because it derives
            // from the pair.
            if (obj == null || !(obj is JsonTuple<T1,T2>))
                return false;

            JsonTuple<T1, T2> other = obj as JsonTuple<T1, T2>;
            // Calls Equals on this tuple's First and Second, so both must be non-null here.
            return First.Equals(other.First) && Second.Equals(other.Second);
        }

        public override int GetHashCode()
        {
            return new { First, Second }.GetHashCode();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var description = value as string;
            // Tracing Tuple<System.Int32|System.Int32>(1|2): splitting on >( gives
            // Tuple<System.Int32|System.Int32 and 1|2).
            string[] split = description.Split(new string[] { ">(" }, StringSplitOptions.None);

            var firstPart = split[0]; // "Tuple<System.String|System.String"
            // Keeps the text after the first '<', here System.Int32|System.Int32, which the next
            // step splits into the two type names.
            string typeString = firstPart.Substring(firstPart.IndexOf('<') + 1);

            var types = typeString.Split(SEPARATOR_CHAR);
            var type1 = Type.GetType(types[0]);
            var type2 = Type.GetType(types[1]);
            Type tupleType = typeof(JsonTuple<,>).MakeGenericType(new Type[] {type1, type2});

            var converter1 = TypeDescriptor.GetConverter(type1);
            var converter2 = TypeDescriptor.GetConverter(type2);

            // Drops the closing parenthesis, leaving 1|2; the value text must not itself contain
            // '|', or the parts shift.
            string secondPart = split[1].Substring(0, split[1].Length - 1);
            var showedParts = secondPart.Split(SEPARATOR_CHAR);
            var val1 = showedParts[0];
            var val2 = showedParts[1];
            // Builds the tuple through its two-argument constructor from values that each type's
            // converter parses from text, so "1" and "2" become ints.
            var instance = Activator.CreateInstance(tupleType, new object[] {
                converter1.ConvertFromString(val1),
                converter2.ConvertFromString(val2),
            });
            return instance;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Reuses the source check, so only string is accepted as a destination type.
            return CanConvertFrom(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Any non-null value becomes its ToString text, whatever destinationType is.
            return value != null ? value.ToString() : base.ConvertTo(context, culture, value, destinationType);
        }
        private string SafeString(object obj)
        {
            if (obj == null)
                return "null";

            return obj.ToString();
        }
    }

    public class JsonTuple3<T1, T2, T3> : JsonTuple<T1, T2>
    {

        [JsonProperty("third")]
        public T3 Third { get; set; }

        public JsonTuple3(T1 first, T2 second, T3 third)
            : base(first, second)
        {
            this.Third = third;
        }

        public JsonTuple3()
        {
        }


        /// <summary>
        /// Declared again because the base separator is private; using the same '|' keeps both text
        /// formats alike.
        /// </summary>
        static readonly char SEPARATOR_CHAR = '|';

        public override string ToString()
        {
            return "Tuple<" + typeof(T1) + SEPARATOR_CHAR + typeof(T2) + SEPARATOR_CHAR + typeof(T3) +">(" +
                SafeString(First) + SEPARATOR_CHAR + SafeString(Second) + SEPARATOR_CHAR + SafeString(Third) + ")";
        }

        public override bool Equals(object obj)
        {
            // Requires a triple, so from this side a plain pair never equals a triple.
            if (obj == null || !(obj is JsonTuple3<T1, T2, T3>))
                return false;

            JsonTuple3<T1, T2, T3> other = obj as JsonTuple3<T1, T2, T3>;
            return First.Equals(other.First) && Second.Equals(other.Second)&& Third.Equals(other.Third);
        }

        public override int GetHashCode()
        {
            return new { First, Second, Third }.GetHashCode();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var description = value as string;
            // Parses the same way as the pair, but with three type names and three values, as in
            // Tuple<System.Int32|System.Int32|System.String>(1|2|a).
            string[] split = description.Split(new string[] { ">(" }, StringSplitOptions.None);

            var firstPart = split[0]; // "Tuple<System.String|System.String"
            string typeString = firstPart.Substring(firstPart.IndexOf('<') + 1);

            var types = typeString.Split(SEPARATOR_CHAR);
            var type1 = Type.GetType(types[0]);
            var type2 = Type.GetType(types[1]);
            var type3 = Type.GetType(types[2]);
            Type tupleType = typeof(JsonTuple3<,,>).MakeGenericType(new Type[] {type1, type2, type3});

            var converter1 = TypeDescriptor.GetConverter(type1);
            var converter2 = TypeDescriptor.GetConverter(type2);
            var converter3 = TypeDescriptor.GetConverter(type3);

            string secondPart = split[1].Substring(0, split[1].Length - 1);
            var showedParts = secondPart.Split(SEPARATOR_CHAR);
            var val1 = showedParts[0];
            var val2 = showedParts[1];
            var val3 = showedParts[2];

            var instance = Activator.CreateInstance(tupleType, new object[] {
                converter1.ConvertFromString(val1),
                converter2.ConvertFromString(val2),
                converter3.ConvertFromString(val3)
            });
            return instance;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return CanConvertFrom(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return value != null ? value.ToString() : base.ConvertTo(context, culture, value, destinationType);
        }
        /// <summary>
        /// A private copy of the base helper, which this class cannot reach.
        /// </summary>
        private string SafeString(object obj)
        {
            if (obj == null)
                return "null";

            return obj.ToString();
        }
    }
}
