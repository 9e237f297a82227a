/*
 * A parameterless Unity PropertyAttribute that carries no data of its own.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
    public ReadOnlyAttribute()
    {
    }
}
