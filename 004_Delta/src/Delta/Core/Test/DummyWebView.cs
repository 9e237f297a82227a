/*
 * Stands in for a web view by instantiating a prefab from Resources that shows only a title; Close
 * destroys the instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Core.Test
{
    /// <summary>
    /// DummyWebViewコンポーネント
    /// </summary>
    public class DummyWebView : MonoBehaviour
    {
        [SerializeField]UnityEngine.UI.Text titleText;
        /// <summary>
        /// Dummyのシーンをインスタンシエート
        /// </summary>
        /// <param name="title"></param>
        public static void Create(string title)
        {
            // The prefab must exist at this Resources path and carry a DummyWebView whose
            // titleText is assigned.
            var prefab = Resources.Load("Prefab/Dummy/DummyWebView") as GameObject;
            var obj = GameObject.Instantiate(prefab) as GameObject;
            var component = obj.GetComponent<DummyWebView>();
            component.titleText.text = title;
        }
        public void Close(){
            Destroy(this.gameObject);
        }
    }
}
