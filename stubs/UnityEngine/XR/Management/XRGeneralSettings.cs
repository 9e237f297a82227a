// Stands in for XR Management's XRGeneralSettings (the XR manager of the player).
namespace UnityEngine.XR.Management
{
    public class XRGeneralSettings : ScriptableObject
    {
        private static XRGeneralSettings instance;

        public static XRGeneralSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = CreateInstance<XRGeneralSettings>();
                    instance.Manager = CreateInstance<XRManagerSettings>();
                }
                return instance;
            }
        }

        public XRManagerSettings Manager { get; set; }
    }
}
