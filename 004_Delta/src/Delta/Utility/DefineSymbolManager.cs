/*
 * Declares the DefineSymbolManager class, which has no members or behaviour.
 */
namespace Delta.Utility
{
	public class DefineSymbolManager
	{
	}
}
