/*
 * Returns the first active GameObject named IW_SceneDataStore in the loaded scenes, or creates one
 * with that name when none is found.
 */
using UnityEngine;
namespace IwSdk.Common
{
	//! シーン遷移時に保持したいデータを格納するコンポーネント
	/*!
	*! シーン遷移時にデータを保持しておきたいシステムで使用する。
	*/

	public class IW_SceneDataStoreObject :MonoBehaviour
	{
		// オブジェクト名
		private const string OBJECT_NAME = "IW_SceneDataStore";

		//!< ストアオブジェクトの作成
		public static GameObject MakeDataStoreObject()
		{
			object[] objects = Object.FindObjectsOfType(typeof(GameObject));
			foreach (GameObject obj in objects){
				if (obj.name == OBJECT_NAME){
					return obj;
				}
			}

			return new GameObject(OBJECT_NAME);
		}
	}
}
