using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace Garlatix
{
    /// <summary>
    /// Converts strings through T's public static TryParse(string, out T) and converts back to
    /// string only.
    /// </summary>
    public class TryParseTypeConverter<T> : TypeConverter
    {
        private delegate bool TryParseDelegate(string input, out T value);
        private static readonly TryParseDelegate _tryParse;

        /// <summary>
        /// Runs once per closed T; a missing TryParse throws here and surfaces as
        /// TypeInitializationException on first use.
        /// </summary>
        static TryParseTypeConverter()
        {
            // Only this exact signature matches; overloads taking styles or a format provider are
            // ignored.
            var MethodInfo = typeof(T).GetMethod("TryParse", new[] { typeof(string), typeof(T).MakeByRefType() });
            if (MethodInfo == null)
            {
                throw new TypeAccessException("TryParseメソッドが見つからないぽい？");
            }

            var paramValue = Expression.Parameter(typeof(T).MakeByRefType());
            var paramInput = Expression.Parameter(typeof(string));
            // Compiled once so each conversion avoids a reflection call.
            _tryParse = Expression.Lambda<TryParseDelegate>(Expression.Call(MethodInfo, paramInput, paramValue), paramInput, paramValue).Compile();
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            T result;
            // Non-string input reaches TryParse as null; on failure the base converter throws
            // NotSupportedException.
            return _tryParse((value as string), out result) ? result : base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string);
    }
}
