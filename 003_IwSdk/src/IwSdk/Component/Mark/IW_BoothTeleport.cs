/*
 * Lists booths, each with a transform, range, name and product tags, and answers lookups by name
 * or by product. ProductList is a stored union of every booth's tags, built by RebuildProductList.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Mark
{
    public class IW_BoothTeleport : MonoBehaviour
    {
        [SerializeField] public List<TargetData> targetList_ = new List<TargetData>();
        [SerializeField] private List<string> productList_ = new List<string>();

        [System.Serializable]
        public class TargetData
        {
            [SerializeField] public Transform transform_;
            [SerializeField] public float positionRange_;
            [SerializeField] public string boothName_ = "";
            [SerializeField] public List<string> productTag_ = new List<string>();
        }

        public List<TargetData> TargetList { get { return targetList_; } }
        public List<string> ProductList { get { return productList_; } }

        public TargetData SearchBoothByName(string boothName)
        {
            foreach (TargetData val in targetList_)
            {
                // Exact, case-sensitive match. The first booth in list order wins, and null means
                // no match.
                if (val.boothName_ == boothName)//ブース名が一致しているか検索
                {
                    return val;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list, which is empty when no booth carries the tag.
        /// </summary>
        public List<TargetData> SearchBoothListByProduct(string product)
        {
            List<TargetData> list = new List<TargetData>();
            foreach (TargetData val in targetList_)
            {
                if (val.productTag_.Contains(product))//商品を検索
                {
                    list.Add(val);
                }
            }

            return list;
        }

        /// <summary>
        /// Adds only tags not yet present, in first-seen order. Existing entries are kept, so call
        /// ClearProductList first to drop tags that are no longer used.
        /// </summary>
        public void RebuildProductList()
        {
            foreach (TargetData target in targetList_)
            {
                foreach (string product in target.productTag_)
                {
                    if (!productList_.Contains(product))//商品を検索
                    {
                        productList_.Add(product);
                    }
                }
            }
        }

        public void ClearProductList()
        {
            productList_.Clear();
        }
    }
}
