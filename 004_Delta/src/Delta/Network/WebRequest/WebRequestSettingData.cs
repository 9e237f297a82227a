/*
 * Asset holding a server choice and an SSL flag that mirror WebRequestManager's URLtype and
 * SSLEnabled statics; it can be created from the editor's asset menu.
 */
using UnityEngine;

namespace Delta.Network.WebRequest
{
    [CreateAssetMenu(menuName = "Frontier/Create WebRequestSettingData", fileName = "WebRequestSettingData")]
    public class WebRequestSettingData : ScriptableObject
    {
        public WebRequestManager.ConnectURLtype ConnectURLtype;

        public bool SSLEnabled;
    }
}
