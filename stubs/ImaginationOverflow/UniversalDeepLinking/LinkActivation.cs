// Stands in for Universal Deep Linking's LinkActivation: the link the app was opened with.
namespace ImaginationOverflow.UniversalDeepLinking
{
    public class LinkActivation
    {
        public LinkActivation(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }
}
