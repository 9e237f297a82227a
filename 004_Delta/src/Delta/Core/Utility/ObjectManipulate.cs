/*
 * Destroys every child GameObject of a given transform, leaving the parent itself in place.
 */
using UnityEngine;

namespace Delta.Core.Utility
{

    public class ObjectManipulate
    {

        public static void DeleteContent(Transform parent)
        {

            foreach (Transform obj in parent)
            {
                Object.Destroy(obj.gameObject);
            }
        }


    }

}
