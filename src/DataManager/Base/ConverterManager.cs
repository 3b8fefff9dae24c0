using System;
using System.Globalization;

namespace Alsaren.DataManager.Base
{
    /// <summary>
    /// The converter from a parameter's text to T; Convert is null for a type with no converter.
    /// Numbers are read in the invariant culture and the whole text must parse.
    /// </summary>
    public static class ConverterManager<T>
    {
        public static readonly Func<string, T> Convert = (Func<string, T>)CreateConverter();

        private static Delegate CreateConverter()
        {
            if (typeof(T) == typeof(int))
                return new Func<string, int>(text => int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture));
            if (typeof(T) == typeof(double))
                return new Func<string, double>(text => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
            if (typeof(T) == typeof(float))
                return new Func<string, float>(text => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
            if (typeof(T) == typeof(string))
                return new Func<string, string>(text => text);
            if (typeof(T) == typeof(bool))
                return new Func<string, bool>(ToBool);
            return null;
        }

        /// <summary>
        /// 0 and 1, or true and false in any case.
        /// </summary>
        private static bool ToBool(string text)
        {
            if (text == "1")
                return true;
            if (text == "0")
                return false;
            return bool.Parse(text);
        }
    }
}
