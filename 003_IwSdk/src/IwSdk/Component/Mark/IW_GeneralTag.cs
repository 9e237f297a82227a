/*
 * Holds a tag string set in the inspector and exposes it read-only; it is empty by default.
 */
using UnityEngine;

namespace IwSdk.Component.Mark
{
    /// <summary>
    /// タグ情報を管理するコンポーネント
    /// </summary>
    public class IW_GeneralTag : MonoBehaviour
    {
        [SerializeField] private string tag_ = "";

        public string Tag
        {
            get { return tag_; }
        }
    }
}
