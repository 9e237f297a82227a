// Stand-in for UnityEngine.Assertions.Assert: a failed check throws AssertionException.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static bool raiseExceptions { get; set; } = true;
        private static void Fail(string what, string message)
        {
            string m = what + (string.IsNullOrEmpty(message) ? "" : "\n" + message);
            if (raiseExceptions) throw new AssertionException(m, message);
            Debug.LogError(m);
        }
        /// <summary>
        /// These checks always run here; Unity's Assert methods are conditional on UNITY_ASSERTIONS
        /// and are left out of builds without it.
        /// </summary>
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsNull(object value, string message = null) { if (!(value == null || value is Object o && o == null)) Fail("Value was not Null", message); }
    }

    public class AssertionException : System.Exception
    {
        public AssertionException(string message, string userMessage) : base(message) { }
    }
}
