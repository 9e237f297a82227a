/*
 * Holds the fixed Japanese text for a network connection test screen: its title and intro,
 * confirmation prompts, button labels, result and inquiry messages, and speed grades. Each value
 * is a const, so C# copies it into every assembly that reads it, and a changed string only shows
 * up once those callers are rebuilt.
 */
namespace Delta.Ui.Common.NetworkTest
{
    public class BenchmarkTestText
    {
        public const string BenchmarkTitleText = "接続テスト";
        /// <summary>
        /// The embedded \n sequences split the shown message into separate lines.
        /// </summary>
        public const string BenchmarkMsgText = "サーバー接続の簡易的なテストを行い、\nプレイに問題がないか結果を表示します。";
        public const string PopupTitle = "確認";
        public const string ClosePopupMsg = "接続テストを終了してタイトル画面に戻りますか？";
        public const string NetworkErrorPDFBtn = "ネットワーク環境について";
        public const string NetworkErrorFAQBtn = "FAQ";
        public const string InquiryMsg = "ネットワーク設定を見直した後、問題が解決されない場合は、お問い合わせにて問題の詳細をお知らせください。\n問題の根本原因を特定するのに役立ちます。";
        public const string InquiryBtn = "メールでのお問い合わせ";
        public const string RePlayTestBtn = "テストの再試行";
        public const string RePlayTestMsg = "接続テストを初めから再試行しますか？";
        public const string FinishTestMsg = "接続テストを完了しました。";
        public const string FailedGetServerMsg = "サーバー情報の取得に失敗しました。\nインターネットに接続していない可能性があります。\n使用デバイスのネットワーク設定を確認のうえ、再度お試しください。";
        public const string SuccessConnectServerMsg = "サーバーとの接続に問題がありませんでした。\nお使いのネットワークはXR CLOUDをプレイするにあたり、必要最低限のネットワーク条件を満たしております。";
        public const string FailedConnectServerMsg = "サーバーとの接続に問題があったため、ご使用になっているデバイスのネットワーク設定及び、「FAQ」をご確認ください。";
        public const string SendInquiryMsg = "お問い合わせを送信しました。";
        public const string FailedInquiryBtn = "テスト結果をコピー";
        /// <summary>
        /// The text points to an email address shown below it, but the string itself does not
        /// contain one.
        /// </summary>
        public const string FailedInquiryMsg = "お問い合わせの送信に失敗しました。\nお手数ですが、お問い合わせを希望される場合は以下のメールアドレスにテスト結果を送信してください。";
        public const string CopyTestDataTitle = "テスト結果";
        public const string GetServerLogText = "サーバー一覧取得";
        public const string NetworkSpeedTestText = "回線スピードテスト";
        public const string ResultLogText = "■接続テスト結果";
        /// <summary>
        /// The three speed grades read slow, normal and fast; no thresholds for choosing among them
        /// are defined here.
        /// </summary>
        public const string LowNetworkSpeed = "低速";
        public const string NormalNetworkSpeed = "普通";
        public const string HighNetworkSpeed = "快速";
    }
}
