/*
 * Sends a mail address to URL to look up the matching character UUID and parses the reply into
 * MailaddressGetPlayerUUIDResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MailaddressGetPlayerUUIDContainer : MonoBehaviour
    {
        //ポストパラメータのメールアドレスからplayeruuidを取得
        public const string URL = "profile/character_uuid";

        public static MailaddressGetPlayerUUIDResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<MailaddressGetPlayerUUIDResponse>( json );
        }

        public static BaseRequestData GetRequestData( string mail )
        {
            var data = new BaseRequestData();
            // The address is sent unchanged under the key mail.
            data.AddField( "mail", mail );

            return data;
        }
    }
}
