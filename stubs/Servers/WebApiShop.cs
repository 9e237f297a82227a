// Stands in for the game web API's shop endpoint a world's payment gimmick (Shopify type) calls: shop/url answers the
// checkout page of the product URL sent, which the client opens in its web view. A plain shop: the page is made from
// the product's URL, nothing is bought or paid here.
namespace Servers
{
    public static partial class WebApiServer
    {
        [WebApi("shop/url")]
        static object ShopUrl(WebApiRequest req)
        {
            Auth(req);
            return new { result = "OK", serverTime = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(), url = (req["url"] ?? "").TrimEnd('/') + "/checkout" };
        }
    }
}
