/// <summary>
/// Holds only static data with no methods: two marker strings wrapped in double hashes and two
/// public arrays of web addresses. The first array lists three short scheme-and-host prefixes for a
/// video-sharing site; the second lists full page addresses, several of them video pages with query
/// strings.
/// </summary>
public class URLWithVideo
{
    /// <summary>
    /// Both tags start and end with "##", which sets them apart from the addresses below.
    /// </summary>
    public static readonly string TAG_BROWSER = "##browser##";
    public static readonly string TAG_WEBVIEW = "##webview##";

    /// <summary>
    /// Each entry ends at the host with a trailing slash, so it reads as a prefix rather than a
    /// full page.
    /// </summary>
    public static string[] urls1 = new string[]
        {
       "https://youtu.be/",
       "https://www.youtube.com/",
       "https://m.youtube.com/",
        };
    /// <summary>
    /// Public, static and not readonly, so any code can replace this array or its elements at
    /// runtime; it mixes https and http entries, and some carry query strings.
    /// </summary>
    public static string[] urls2 = new string[]
        {
       "https://www.exhibitor01.example/",
       "https://www.exhibitor02.example/product-a/index.html",
       "https://www.exhibitor02.example/product-a/index.html",
       "https://www.exhibitor02.example/product-b/index.html",
       "https://www.youtube.com/watch?v=J9_RHsM9MLQ&feature=youtu.be",
       "https://www.youtube.com/watch?v=3cN7SDI6NhA&feature=youtu.be",
       "https://www.youtube.com/watch?v=evi-OHWZ9fE&feature=youtu.be",
       "https://www.youtube.com/watch?v=FKrhcUJ9QYY&feature=youtu.be",
       "https://www.youtube.com/watch?v=0BIsMCcgH2E&feature=youtu.be",
       "https://www.youtube.com/watch?v=ibGtnwsio-E&feature=emb_title",
       "https://www.youtube.com/watch?v=j-Nqk4UWor8&feature=emb_title",
       "https://www.youtube.com/watch?v=abZ1Mch1oAM&feature=emb_title",
       "https://www.youtube.com/watch?v=QOKRi35anYo&feature=emb_title",
       "https://www.youtube.com/watch?v=l5junnib928&feature=emb_title",
       "https://www.youtube.com/watch?v=-yOUsnLOks0&feature=emb_title",
       "https://www.youtube.com/watch?v=3bIW9nsgLv0&feature=emb_title",
       "https://youtu.be/WwqE4X0biKE",
       "https://youtu.be/0jBlY31AEmE",
       "https://youtu.be/AtmouvqekwE",
       "https://www.exhibitor03.example/solutions/contact-tracing/",
       "https://www.exhibitor04.example/page1/",
       "https://www.exhibitor04.example/page2/",
       "https://www.exhibitor04.example/page3/",
       "https://www.youtube.com/user/Exhibitor04TV",
       "https://www.youtube.com/watch?v=rZ3xzg3G2Rw&t=7s",
       "https://www.exhibitor05.example/insight/page1/",
       "https://m.youtube.com/watch?v=rlHP0vk0jvo&feature=youtu.be",
       "https://youtu.be/pc4xmLPrn0w",
       "https://www.exhibitor05.example/company/history/",
       "https://www.exhibitor05.example/insight/page2/",
       "https://www.exhibitor06.example/kanki/",
       "http://www.exhibitor07.example/business1.html",
       "https://www.exhibitor08.example",
       "https://exhibitor09.example",
       "https://youtu.be/-w0wG_Z7Hs8",
       "https://www.exhibitor10.example/customer-success-stories/case01/?bc=DB",
       "https://www.exhibitor10.example/customer-success-stories/case02/",
       "https://www.exhibitor10.example/customer-success-stories/case03/",
       "https://www.exhibitor10.example/customer-success-stories/case04/",
       "https://www.exhibitor10.example/customer-success-stories/case05/?bc=DB",
       "https://www.exhibitor10.example/customer-success-stories/case06/?bc=DB",
       "https://www.exhibitor10.example/customer-success-stories/case07/",
       "https://www.exhibitor10.example/customer-success-stories/case08/?bc=DB",
       "https://www.exhibitor11.example/product/",
       "https://www.exhibitor12.example/preschool/",
       "https://files.exhibitor05.example/s/shared-file",
       "http://www.exhibitor13.example/download/vtour/tour.html",
    };

}
