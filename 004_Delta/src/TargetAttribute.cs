/*
 * Marker property attribute with no fields or constructor arguments.
 */
using UnityEngine;

public class TargetAttribute : PropertyAttribute
{
}
