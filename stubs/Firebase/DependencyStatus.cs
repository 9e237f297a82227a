// Stands in for Firebase's DependencyStatus.
namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }
}
