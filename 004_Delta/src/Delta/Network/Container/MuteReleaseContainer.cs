/*
 * Sends the UUID of a character whose mute is lifted to the rescind endpoint; the request shape
 * matches MuteAddContainer, and the reply is read as a bare BaseResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
    public class MuteReleaseContainer : MonoBehaviour
    {
        public const string URL = "user_mute/rescind";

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
