/*
 * Treats enums as int bit flags: Append ORs bits in, Remove clears them, and Has tests that every
 * bit of value is set.
 */
using System;

namespace LanviVex
{
	public static class EnumExtensions
	{
		public static T Append<T>(this Enum type, T value)
		{
			return (T)(object)((int)(object)type | (int)(object)value);
		}
		public static T Remove<T>(this Enum type, T value)
		{
			return (T)(object)((int)(object)type & ~(int)(object)value);
		}

		public static bool Has<T>(this Enum type, T value)
		{
			return (((int)(object)type & (int)(object)value) == (int)(object)value);
		}
	}
}
