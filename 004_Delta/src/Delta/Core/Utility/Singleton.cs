/*
 * Lazily creates one shared T through its parameterless constructor on first access to Instance,
 * without locking.
 */
namespace Delta.Core.Utility
{
    public class Singleton<T> where T : class, new()
    {
        static T _Instance = null;
        public static T Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new T();
                }
                return _Instance;
            }
        }
    }
}
