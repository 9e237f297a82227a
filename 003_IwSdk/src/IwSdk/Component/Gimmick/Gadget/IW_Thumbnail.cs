/*
 * Describes a thumbnail display gimmick. Serialized fields name the mesh or sprite that shows the
 * image, the texture property, a size reference mesh, a linked video player area, attribute flags,
 * a display distance and an optional parent thumbnail. Runtime properties hold the current file,
 * URL, time and on state. OnReset wires an on-interact trigger to a wildcard local notification,
 * GimmickErrorCheck keeps displayDistance_ consistent with the base class's Distance, and
 * StoreInitialize copies the current texture, scale and sprite into the Init properties. A static
 * helper lists every thumbnail under given roots as JSON-style entries.
 */
using System.Collections.Generic;

using UnityEngine;
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Gadget
{
    public class IW_Thumbnail : IW_GimmickBase
    {
        [SerializeField]
        string gimmickName_ = "";
        [SerializeField]
        int autoId_;

        [SerializeField]
        MeshRenderer displayMesh_;
        [SerializeField]
        string displayMeshTextureName_ = "";
        [SerializeField]
        SpriteRenderer displaySprite_;
        [SerializeField]
        Vector2  displaySpriteSizeDirect_ = Vector2.zero;
        [SerializeField]
        MeshRenderer spriteSizeReferenceMesh_;

        [SerializeField]
        Component.Area.IW_WebVideoPlayerArea videoPlayerArea_;
        [SerializeField]
        AttributeFlags attributeFlag_;
        [SerializeField]
        float displayDistance_;

        [SerializeField]
        IW_Thumbnail parentThumbnail_;

        /// <summary>
        /// The auto ID is appended only when it is nonzero: a name of "Poster" with autoId_ 3 gives
        /// "Poster_AutoID-3", and with autoId_ 0 gives just "Poster".
        /// </summary>
        public string GimmickName
        {
            get{ return gimmickName_ + ((autoId_ == 0) ? "" : "_AutoID-" + autoId_.ToString()); }
        }

        public MeshRenderer DisplayMesh
        {
            get{ return displayMesh_; }
        }

        public string DisplayMeshTextureName
        {
            get{ return displayMeshTextureName_; }
        }
        public SpriteRenderer DisplaySprite
        {
            get{ return displaySprite_; }
        }
        public Vector2 DisplaySpriteSizeDirect
        {
            get{ return displaySpriteSizeDirect_; }
        }

        public MeshRenderer SpriteSizeReferenceMesh
        {
            get{ return spriteSizeReferenceMesh_; }
        }

        public Component.Area.IW_WebVideoPlayerArea VideoPlayerArea
        {
            get { return videoPlayerArea_; }
        }

        public AttributeFlags AttributeFlag
        {
            get { return attributeFlag_; }
        }
        public float DisplayDistance
        {
            get { return displayDistance_; }
        }

        /// <summary>
        /// These are auto-properties without SerializeField, so Unity does not save them with the
        /// object; each load starts from the initializers shown.
        /// </summary>
        public string ThumbnailFileName { get; set; } = "";
        public string ThumbnailURL { get; set; } = "";
        public uint ThumbnailUnixTime { get; set; }
        public bool IsOn { get; set; }
        public bool IsUnmanage { get; set; }
        public float OperatingDistance { get; set; }

        public Texture InitTexture { get; set; }
        public Sprite InitSprite{ get; set; }
        /// <summary>
        /// Only StoreInitialize fills the Init properties, and InitLossyScale keeps Vector3.one
        /// when no display mesh is set.
        /// </summary>
        public Vector3 InitLossyScale { get; set; } = Vector3.one;

        public IW_Thumbnail ParentThumbnail
        {
            get { return parentThumbnail_; }
        }

        public bool IsChildThumbnail
        {
            get { return parentThumbnail_ != null; }
        }

        public List<IW_Thumbnail> ChildThumbnailList { get; set; } = new List<IW_Thumbnail>();

        /// <summary>
        /// These are bit flags, so values can be combined with bitwise OR; NotExpansion is bit 0
        /// (value 1) and None is the empty set.
        /// </summary>
        public enum AttributeFlags
        {
            None            = 0,
            NotExpansion    = 0x01 << 0,
        }

        /// <summary>
        /// Builds an on-interact trigger cluster holding a LocalNotify action set to WildCard; each
        /// null check ends the chain quietly, keeping whatever was created up to that point.
        /// </summary>
        protected override void OnReset()
        {
            base.OnReset();
            GameObject triggerObject = MakeTriggerCluster(IW_GimmickTriggerType.OnInteract, true);
            if (triggerObject != null)
            {
                IW_GimmickTriggerCluster triggerCluster = triggerObject.GetComponent<IW_GimmickTriggerCluster>();
                if (triggerCluster != null)
                {
                    Action.IW_GimmickAction_LocalNotify action = (Action.IW_GimmickAction_LocalNotify)triggerCluster.MakeActionCluster(IW_GimmickActionType.LocalNotify, true);
                    if (action != null)
                    {
                        action.SetNotifyType(IW_LocalNotifyType.WildCard);
                    }
                }
            }
        }

        /// <summary>
        /// A negative Distance requires a negative displayDistance_ too, which the messages
        /// describe as unlimited. When Distance is 0 or more, a negative displayDistance_ passes
        /// and any other must be at least Distance. For example, Distance 5 with display 3 is
        /// reported, display 5 or -1 passes, and Distance -1 with display 10 is reported. Each call
        /// adds at most one message.
        /// </summary>
        protected override void GimmickErrorCheck(List<string> errorList)
        {
            if (Distance < 0)
            {
                if (displayDistance_ >= 0)
                {
                    errorList.Add("操作距離が無制限 " + Distance + " の場合は表示距離" + displayDistance_ + " も無制限である必要があります");
                    return;
                }
                return;
            }
            if (displayDistance_ < 0)
            {
                return;
            }
            if (displayDistance_ < Distance)
            {
                errorList.Add("操作距離 " + Distance + " が0以上の場合には表示距離 " + displayDistance_ + " の値はそれ以上である必要があります");
                return;
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed, so values stored before the failure remain and
        /// the rest keep their previous values.
        /// </summary>
        public void StoreInitialize()
        {
            try
            {
                if (displayMesh_ != null)
                {
                    UnityEngine.Material material = displayMesh_.GetComponent<MeshRenderer>().sharedMaterial;
                    // The named texture property is used only when a name is set and the shared
                    // material has that property; otherwise the mesh's main texture is taken.
                    if (displayMeshTextureName_ != "" && material.HasProperty(displayMeshTextureName_))
                    {
                        InitTexture = material.GetTexture(displayMeshTextureName_);
                    }
                    else
                    {
                        InitTexture = displayMesh_.GetComponent<MeshRenderer>().material.mainTexture;
                    }
                    InitLossyScale = displayMesh_.transform.lossyScale;
                }
                if (displaySprite_ != null)
                {
                    InitSprite = displaySprite_.sprite;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError("StoreInitialize " + ex.ToString());
            }
        }

        /// <summary>
        /// Joins one JSON-style object per IW_Thumbnail under the roots with commas, including
        /// inactive thumbnails, with type fixed at 2 and upload_max_count at 0; no surrounding
        /// brackets are added. Thumbnails A and B give
        /// {"gimmick_name":"A","type":2,"upload_max_count":0},{"gimmick_name":"B",...}. No roots or
        /// no thumbnails give an empty string.
        /// </summary>
        public static string CollectionThumbnailDisplayName(GameObject[] rootObjects)
        {
            string thumbnailDisplayNameValue = "";
            int count = 0;
            foreach (GameObject obj in rootObjects)
            {
                foreach (IW_Thumbnail thumb in obj.GetComponentsInChildren<IW_Thumbnail>(true))
                {
                    if (count != 0)
                    {
                        thumbnailDisplayNameValue += ",";
                    }
                    string workStr = "{";
                    workStr += "\"gimmick_name\":\"" + thumb.GimmickName + "\",";
                    workStr += "\"type\":" + 2 + ",";
                    workStr += "\"upload_max_count\":0";
                    workStr += "}";
                    thumbnailDisplayNameValue += workStr;
                    count++;
                }
            }
            return thumbnailDisplayNameValue;
        }

    }
}
