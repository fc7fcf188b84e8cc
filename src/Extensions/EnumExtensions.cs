/*
 * Generic enum helpers: a string parser that falls back to a default instead of throwing, and a
 * typed sequence of all values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvotor.Utilities.Extensions
{
	public static class EnumExtensions
	{
		/// <summary>
		/// Method to parse a Enum out of a string, no exceptions if failed.
		/// </summary>
		/// <typeparam name="T">The enum type</typeparam>
		/// <param name="value">The string equivalent of the enum value</param>
		/// <param name="defaultValue">The default Enum value if the parsing fails</param>
		/// <param name="ignoreCase">True to ignore the case of the string, False to fail if 'value' is not of the same case of the Enum text</param>
		/// <returns>Typed Enum</returns>
		public static T TryParse<T>(this string value, T defaultValue, bool ignoreCase = true)
		{
			if (value == null)
			{
				return defaultValue;
			}

			try
			{
				// Surrounding whitespace is trimmed first. Any exception, including T not being an
				// enum type, yields defaultValue. A numeric string such as "2" parses even when no
				// member has that value.
				return (T)Enum.Parse(typeof(T), value.Trim(), ignoreCase);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Method to return all the values of an Enum as strongly typed.
		/// </summary>
		/// <typeparam name="T">The Enum type</typeparam>
		/// <returns>List of typed Enum</returns>
		public static IEnumerable<T> GetValues<T>()
		{
			// Values come in the order Enum.GetValues returns them, sorted by underlying value.
			return Enum.GetValues(typeof (T)).Cast<T>();
		}
	}
}
