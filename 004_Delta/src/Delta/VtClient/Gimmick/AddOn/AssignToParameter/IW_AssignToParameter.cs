/*
 * Serialized settings for a tag component: a flag exposed as IsAutoAssign and a list of entries,
 * each naming a game object, a component and a parameter, with an int and a Unity object
 * reference. It has no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using IwSdk.Component.Mark;

namespace Delta.VtClient.Gimmick.AddOn.AssignToParameter
{
	public class IW_AssignToParameter : IW_GeneralTag
	{
		[SerializeField]
		private List<AssignParameter> assignParameterList_ = new List<AssignParameter>();

		[SerializeField]
		private bool isAutoAssign_;
		public bool IsAutoAssign => isAutoAssign_;

		/// <summary>
		/// Returns the stored list itself, so callers that add or remove entries change this
		/// component's data.
		/// </summary>
		public List<AssignParameter> AssignParameterList => assignParameterList_;

		[System.Serializable]
		public class AssignParameter
		{
			[SerializeField]
			private string gameObjectName_ = "";
			public string GameObjectName => gameObjectName_;

			[SerializeField]
			private string componentName_ = "";
			public string ComponentName => componentName_;

			[SerializeField]
			private string parameterName_ = "";
			public string ParameterName => parameterName_;

			[SerializeField]
			private int parameterAssign_;
			public int ParameterAssign => parameterAssign_;

			[SerializeField]
			private Object assignObject_;
			public Object AssignObject => assignObject_;
		}
	}
}
