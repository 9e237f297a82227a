/*
 * Sends the UUID of a character to mute and parses the reply as a bare BaseResponse, so no typed
 * payload is read.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MuteAddContainer : MonoBehaviour
    {
        public const string URL = "user_mute/add";

        public static BaseResponse GetResponse( string json )
        {
            return JsonUtility.FromJson<BaseResponse>( json );
        }

        public static BaseRequestData GetRequestData( string target_character_uuid )
        {
            var data = new BaseRequestData();
            data.AddField( "target_character_uuid", target_character_uuid );

            return data;
        }
    }
}
