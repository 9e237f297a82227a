/*
 * Attribute holding an enum type's member names, exposed through names.
 */
using System;
using UnityEngine;

namespace Delta.Core.Utility
{
public class EnumNamedArrayAttribute : PropertyAttribute
{
	public readonly string[] names;

	public EnumNamedArrayAttribute(Type type)
	{
		// A non-enum type leaves names null.
		if (type.IsEnum)
		{
			names = Enum.GetNames(type);
		}
	}
}
}
