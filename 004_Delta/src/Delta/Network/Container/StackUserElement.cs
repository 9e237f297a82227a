/*
 * Plain holder for a user name and a UUID string, both starting empty.
 */
using UnityEngine;

/*ユーザー名とUUID保存用*/
namespace Delta.Network.Container
{
    public class StackUserElement
    {
        [Header("ユーザー名")]
        public string username = "";

        [Header("ユーザーUUID")]
        public string useruuid = "";
    }
}
