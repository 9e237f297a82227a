// Stands in for XR Management's XRManagerSettings: initializes the first of its loaders that
// succeeds. This machine has no XR device, so none is listed and none becomes active.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR.Management
{
    public class XRManagerSettings : ScriptableObject
    {
        public List<XRLoader> loaders = new List<XRLoader>();

        public XRLoader activeLoader { get; private set; }

        public IEnumerator InitializeLoader()
        {
            foreach (var loader in loaders)
            {
                if (loader != null && loader.Initialize())
                {
                    activeLoader = loader;
                    break;
                }
                yield return null;
            }
        }

        public void StartSubsystems()
        {
            activeLoader?.Start();
        }
    }
}
