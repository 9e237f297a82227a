// Stands in for the TwitterManager script that posts tweets (a service: plain). Twitter is not
// reachable from here, so a tweet reports that it failed.
public class TwitterManager
{
    public static bool Initialized { get; private set; }

    public static void Init()
    {
        Initialized = true;
    }

    public static void TweetSet(DelFuncs funcs, string message, string picturePath)
    {
        funcs.Failed("Twitter is not reachable.");
    }

    public class DelFuncs
    {
        public delegate void CallbackSuccess();
        public delegate void CallbackFaied(string errMsg);

        public readonly CallbackSuccess Success;
        public readonly CallbackFaied Failed;

        public DelFuncs(CallbackSuccess success, CallbackFaied failed)
        {
            Success = success;
            Failed = failed;
        }
    }
}
