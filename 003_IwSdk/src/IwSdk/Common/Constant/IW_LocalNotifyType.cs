//! ローカル通知
/*!
* @~japanese
* @brief ローカル通知で利用する文字を管理するenum
* @~english
* @brief enum to manage characters used in local notifications
* @~
*/
namespace IwSdk.Common.Constant
{
	/// <summary>
	/// Explicit values; add new entries at the end.
	/// </summary>
	public enum IW_LocalNotifyType
	{
		// 汎用エラー
		General = 0,
		// リッドオン
		RideOn = 1,
		// リッドオフ
		RideOff = 2,
		// アクティブ選択
		ActiveSelect = 3,
		// 問い合わせ送信
		InquiryPost = 4,
		// 3D表示
		View3D = 5,
		// インターホン
		Interphone = 6,
		// フリーズ対象
		FreezeSelf = 7,
		// WildCard 汎用
		WildCard = 8,
		// WildCard PDF表示
		WildCard_OpenPDF = 9,
		// WildCard Web表示
		WildCard_OpenWebView = 10,
		// WildCard Browser表示
		WildCard_OpenBrowser = 11,
		// WildCard AdvPro表示
		WildCard_OpenADVPro = 12,
		// WildCard 画像データ表示
		WildCard_OpenImage = 13,
		// WildCard 共有カメラ表示
		WildCard_OpenShareCamera = 14,
		// WildCard Pike表示
		WildCard_OpenPikeViewer = 15,
		// ライフショップ
		LifeShop = 16,
		// WildCard NFTアイテム表示
		WildCard_OpenNftItem = 17,
		// WildCard 低遅延配信表示
		WildCard_OpenLowLatencyStreaming = 18,
		// The same values under the names the app uses, and a further value (OpenBrowser).
		WildCard_OpenPdf = WildCard_OpenPDF, WildCard_ShareCamera = WildCard_OpenShareCamera, OpenBrowser = 19, OpenWebView = WildCard_OpenADVPro,   // OpenWebView: the bridge opens a movie monitor's player menu on it
	}
}
