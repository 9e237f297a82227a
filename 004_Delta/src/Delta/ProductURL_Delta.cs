/*
 * Holds the product's external page addresses as compile-time constants: ticket site, terms of
 * service, privacy policy, Tokutei, one license page per platform, password reset and app
 * download.
 */
namespace Delta
{
    public class ProductURL_Delta
    {
        /// <summary>
        /// Being const, each value is copied into the code that uses it at compile time;
        /// ProductURL.Reset copies them into mutable fields.
        /// </summary>
        public const string Ticket = "https://ticket.product.example/";
        public const string TermsOfService = "https://ticket.product.example/terms-of-service?view=simple";
        public const string PrivacyPolicy = "https://ticket.product.example/privacy-policy?view=simple";
        public const string Tokutei = "https://ticket.product.example/tokutei?view=simple";
        public const string License_windows = "https://ticket.product.example/license/windows?view=simple";
        public const string License_mac = "https://ticket.product.example/license/mac?view=simple";
        public const string License_android = "https://ticket.product.example/license/android?view=simple";
        public const string License_ios = "https://ticket.product.example/license/ios?view=simple";
        public const string PasswordReset = "https://ticket.product.example/password/reset?view=simple";
        public const string DownloadApp = "https://product.example/";
    }
}
