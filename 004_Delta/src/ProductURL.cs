/*
 * Singleton holding the product's external link addresses as mutable public fields. Until Reset
 * runs they hold their initial values; Reset copies ten of them from the ProductURL_Delta
 * constants, and Signin is never set here.
 */
using UnityEngine;
using Delta.Core.Utility;

/// <summary>
///   製品の外部へのリンク先
/// </summary>
public class ProductURL : Singleton<ProductURL>
{

    /// <summary>
    /// Has no initializer, unlike the fields below, so it is null until Reset assigns it.
    /// </summary>
    public string Tokutei;  //デフォルトで特商法ページに飛ぶ

    /// <summary>
    /// Overwrites any value set earlier, so changes made to these fields are lost when it runs
    /// again.
    /// </summary>
    public void Reset()
    {
        this.Ticket = Delta.ProductURL_Delta.Ticket;
        this.TermsOfService = Delta.ProductURL_Delta.TermsOfService;
        this.PrivacyPolicy = Delta.ProductURL_Delta.PrivacyPolicy;
        this.Tokutei = Delta.ProductURL_Delta.Tokutei;
        this.License_windows = Delta.ProductURL_Delta.License_windows;
        this.License_mac = Delta.ProductURL_Delta.License_mac;
        this.License_android = Delta.ProductURL_Delta.License_android;
        this.License_ios = Delta.ProductURL_Delta.License_ios;
        this.PasswordReset = Delta.ProductURL_Delta.PasswordReset;
        this.DownloadApp = Delta.ProductURL_Delta.DownloadApp;
    }

    public string Ticket = "";
    public string TermsOfService = "";
    public string PrivacyPolicy = "";
    public string License_windows = "";
    public string License_mac = "";
    public string License_android = "";
    public string License_ios = "";
    public string PasswordReset = "";
    public string DownloadApp = "";
    public string Signin = "";
}
