using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Raltero.Utils
{
    /// <summary>
    /// Helper class for argument validation against preconditions.
    /// </summary>
    public static class Validation
    {		
        /// <summary>
        /// Ensures the specified object is not null.
        /// </summary>
        /// <param name="obj">The object to check for null.</param>
        /// <param name="name">Name of the object being checked; used for the exception message.</param>
        /// <returns>The <see cref="object"/> if not null.</returns>
        /// <exception cref="System.ArgumentNullException">If the object is null.</exception>
        public static object CheckNotNull(object obj, string name)
        {
            if (ReferenceEquals(obj,null))
            {
                throw new ArgumentNullException(name ?? string.Empty);
            }
            return obj;
        }
        /// <summary>
        /// Ensures the specified object is not null.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the object.</typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="name">Name of the object being checked; used for the exception message.</param>
        /// <returns>The <typeparamref name="T"/> object.</returns>
        /// <exception cref="System.ArgumentNullException">If the object is null.</exception>
        public static T CheckNotNull<T>(this T obj, string name)
        {
            if (ReferenceEquals(obj,null))
            {
                throw new ArgumentNullException(name ?? string.Empty);
            }
            return obj;
        }

        /// <summary>
        /// Ensures the specified string is not null and not empty.
        /// </summary>
        /// <param name="str">The string to ensure is not null and not empty.</param>
        /// <param name="name">The name of the string parameter.</param>
        /// <returns>The string (if specification is met).</returns>
        /// <exception cref="System.ArgumentNullException">If the string is null.</exception>
        /// <exception cref="System.ArgumentException">If the string length is 0.</exception>
        public static string CheckString(this string str, string name)
        {
            CheckNotNull(str, name);
            return CheckNotEmpty(str, name);
        }

        /// <summary>
        /// Ensures the specified string is not null, not empty and contains did not exceed the specified maximum
        /// length (optional).
        /// </summary>
        /// <param name="str">The string to ensure is not null and not empty.</param>
        /// <param name="name">The name of the string parameter.</param>
        /// <param name="maxLength">The max string length (optional).</param>
        /// <returns>The string (if specification is met).</returns>
        /// <exception cref="System.ArgumentNullException">If the string is null.</exception>
        /// <exception cref="System.ArgumentException">If the string length does not meet the specified criteria.</exception>
        public static string CheckString(string str, string name, int maxLength)
        {
            CheckNotNull(str, name);
            CheckNotEmpty(str, name);
            if (str.Length > maxLength)
            {
                throw new ArgumentException(string.Format("String exceeds maximum length: {0} > {1}", str.Length, maxLength));
            }
            return str;
        }

        /// <summary>
        /// Ensures the string is not empty.
        /// </summary>
        /// <param name="str">The string to ensure isn't empty.</param>
        /// <param name="name">Name of the string being checked; used for the exception message.</param>
        /// <returns>The <see cref="System.String"/> if not empty.</returns>
        /// <exception cref="System.ArgumentException">If the string is empty.</exception>
        public static string CheckNotEmpty(string str, string name)
        {
            if (str != null && str.Trim().Length == 0)
            {
                throw new ArgumentException("String cannot be empty", name ?? string.Empty);
            }
            return str;
        }

        /// <summary>
        /// Ensures the type is an <see cref="Enum"/> type.
        /// </summary>
        /// <param name="enumType">The type to ensure is an <see cref="T:System.Enum"/>.</param>
        /// <param name="name">The name of the parameter being checked.</param>
        /// <returns>The validated <see cref="System.Type"/>.</returns>
        public static Type CheckEnumType(Type enumType, string name)
        {
            CheckNotNull(enumType, name);
            if ((enumType.IsGenericType == true) && (enumType.FullName.StartsWith("System.Nullable`1")))
                enumType = enumType.GetGenericArguments()[0];
            if (!enumType.IsEnum)
                throw new ArgumentException("Expecting type to be Enum", name);

            return enumType;
        }

        /// <summary>
        /// Ensures the array is not null.
        /// </summary>
        /// <param name="array">The array of elements to ensure isn't null.</param>
        /// <param name="name">Name of the array being checked; used for the exception message.</param>
        /// <returns>The array if not null.</returns>
        /// <exception cref="System.ArgumentNullException">If the array is null.</exception>
        public static object[] CheckNotNull(object[] array, string name)
        {
            if (array == null)
            {
                throw new ArgumentNullException(name, "Array cannot be null");
            }
            return array;
        }

        /// <summary>
        /// Ensures the array is not null.
        /// </summary>
        /// <param name="array">The array of elements to ensure isn't null.</param>
        /// <param name="name">Name of the array being checked; used for the exception message.</param>
        /// <returns>The array if not null.</returns>
        /// <exception cref="System.ArgumentNullException">If the array is null.</exception>
        public static T[] CheckNotNull<T>(T[] array, string name)
        {
            if (array == null)
            {
                throw new ArgumentNullException(name, "Array cannot be null");
            }
            return array;
        }

        /// <summary>
        /// Ensures the dictionary contains the given key.
        /// </summary>
        /// <param name="dictionary">The <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/> to check.</param>
        /// <param name="key">The <see cref="System.String"/> key to look for.</param>
        /// <exception cref="System.ArgumentException">If the key was not found.</exception>
        public static void CheckContainsKey(Dictionary<string, object> dictionary, string key)
        {
            if (!dictionary.ContainsKey(key))
            {
                throw new ArgumentException("Dictionary does not contain specified key", key);
            }
        }

        /// <summary>
        /// Ensures the given <see cref="DateTime"/> values are ordered in time and not equal.
        /// </summary>
        /// <param name="start">The start date.</param>
        /// <param name="end">The end date.</param>
        /// <param name="name">Used for error reporting.</param>
        /// <exception cref="System.ArgumentException">If the <see cref="DateTime"/> span is invavlid.</exception>
        public static void CheckDates(DateTime start, DateTime end, string name)
        {
            if (start >= end)
            {
                throw new ArgumentException("start date >= end date", name);
            }
        }

        /// <summary>
        /// File parameter must exist.
        /// </summary>
        /// <param name="fileInfo">The file info object. </param>
        /// <param name="name">The name of the file parameter.</param>
        public static void CheckExists(FileInfo fileInfo, string name)
        {
            CheckNotNull(fileInfo, name);

            if (File.Exists(fileInfo.FullName) == false)
            {
                throw new ArgumentException("Expecting file to exist", name);
            }
        }

        /// <summary>
        /// IEnumerator cannot be empty.
        /// </summary>
        /// <param name="enumerator">The parameter being checked.</param>
        /// <param name="name">The name of the parameter.</param>
        public static IEnumerator CheckNotEmpty(IEnumerator enumerator, string name)
        {
            if (enumerator != null)
            {
                if (enumerator.MoveNext() == false)
                {
                    throw new ArgumentException("IEnumerator cannot be empty", name);
                }
                enumerator.Reset();
            }
            return enumerator;
        }

        /// <summary>
        /// IEnumerable cannot be empty.
        /// </summary>
        /// <param name="enumerable">The parameter being checked.</param>
        /// <param name="name">The name of the parameter.</param>
        public static IEnumerable<T> CheckNotEmpty<T>(IEnumerable<T> enumerable, string name)
        {
            if (enumerable != null)
            {
                using (var enumerator = enumerable.GetEnumerator())
                {
                    if (enumerator.MoveNext() == false)
                    {
                        throw new ArgumentException("IEnumerator cannot be empty", name);
                    }
                }
            }
            return enumerable;
        }

        /// <summary>
        /// Ensures the <see cref="IEnumerable"/> is not null nor empty.
        /// </summary>
        /// <typeparam name="T">The <see cref="Type"/> of the object being validated.</typeparam>
        /// <param name="enumerable">The parameter being checked.</param>
        /// <param name="name">The name of the parameter.</param>
        /// <returns>The <see cref="IEnumerable{T}"/>.</returns>
        public static IEnumerable<T> CheckEnumerable<T>(IEnumerable<T> enumerable, string name)
        {
            CheckNotNull(enumerable, name);
            return CheckNotEmpty(enumerable, name);
        }

        /// <summary>
        /// The value must be greater than or equal to 1.
        /// </summary>
        /// <param name="value">The parameter to check.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The value.</returns>
        public static int CheckPositive(int value, string name)
        {
            return CheckRangeInclusive(value, 1, int.MaxValue, name);
        }

        /// <summary>
        /// The value must be greater than or equal to zero.
        /// </summary>
        /// <param name="value">The parameter to check.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The value.</returns>
        public static int CheckNotNegative(int value, string name)
        {
            return CheckRangeInclusive(value, 0, int.MaxValue, name);
        }

        /// <summary>
        /// Value must be between the specified ranges, inclusively.
        /// </summary>
        /// <param name="value">The number to validate.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="name">The name of the parameter being tested.</param>
        public static int CheckRangeInclusive(int value, int? min, int? max, string name)
        {
            if (min.HasValue && value < min.Value)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be >= {0}", min));
            }
            if (max.HasValue && value > max.Value)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be <= {0}", max));
            }
            return value;
        }

        /// <summary>
        /// The value must be greater than or equal to zero.
        /// </summary>
        /// <param name="value">The parameter to check.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The value.</returns>
        public static int? CheckNotNegative(int? value, string name)
        {
            return CheckRangeInclusive(value, 0, int.MaxValue, name);
        }

        /// <summary>
        /// Value must be between the specified ranges, inclusively.
        /// </summary>
        /// <param name="value">The number to validate.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="name">The name of the parameter being tested.</param>
        public static int? CheckRangeInclusive(int? value, int? min, int? max, string name)
        {
            if (value.HasValue == false)
            {
                return value;
            }

            if (min.HasValue && value < min)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be >= {0}", min));
            }
            if (max.HasValue && value > max)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be <= {0}", max));
            }
            return value;
        }

        /// <summary>
        /// The value must be greater than or equal to 1.
        /// </summary>
        /// <param name="value">The parameter to check.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The value.</returns>
        public static long CheckPositive(long value, string name)
        {
            return CheckRangeInclusive(value, 1L, long.MaxValue, name);
        }

        /// <summary>
        /// The value must be greater than or equal to zero.
        /// </summary>
        /// <param name="value">The parameter to check.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The value.</returns>
        public static long CheckNotNegative(long value, string name)
        {
            return CheckRangeInclusive(value, 0L, long.MaxValue, name);
        }

        /// <summary>
        /// Value must be between the specified ranges, inclusively.
        /// </summary>
        /// <param name="value">The number to validate.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="name">The name of the parameter being tested.</param>
        public static long CheckRangeInclusive(long value, long? min, long? max, string name)
        {
            if (min.HasValue && value < min)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be >= {0}", min));
            }
            if (max.HasValue && value > max)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be <= {0}", max));
            }
            return value;
        }

        /// <summary>
        /// The value must be greater than zero.
        /// </summary>
        /// <param name="value">The parameter to check.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The value.</returns>
        public static float CheckPositive(float value, string name)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be >= {0}", value));
            }
            return value;
        }

        /// <summary>
        /// The value must be greater than or equal to zero.
        /// </summary>
        /// <param name="value">The parameter to check.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The value.</returns>
        public static float CheckNotNegative(float value, string name)
        {
            return CheckRangeInclusive(value, 0, float.MaxValue, name);
        }

        /// <summary>
        /// Value must be between the specified ranges, inclusively.
        /// </summary>
        /// <param name="value">The number to validate.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="name">The name of the parameter being tested.</param>
        public static float CheckRangeInclusive(float value, float? min, float? max, string name)
        {
            if (min.HasValue && value < min)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be >= {0}", min));
            }
            if (max.HasValue && value > max)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be <= {0}", max));
            }
            return value;
        }

        /// <summary>
        /// Value must be between zero and one, inclusively.
        /// </summary>
        /// <param name="value">The number to validate.</param>
        /// <param name="name">The name of the parameter being tested.</param>
        public static float CheckNormalized(float value, string name)
        {
            return CheckRangeInclusive(value, 0, 1, name);
        }

        /// <summary>
        /// Value must be between the specified ranges, inclusively.
        /// </summary>
        /// <param name="value">The number to validate.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="name">The name of the parameter being tested.</param>
        public static float? CheckRangeInclusive(float? value, float? min, float? max, string name)
        {
            if (value.HasValue == false)
            {
                return value;
            }

            if (min.HasValue && value < min)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be >= {0}", min));
            }
            if (max.HasValue && value > max)
            {
                throw new ArgumentOutOfRangeException(name ?? string.Empty, string.Format("Value must be <= {0}", max));
            }
            return value;
        }

        /// <summary>
        /// Value must be between zero and one, inclusively.
        /// </summary>
        /// <param name="value">The number to validate.</param>
        /// <param name="name">The name of the parameter being tested.</param>
        public static float? CheckNormalized(float? value, string name)
        {
            return CheckRangeInclusive(value, 0, 1, name);
        }
    }

    /// <summary>
    /// Helper class for converting values to common types.
    /// </summary>
    public static class ValueConversion
    {
        #region Integer conversion
        /// <summary>
        /// Converts the value to an <see cref="int"/>, or returns the default value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value to convert or default.</param>
        /// <param name="defaultValue">The default value if conversion fails.</param>
        /// <returns>The converted value or the default value if conversion fails.</returns>
        public static int ConvertToInt32(object value, int defaultValue)
        {
            int retValue = defaultValue;

            if (value != null)
            {
                try
                {
                    retValue = Convert.ToInt32(value);
                }
                catch (Exception) { }
            }

            return retValue;
        }

        /// <summary>
        /// Converts the value to an <see cref="int"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>Int32</returns>
        public static int ConvertToInt32(object value)
        {
            Validation.CheckNotNull(value, "value");

            return Convert.ToInt32(value);
        }
        #endregion

        #region Long conversion
        /// <summary>
        /// Converts the value to a <see cref="long"/>, or returns the default value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value to convert or default.</param>
        /// <param name="defaultValue">The default value if conversion fails.</param>
        /// <returns>The converted value or the default value if conversion fails.</returns>
        public static long ConvertToInt64(object value, long defaultValue)
        {
            long retValue = defaultValue;

            if (value != null)
            {
                try
                {
                    retValue = Convert.ToInt64(value);
                }
                catch (Exception) { }
            }

            return retValue;
        }

        /// <summary>
        /// Converts the value to a <see cref="long"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>int64</returns>
        public static long ConvertToInt64(object value)
        {
            Validation.CheckNotNull(value, "value");

            return Convert.ToInt64(value);
        }
        #endregion

        #region Float conversion
        /// <summary>
        /// Converts the value to a <see cref="float"/>, or returns the default value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value to convert or default.</param>
        /// <param name="defaultValue">The default value if conversion fails.</param>
        /// <returns>The converted value or the default value if conversion fails.</returns>
        public static float ConvertToFloat(object value, float defaultValue)
        {
            float retValue = defaultValue;

            if (value != null)
            {
                try
                {
                    retValue = Convert.ToSingle(value);
                }
                catch (Exception) { }
            }

            return retValue;
        }

        /// <summary>
        /// Converts the value to a <see cref="float"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>float</returns>
        public static float ConvertToFloat(object value)
        {
            Validation.CheckNotNull(value, "value");

            return Convert.ToSingle(value);
        }
        #endregion

        #region Double conversion
        /// <summary>
        /// Converts the value to a <see cref="double"/>, or returns the default value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value to convert or default.</param>
        /// <param name="defaultValue">The default value if conversion fails.</param>
        /// <returns>The converted value or the default value if conversion fails.</returns>
        public static double ConvertToDouble(object value, double defaultValue)
        {
            double retValue = defaultValue;

            if (value != null)
            {
                try
                {
                    retValue = Convert.ToDouble(value);
                }
                catch (Exception) { }
            }

            return retValue;
        }

        /// <summary>
        /// Converts the value to a <see cref="double"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>double</returns>
        public static double ConvertToDouble(object value)
        {
            Validation.CheckNotNull(value, "value");

            return Convert.ToDouble(value);
        }
        #endregion

        #region Boolean conversion
        /// <summary>
        /// Converts the value to a <see cref="bool"/>, or returns the default value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value to convert or default.</param>
        /// <param name="defaultValue">The default value if conversion fails.</param>
        /// <returns>The converted value or the default value if conversion fails.</returns>
        public static bool ConvertToBoolean(object value, bool defaultValue)
        {
            bool retValue = defaultValue;

            if (value != null)
            {
                try
                {
                    retValue = Convert.ToBoolean(value);
                }
                catch (Exception) { }
            }

            return retValue;
        }

        /// <summary>
        /// Converts the specified key's value to a boolean.  If the key does not exist
        /// the default value will be returned.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value returned if the key does not exist.</param>
        /// <returns>The boolean value.</returns>
        public static bool ConvertToBoolean(IDictionary dictionary, Object key, bool defaultValue)
        {
            var retValue = defaultValue;
            if (dictionary.Contains(key))
            {
                retValue = Convert.ToBoolean(dictionary[key]);
            }
            return retValue;
        }
        #endregion

        #region DateTime conversion
        /// <summary>
        /// Converts the value to a <see cref="DateTime"/>, or returns the default value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value to convert or default.</param>
        /// <param name="defaultValue">The default value if conversion fails.</param>
        /// <returns>The converted value or the default value if conversion fails.</returns>
        public static DateTime? ConvertToDateTime(object value, DateTime? defaultValue)
        {
            var retValue = defaultValue;

            if (value != null)
            {
                try
                {
                    retValue = Convert.ToDateTime(value);
                }
                catch (Exception) { }
            }

            return retValue;
        }

        /// <summary>
        /// Converts the value to a <see cref="DateTime"/>.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The converted value, or null if conversion fails.</returns>
        public static DateTime? ConvertToDateTime(object value)
        {
            return ConvertToDateTime(value, null);
        }
        #endregion

        #region String conversion
        /// <summary>
        /// Converts the specified key's value to a string.  If the key does not exist
        /// the default value will be returned.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">The value returned if the key does not exist.</param>
        /// <returns>The string value.</returns>
        public static string ConvertToString(IDictionary dictionary, Object key, string defaultValue)
        {
            var retValue = defaultValue;
            if (dictionary.Contains(key))
            {
                retValue = Convert.ToString(dictionary[key]);
            }
            return retValue;
        }
        #endregion
    }
}
