/*
 * A PageBase subclass with no members of its own; all behavior is inherited.
 */
using UnityEngine;

public class SimplePage : PageBase
{
}
