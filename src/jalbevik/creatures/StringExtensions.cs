/*
 * Parses a string into the enum member of that name, e.g. "Adventure".ToEnum<App.GameplayType>().
 */
using System;

namespace jalbevik.creatures
{
	public static class StringExtensions
	{
		public static T ToEnum<T>(this string value)
		{
			return (T)Enum.Parse(typeof(T), value);
		}
	}
}
