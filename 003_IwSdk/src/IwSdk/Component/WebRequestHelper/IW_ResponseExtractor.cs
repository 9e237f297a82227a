using System.Collections.Generic;
using UnityEngine;
using IwSdk.Component.Gimmick;

namespace IwSdk.Component.WebRequestHelper
{
	/// <summary>
	/// Checks on the JSON answer of a web request action: which keys to look at, what to compare
	/// them with, and what the app does on a match (run a gimmick, log, stop).
	/// </summary>
	public class IW_ResponseExtractor : MonoBehaviour
	{
		public enum ValueType { ARRAY, OBJECT, STRING, FLOAT, INTEGER, BOOL }
		public enum Command { EXIST, COMPARE }
		public enum Compare { NOT, EQUAL, DIFFRENT, HIGHER_AND_EQUAL, HIGHER, LOWER_AND_EQUAL, LOWER }
		public enum CompareResultExecuteType { TRIGGER, LOG, RETURN }

		[System.Serializable]
		public class CompareResult
		{
			public CompareResultExecuteType resultExecute_;
			public List<IW_GimmickBase> gimmick_ = new List<IW_GimmickBase>();
			public string log_ = "";
		}

		[System.Serializable]
		public class CompareValue
		{
			public Compare compareType_;
			public string compareString_ = "";
			public float compareFloat_;
			public int compareInt_;
			public bool compareBool_;
			public List<CompareResult> result_ = new List<CompareResult>();
		}

		// 一つのキーの検査（OBJECTは data_ で中のキーを検査する）
		[System.Serializable]
		public class ParameterData
		{
			public string keyName_ = "";
			public ValueType valueType_;
			public Command command_;
			public List<ParameterData> data_ = new List<ParameterData>();
			public List<CompareValue> compare_ = new List<CompareValue>();
		}

		[SerializeField]
		private ParameterData parameter_ = new ParameterData();

		public ParameterData GetParameter()
		{
			return parameter_;
		}
	}
}
