using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component
{
    /// <summary>
    /// A world's named holder of assets (textures, image libraries...) that the client looks up by
    /// name after the world scene loads.
    /// </summary>
    public class IW_ObjectContainer : MonoBehaviour
    {
        [Serializable]
        public class Container
        {
            public string name;
            public UnityEngine.Object obj;
        }

        [SerializeField]
        public Container[] containers = new Container[0];

        /// <summary>
        /// The entries named search, or null when none is.
        /// </summary>
        public Container[] FindContainer(string search)
        {
            List<Container> found = new List<Container>();
            foreach (var c in containers)
            {
                if (c != null && c.name == search)
                {
                    found.Add(c);
                }
            }
            return found.Count > 0 ? found.ToArray() : null;
        }
    }
}
