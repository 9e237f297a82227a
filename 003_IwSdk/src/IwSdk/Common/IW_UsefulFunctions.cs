/*
 * Builds a GameObject's hierarchy path by walking up its parents, so C under A/B gives "A/B/C";
 * null gives an empty string.
 */
using UnityEngine;

namespace IwSdk.Common
{
	public class IW_UsefulFunctions
	{
		public static string GetFullPath(GameObject obj)
		{
			if (obj == null)
			{
				return "";
			}
			string path = "";
			do
			{
				path = obj.name + path;
				if (obj.transform.parent != null)
				{
					path = "/" + path;
					obj = obj.transform.parent.gameObject;
				}
				else
				{
					obj = null;
				}
			} while (obj != null);

			return path;
		}
	}
}
