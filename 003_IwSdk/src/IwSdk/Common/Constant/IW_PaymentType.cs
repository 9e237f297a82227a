//! 決済ギミックの利用する決済プラットフォームを指定するenum
/*!
* @~japanese
* @brief 決済プラットフォームの種類を識別する用のenum
*
* @~english
* @brief enum to identify type of payment platform.
*
* @~
*/

namespace IwSdk.Common.Constant
{
	public enum IW_PaymentType
	{
		/// <summary>
		/// Zero means no payment platform.
		/// </summary>
		None = 0,
		///<summary>ストア決済</summary>
		Store = 1,
		///<summary>shopify決済</summary>
		Shopify = 2
	}
}
