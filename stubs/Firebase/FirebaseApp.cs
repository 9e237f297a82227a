// Stands in for Firebase's FirebaseApp (plain: the stand-in needs no native dependencies).
using System.Threading.Tasks;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}
