/*
 * Links a board object to an IW_SaveRanking and a reference transform, both set in the inspector
 * and exposed read-only.
 */
using UnityEngine;

namespace IwSdk.Component.Mark
{
    public class IW_RankingBoard : MonoBehaviour
    {
        [SerializeField] private IwSdk.Component.SaveData.IW_SaveRanking targetRanking_;
        [SerializeField] private Transform transformReference_;

        public IwSdk.Component.SaveData.IW_SaveRanking TargetRanking { get { return targetRanking_; } }
        public Transform TransformReference { get { return transformReference_; } }
    }
}
