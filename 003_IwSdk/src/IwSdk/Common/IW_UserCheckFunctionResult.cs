using System;
using UnityEngine;

namespace IwSdk.Common
{
	//! ユーザ定義関数の返り値
	/*!
	*! void以外のユーザ定義関数の返り値
	*! 
	*/
	public class IW_UserCheckFunctionResult
	{
		//! エラー有無
		public bool isError;

		//! 警告有無
		public bool isWarning;

		//! エラー原因(説明)
		public string errorString = "";

		//! 警告原因(説明)
		public string warningString = "";

		//! 例外
		public Exception exception;

		//! 返り値
		public object[] returnObjects;
	}
}
