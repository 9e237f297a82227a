// Stands in for UnityEngine namespaces that the code imports while using nothing of theirs. A namespace is seen
// from another assembly only through a type, hence one each.
namespace UnityEngine.UIElements { internal static class Namespace { } }
namespace UnityEngine.iOS { internal static class Namespace { } }
namespace UnityEngine.Animations { internal static class Namespace { } }
