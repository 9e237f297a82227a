/*
 * Web-request action data: an API name and system, a parameter list, extra parameter sources,
 * response extractors, a request interval and client execution entries. MakeParameter and
 * AllResponseExtractor each build a flat array. Each takes the class's own list first, then adds
 * components found under each non-null entry of anotherParameter_, in list order.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.WebRequestHelper;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
	public class IW_GimmickAction_WebRequest : IW_GimmickActionCluster
	{
		[SerializeField]
		private string apiName_ = "";
		[SerializeField]
		private string apiSystem_ = "";
		public string APIName { get => apiName_; set => apiName_ = value; }
		public string APISystem { get => apiSystem_; set => apiSystem_ = value; }

		[SerializeField]
		private List<ParameterData> apiParameter_ = new List<ParameterData>();
		[SerializeField]
		private List<IW_MakeWebRequestParameterBase> anotherParameter_ = new List<IW_MakeWebRequestParameterBase>();

		[SerializeField]
		private float requestInterval_ = 5;
		public float RequestInterval { get => requestInterval_; set => requestInterval_ = value; }


		/// <summary>
		/// A plain auto-property, so Unity does not serialize it. It starts at 0 and changes only
		/// when set from outside this class.
		/// </summary>
		public float RequestIntervalCounter { get; set; }

		[SerializeField]
		private List<IW_ResponseExtractor> responseExtractor_ = new List<IW_ResponseExtractor>();

		/// <summary>
		/// リクエストする種類の値
		/// </summary>
		public enum FieldValueType
		{
			Int,
			String,
			EventID,
			INTEGER = Int, STRING = String, CURRENT_EVENT_ID = EventID,
		}

		/// <summary>
		/// リクエストのパラメータ情報
		/// </summary>
		[System.Serializable]
		public class ParameterData
		{
			/// <summary>
			/// 値の種類
			/// </summary>
			[SerializeField]
			public FieldValueType valueType_;

			/// <summary>
			/// int値
			/// </summary>
			[SerializeField]
			public int valueInt_;

			/// <summary>
			/// キーの名前
			/// </summary>
			[SerializeField]
			public string keyName_ = "";

			/// <summary>
			/// val格納値（文字列型）
			/// </summary>
			[SerializeField]
			public string valueString_ = "";

			/// <summary>
			/// Declaring the four-argument constructor removes C#'s implicit parameterless one, so
			/// this empty constructor keeps new ParameterData() available.
			/// </summary>
			public ParameterData()
			{
			}

			public ParameterData(string keyName, FieldValueType valueType, int valI, string valS)
			{
				keyName_ = keyName;
				valueType_ = valueType;
				valueInt_ = valI;
				valueString_ = valS;
			}

		}

		[SerializeField]
		private List<ClientExecutionParam> clientExecuteData = new List<ClientExecutionParam>();

		[System.Serializable]
		public class ClientExecutionParam
		{
			[SerializeField]
			public int[] intParam_;
			[SerializeField]
			public float[] floatParam_;
			[SerializeField]
			public string[] strParam_;
			[SerializeField]
			public GameObject[] gameObjectParam_;
			[SerializeField]
			public string command_ = "";
		}

		/// <summary>
		/// Returns the live list, so callers that change it change this action's data.
		/// </summary>
		public List<ClientExecutionParam> ClientExecutionParams => clientExecuteData;

		public override IW_GimmickActionType GetActionType()
		{
			return IW_GimmickActionType.WebRequest;
		}

		protected override void OnReset()
		{
			base.OnReset();
		}

		public ParameterData[] MakeParameter()
		{
			// Copying apiParameter_ into a new list keeps the serialized list unchanged by the
			// appends below.
			List<ParameterData> apiParams = new List<ParameterData>(apiParameter_);

			foreach (var param in anotherParameter_)
			{
				if (param == null)
				{
					continue;
				}
				// GetComponentsInChildren also returns components on the entry's own GameObject,
				// including the entry itself, and skips inactive objects. If one entry's object
				// lies under another's, its parameters are added twice.
				var _params = param.gameObject.GetComponentsInChildren<IW_MakeWebRequestParameterBase>();
				foreach (var _param in _params)
				{
					apiParams.AddRange(_param.MakeParameter());
				}
			}
			return apiParams.ToArray();
		}
		public IW_ResponseExtractor[] AllResponseExtractor()
		{
			List<IW_ResponseExtractor> apiParams = new List<IW_ResponseExtractor>(responseExtractor_);

			foreach (var param in anotherParameter_)
			{
				if (param == null)
				{
					continue;
				}
				// Extractors are gathered the same way, under each parameter source's GameObject,
				// after those in responseExtractor_.
				var _params = param.gameObject.GetComponentsInChildren<IW_ResponseExtractor>();
				apiParams.AddRange(_params);
			}
			return apiParams.ToArray();
		}
	}
}
