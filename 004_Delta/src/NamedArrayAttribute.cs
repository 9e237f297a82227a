/*
 * Attribute carrying caller-supplied names; the array reference is kept as passed.
 */
using UnityEngine;

public class NamedArrayAttribute : PropertyAttribute
{
	public readonly string[] names;

	public NamedArrayAttribute(string[] _names)
	{
		names = _names;
	}
}
