// Stands in for Twity's Client (Twitter sign-in: a service, plain). Twitter is not reachable from
// here, so each token request answers that it failed.
using System;
using System.Collections;

namespace Twity
{
    public class Client
    {
        public static IEnumerator GenerateRequestToken(Action<bool> callback)
        {
            yield return null;
            callback(false);
        }

        public static IEnumerator GenerateAccessToken(string pin, Action<bool> callback)
        {
            yield return null;
            callback(false);
        }
    }
}
