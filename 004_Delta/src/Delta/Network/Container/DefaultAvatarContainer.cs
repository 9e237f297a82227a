/*
 * Wraps the default-avatar server endpoints. Each nested static class pairs a URL with a request
 * builder, a JsonUtility reply parser and a Request method that hands the call to
 * WebRequestManager and routes the outcome. Save turns SlotInfo entries into SaveAvatar records,
 * using the PartsList returned by List to swap master part IDs for data part IDs, and posts them
 * as one JSON array. Load and Detail return avatar Data; Detail first reads DefaultAvatarCache and
 * refills it from the reply. UpdateSlotName and LastAvatarUpdate send plain form fields. In every
 * success handler, a result other than "OK" shows an API error popup and the success callback is
 * skipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.Collections;

using Delta.Network.WebRequest;
using Delta.Core.Utility;

using Delta.Avatar.Default;

namespace Delta.Network.Container
{
    /// <summary>
    /// Has no fields or instance members of its own. It only groups the endpoint classes with the
    /// JSON types SlotInfo, SlotDetails and Data that they share.
    /// </summary>
    public class DefaultAvatarContainer
    {
        #region デフォルトアバター保存
        public static class Save
        {
            /// <summary>
            /// Endpoint path that Request hands to StartRequest as its first argument.
            /// </summary>
            public const string URL = "default_avatar/save";

            /// <summary>
            /// Exists as a wrapper object because JsonUtility cannot serialize a bare array at the
            /// top level. It serializes the slot array as a field, and ToJson strips the wrapper
            /// again afterwards.
            /// </summary>
            [Serializable]
            public class Converter
            {
                /// <summary>
                /// The field name must stay saveSlots, because the regex in ToJson matches this
                /// exact key in the serialized text.
                /// </summary>
                public SaveSlotInfo[] saveSlots;

                /// <summary>
                /// Builds one SaveSlotInfo per slot, in the same order. slots must be non-null, and
                /// list is forwarded unchanged to every entry.
                /// </summary>
                public Converter(SlotInfo[] slots, List.PartsList list)
                {
                    saveSlots = new SaveSlotInfo[slots.Length];
                    for (int i = 0; i < saveSlots.Length; i++)
                        saveSlots[i] = new SaveSlotInfo(slots[i], list);
                }

                public static string ToJson(SlotInfo[] slots, List.PartsList list)
                {
                    // JsonUtility emits one line shaped like
                    // {"saveSlots":[{"slotNo":1,"defaultAvatar":{...}}]}, with object keys taken
                    // from the field names.
                    string json = JsonUtility.ToJson(new Converter(slots, list));
                    Debug.Log(json);
                    // The named group captures everything after the key up to the final closing
                    // brace, since .* is greedy. The example above becomes
                    // [{"slotNo":1,"defaultAvatar":{...}}], which is the bare array that
                    // GetRequestData sends as slot_info.
                    return Regex.Match(json, "{\"saveSlots\":(?<text>.*)}").Groups["text"].Value;
                }
            }

            [Serializable]
            public class SaveSlotInfo
            {
                public int slotNo;
                /// <summary>
                /// Built from the slot's Data. The part IDs are translated through the list in
                /// SaveAvatar.SetData.
                /// </summary>
                public SaveAvatar defaultAvatar;

                /// <summary>
                /// The list argument is passed down to SaveAvatar, whose SetData looks up the parts'
                /// data IDs in it; with null the mst IDs are sent in their place.
                /// </summary>
                public SaveSlotInfo(SlotInfo slot, List.PartsList list = null)
                {
                    slotNo = slot.slotNo;
                    defaultAvatar = new SaveAvatar(slot.defaultAvatar, list);
                }
            }

            /// <summary>
            /// Flat record whose public field names become the JSON keys of one saved avatar. It
            /// mirrors Data, except that clothing, hair, face and accessory slots carry a
            /// dataAvatarParts ID, and the master IDs of the clothing and accessory parts are
            /// repeated under Stock.
            /// </summary>
            [Serializable]
            public class SaveAvatar
            {
                public int gender;
                public int mstAvatarPartsBodyId;
                /// <summary>
                /// The body and face shape values from headSize through mouthCorner are copied
                /// verbatim from Data by SetData. No range is checked or clamped here.
                /// </summary>
                public int headSize;
                public int aroundTheChest;
                public int bust;
                public int waist;
                public int armLength;
                public int armThickness;
                public int torsoLength;
                public int shoulderWidth;
                public int hipSize;
                public int pelvicWidth;
                public int footLength;
                public int footThickness;
                public int lowerChinSize;
                public int chinSize;
                public int chinPosition;
                public int cheekBulge;
                public int lowerChinProtrusion;
                public int lowerChinCracking;
                public int eyebrowHeight;
                public int eyebrowLength;
                public int eyebrowThickness;
                public int betweenTheEyebrows;
                public int eyebrowAngle;
                public int eyePosition;
                public int eyeSize;
                public int betweenEyes;
                public int eyeVerticalLength;
                public int eyeHorizontalLength;
                public int innerCornersOfEyes;
                public int eyelidsHeight;
                public int eyelashThickness;
                public int eyeCorner;
                public int pupilSize;
                public int nosePosition;
                public int noseHeight;
                public int widthOfNose;
                public int noseLength;
                public int noseTipAngle;
                public int noseTipSize;
                public int mouthPosition;
                public int mouthProtrusion;
                public int lipLength;
                public int lipThickness;
                public int mouthCorner;
                public int mstAvatarPartsSkinId;

                // Face
                public int dataAvatarPartsFaceId;
                /// <summary>
                /// In the Face group, only dataAvatarPartsFaceId and dataAvatarPartsFacePaintId
                /// hold translated IDs. The cheek, eye shadow, lip, eyelash, eyebrow and pupil
                /// fields, and every color palette ID, keep the master IDs copied from Data.
                /// </summary>
                public int mstAvatarPartsCheekId;
                public int mstAvatarPartsCheekColorPaletteId;
                public int dataAvatarPartsFacePaintId;
                public int mstAvatarPartsEyeShadowId;
                public int mstAvatarPartsEyeShadowColorPaletteId;
                public int mstAvatarPartsLipId;
                public int mstAvatarPartsLipColorPaletteId;
                public int mstAvatarPartsEyelashId;
                public int mstAvatarPartsEyelashColorPaletteId;
                public int mstAvatarPartsEyebrowId;
                public int mstAvatarPartsEyebrowColorPaletteId;
                public int mstAvatarPartsPupilId;
                public int mstAvatarPartsPupilColorPaletteId;

                // Hair
                public int dataAvatarPartsHairId;
                public int mstAvatarPartsHairColorPaletteId;

                // Tops
                public int dataAvatarPartsTopsId;
                public int mstAvatarPartsTopsColorPaletteId;

                // Bottoms
                public int dataAvatarPartsBottomsId;
                public int mstAvatarPartsBottomsColorPaletteId;

                // Socks
                public int dataAvatarPartsSocksId;

                // Shoes
                public int dataAvatarPartsShoesId;
                public int mstAvatarPartsShoesColorPaletteId;

                // Accessory
                public int dataAvatarPartsAccessoryHeadId;
                public int dataAvatarPartsAccessoryFaceId;
                public int mstAvatarPartsAccessoryFaceColorPaletteId;
                public int dataAvatarPartsAccessoryChestId;
                public int dataAvatarPartsAccessoryBackId;
                /// <summary>
                /// Both arm slots are resolved against the single accessoryArmList, and both ear
                /// slots against accessoryEarList, so there is no separate left or right list.
                /// </summary>
                public int dataAvatarPartsAccessoryRightArmId;
                public int dataAvatarPartsAccessoryLeftArmId;
                public int dataAvatarPartsAccessoryRightEarId;
                public int dataAvatarPartsAccessoryLeftEarId;

                // Stock
                public int mstAvatarPartsTopsId;
                /// <summary>
                /// Stock repeats the master IDs of the tops, bottoms, socks, shoes and accessories,
                /// so the server receives both the master ID and the translated ID for each of
                /// them. Face, face paint and hair have no master ID copy here.
                /// </summary>
                public int mstAvatarPartsBottomsId;
                public int mstAvatarPartsSocksId;
                public int mstAvatarPartsShoesId;
                public int mstAvatarPartsAccessoryHeadId;
                public int mstAvatarPartsAccessoryFaceId;
                public int mstAvatarPartsAccessoryChestId;
                public int mstAvatarPartsAccessoryBackId;
                public int mstAvatarPartsAccessoryRightArmId;
                public int mstAvatarPartsAccessoryLeftArmId;
                public int mstAvatarPartsAccessoryRightEarId;
                public int mstAvatarPartsAccessoryLeftEarId;

                /// <summary>
                /// Fills every field at construction through SetData. data must be non-null,
                /// because SetData reads its fields without a check.
                /// </summary>
                public SaveAvatar(Data data, List.PartsList list = null)
                {
                    SetData(data, list);
                }

                /// <summary>
                /// Copies the shape values and most master IDs straight from data. It turns each
                /// clothing, hair, face, face paint and accessory master ID into a data ID through
                /// the local DataId helper. It can be called again to overwrite an existing
                /// instance completely.
                /// </summary>
                public void SetData(Data data, List.PartsList list = null)
                {
                    gender = data.gender;
                    mstAvatarPartsBodyId = data.mstAvatarPartsBodyId;

                    headSize = data.headSize;
                    aroundTheChest = data.aroundTheChest;
                    bust = data.bust;
                    waist = data.waist;
                    armLength = data.armLength;
                    armThickness = data.armThickness;
                    torsoLength = data.torsoLength;
                    shoulderWidth = data.shoulderWidth;
                    hipSize = data.hipSize;
                    pelvicWidth = data.pelvicWidth;
                    footLength = data.footLength;
                    footThickness = data.footThickness;

                    lowerChinSize = data.lowerChinSize;
                    chinSize = data.chinSize;
                    chinPosition = data.chinPosition;
                    cheekBulge = data.cheekBulge;
                    lowerChinProtrusion = data.lowerChinProtrusion;
                    lowerChinCracking = data.lowerChinCracking;
                    eyebrowHeight = data.eyebrowHeight;
                    eyebrowLength = data.eyebrowLength;
                    eyebrowThickness = data.eyebrowThickness;
                    betweenTheEyebrows = data.betweenTheEyebrows;
                    eyebrowAngle = data.eyebrowAngle;
                    eyePosition = data.eyePosition;
                    eyeSize = data.eyeSize;
                    betweenEyes = data.betweenEyes;
                    eyeVerticalLength = data.eyeVerticalLength;
                    eyeHorizontalLength = data.eyeHorizontalLength;
                    innerCornersOfEyes = data.innerCornersOfEyes;
                    eyelidsHeight = data.eyelidsHeight;
                    eyelashThickness = data.eyelashThickness;
                    eyeCorner = data.eyeCorner;
                    pupilSize = data.pupilSize;
                    nosePosition = data.nosePosition;
                    noseHeight = data.noseHeight;
                    widthOfNose = data.widthOfNose;
                    noseLength = data.noseLength;
                    noseTipAngle = data.noseTipAngle;
                    noseTipSize = data.noseTipSize;
                    mouthPosition = data.mouthPosition;
                    mouthProtrusion = data.mouthProtrusion;
                    lipLength = data.lipLength;
                    lipThickness = data.lipThickness;
                    mouthCorner = data.mouthCorner;
                    mstAvatarPartsSkinId = data.mstAvatarPartsSkinId;

                    // Face
                    mstAvatarPartsCheekId = data.mstAvatarPartsCheekId;
                    mstAvatarPartsCheekColorPaletteId = data.mstAvatarPartsCheekColorPaletteId;

                    mstAvatarPartsEyeShadowId = data.mstAvatarPartsEyeShadowId;
                    mstAvatarPartsEyeShadowColorPaletteId = data.mstAvatarPartsEyeShadowColorPaletteId;

                    mstAvatarPartsLipId = data.mstAvatarPartsLipId;
                    mstAvatarPartsLipColorPaletteId = data.mstAvatarPartsLipColorPaletteId;

                    mstAvatarPartsEyelashId = data.mstAvatarPartsEyelashId;
                    mstAvatarPartsEyelashColorPaletteId = data.mstAvatarPartsEyelashColorPaletteId;

                    mstAvatarPartsEyebrowId = data.mstAvatarPartsEyebrowId;
                    mstAvatarPartsEyebrowColorPaletteId = data.mstAvatarPartsEyebrowColorPaletteId;

                    mstAvatarPartsPupilId = data.mstAvatarPartsPupilId;
                    mstAvatarPartsPupilColorPaletteId = data.mstAvatarPartsPupilColorPaletteId;

                    // Hair
                    mstAvatarPartsHairColorPaletteId = data.mstAvatarPartsHairColorPaletteId;

                    // A dataAvatarParts field takes the data ID the parts list gives the mst ID
                    // (-1 when the list holds no such part); without a list the mst ID is sent.
                    int DataId(List.PartsData[] parts, int mstId) { return list != null ? List.PartsList.GetDataId(parts, mstId) : mstId; }
                    // Worked example: list.faceList holds an entry with dataAvatarPartsId 501 and
                    // mstAvatarPartsId 12. If data.mstAvatarPartsFaceId is 12, the field becomes
                    // 501. If it is 13 and no entry matches, the field becomes -1. If list is
                    // null, the field stays 12.
                    dataAvatarPartsFaceId = DataId(list?.faceList, data.mstAvatarPartsFaceId);
                    dataAvatarPartsFacePaintId = DataId(list?.facePaintList, data.mstAvatarPartsFacePaintId);
                    dataAvatarPartsHairId = DataId(list?.hairList, data.mstAvatarPartsHairId);
                    mstAvatarPartsHairColorPaletteId = data.mstAvatarPartsHairColorPaletteId;

                    // Tops
                    dataAvatarPartsTopsId = DataId(list?.topsList, data.mstAvatarPartsTopsId);
                    mstAvatarPartsTopsColorPaletteId = data.mstAvatarPartsTopsColorPaletteId;

                    // Bottoms
                    dataAvatarPartsBottomsId = DataId(list?.bottomsList, data.mstAvatarPartsBottomsId);
                    mstAvatarPartsBottomsColorPaletteId = data.mstAvatarPartsBottomsColorPaletteId;

                    // Socks
                    dataAvatarPartsSocksId = DataId(list?.socksList, data.mstAvatarPartsSocksId);

                    // Shoes
                    dataAvatarPartsShoesId = DataId(list?.shoesList, data.mstAvatarPartsShoesId);
                    mstAvatarPartsShoesColorPaletteId = data.mstAvatarPartsShoesColorPaletteId;

                    // Accessory
                    dataAvatarPartsAccessoryHeadId = DataId(list?.accessoryHeadList, data.mstAvatarPartsAccessoryHeadId);
                    dataAvatarPartsAccessoryFaceId = DataId(list?.accessoryFaceList, data.mstAvatarPartsAccessoryFaceId);
                    mstAvatarPartsAccessoryFaceColorPaletteId = data.mstAvatarPartsAccessoryFaceColorPaletteId;
                    dataAvatarPartsAccessoryChestId = DataId(list?.accessoryChestList, data.mstAvatarPartsAccessoryChestId);
                    dataAvatarPartsAccessoryBackId = DataId(list?.accessoryBackList, data.mstAvatarPartsAccessoryBackId);
                    // Both arms search the shared accessoryArmList, so one list entry can supply
                    // the data ID for the right arm and the left arm alike.
                    dataAvatarPartsAccessoryRightArmId = DataId(list?.accessoryArmList, data.mstAvatarPartsAccessoryRightArmId);
                    dataAvatarPartsAccessoryLeftArmId = DataId(list?.accessoryArmList, data.mstAvatarPartsAccessoryLeftArmId);
                    // The ears likewise share accessoryEarList for the right and left slot.
                    dataAvatarPartsAccessoryRightEarId = DataId(list?.accessoryEarList, data.mstAvatarPartsAccessoryRightEarId);
                    dataAvatarPartsAccessoryLeftEarId = DataId(list?.accessoryEarList, data.mstAvatarPartsAccessoryLeftEarId);

                    // Stock
                    mstAvatarPartsTopsId = data.mstAvatarPartsTopsId;
                    // These Stock copies always come from data and never pass through DataId, so
                    // they hold master IDs whether or not a list was given.
                    mstAvatarPartsBottomsId = data.mstAvatarPartsBottomsId;
                    mstAvatarPartsSocksId = data.mstAvatarPartsSocksId;
                    mstAvatarPartsShoesId = data.mstAvatarPartsShoesId;
                    mstAvatarPartsAccessoryHeadId = data.mstAvatarPartsAccessoryHeadId;
                    mstAvatarPartsAccessoryFaceId = data.mstAvatarPartsAccessoryFaceId;
                    mstAvatarPartsAccessoryChestId = data.mstAvatarPartsAccessoryChestId;
                    mstAvatarPartsAccessoryBackId = data.mstAvatarPartsAccessoryBackId;
                    mstAvatarPartsAccessoryRightArmId = data.mstAvatarPartsAccessoryRightArmId;
                    mstAvatarPartsAccessoryLeftArmId = data.mstAvatarPartsAccessoryLeftArmId;
                    mstAvatarPartsAccessoryRightEarId = data.mstAvatarPartsAccessoryRightEarId;
                    mstAvatarPartsAccessoryLeftEarId = data.mstAvatarPartsAccessoryLeftEarId;
                }
            }

            /// <summary>
            /// レスポンス取得
            /// </summary>
            public static BaseResponse GetResponse(string json)
            {
                // Parsed as a plain BaseResponse. JsonUtility ignores any reply fields that the
                // type does not declare.
                return JsonUtility.FromJson<BaseResponse>(json);
            }

            /// <summary>
            /// リクエストデータを取得
            /// </summary>
            public static BaseRequestData GetRequestData(SlotInfo[] slots, List.PartsList list)
            {
                BaseRequestData data = new BaseRequestData();

                //Converterを使う
                var json = Converter.ToJson(slots, list);
                Debug.LogFormat("convert json:{0}", json);

                // The whole slot array goes into the single slot_info form field, as the bare JSON
                // array produced by Converter.ToJson.
                data.AddField("slot_info", json);
                return data;
            }

            /// <summary>
            /// APIリクエスト
            /// </summary>
            public static void Request(SlotInfo[] slots, List.PartsList list, Action success, Action<int, ErrorContainer> failure = null)
            {
                // When a reply arrives, success runs only if __bas.result is "OK". Otherwise the
                // popup is shown and neither callback runs. When StartRequest reports a failure,
                // the caller's failure handler runs first, and FailedNextRequest is then called
                // whether or not a handler was supplied.
                WebRequestManager.Instance
                    .StartRequest(
                    URL,
                    WebRequestManager.ReceiveType.Json,
                    GetRequestData(slots, list),
                    () =>
                    {
                        // The success callback takes no arguments, so the reply body is read from
                        // the manager's JsonText at the moment the callback fires.
                        var res = GetResponse(WebRequestManager.Instance.JsonText);

                        // resultの値が、OK以外のものは、代理APIエラーとしてエラーダイアログを表示
                        if (res.__bas.result == "OK")
                        {
                            success?.Invoke();
                        }
                        else
                        {
                            // The message and code shown come from __err. success is not invoked
                            // on this branch.
                            Ui.Common.ErrorPopup.CreateTypeAPI(
                                res.__err.errMsg,
                                res.__err.errCode) ;
                        }
                    },
                    (errorCode, container) =>
                    {
                        failure?.Invoke(errorCode, container);
                        WebRequestManager.Instance.FailedNextRequest();
                    });
            }
        }
        #endregion

        #region デフォルトアバター読込
        /// <summary>
        /// Fetches the saved default-avatar slots. It needs no request parameters and offers both a
        /// callback form and a coroutine form.
        /// </summary>
        public static class Load
        {
            public const string URL = "default_avatar/load";

            [Serializable]
            public class LoadResponse : BaseResponse
            {
                /// <summary>
                /// __dat wraps slotInfo, which is the SlotInfo array handed to the success
                /// callback.
                /// </summary>
                public LoadData __dat;
            }

            [Serializable]
            public class LoadData
            {
                public SlotInfo[] slotInfo;
            }

            /// <summary>
            /// レスポンス取得
            /// </summary>
            public static LoadResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<LoadResponse>(json);
            }

            /// <summary>
            /// リクエストデータを取得
            /// </summary>
            public static BaseRequestData GetRequestData()
            {
                // Empty form, because the load call sends no fields.
                BaseRequestData data = new BaseRequestData();
                return data;
            }

            /// <summary>
            /// APIリクエスト
            /// </summary>
            public static void Request(Action<SlotInfo[]> success, Action<int, ErrorContainer> failure = null)
            {
                // Unlike Save and List, the failure delegate is passed straight to StartRequest,
                // so this method makes no FailedNextRequest call of its own.
                WebRequestManager.Instance
                    .StartRequest(
                    URL,
                    WebRequestManager.ReceiveType.Json,
                    GetRequestData(),
                    () =>
                    {
                        var res = GetResponse(WebRequestManager.Instance.JsonText);

                        // resultの値が、OK以外のものは、代理APIエラーとしてエラーダイアログを表示
                        if (res.__bas.result == "OK")
                        {
                            // Passes res.__dat.slotInfo to the caller exactly as JsonUtility
                            // parsed it.
                            success?.Invoke(res.__dat.slotInfo);
                        }
                        else
                        {
                            Ui.Common.ErrorPopup.CreateTypeAPI(
                                res.__err.errMsg,
                                res.__err.errCode) ;
                        }
                    },
                    failure);
            }

            /// <summary>
            /// APIリクエスト(コルーチン)
            /// </summary>
            public static IEnumerator RequestEnumerator(Action<SlotInfo[]> success, Action<int, ErrorContainer> failure = null)
            {
                // Coroutine form of Request. The caller must drive it, for example with yield
                // return or StartCoroutine, so that the loop below can wait one frame at a time.
                // is_wait is captured by both callbacks and cleared by whichever of them runs, so
                // the coroutine ends after a success, an error popup or a failure.
                bool is_wait = true;
                WebRequestManager.Instance
                    .StartRequest(
                    URL,
                    WebRequestManager.ReceiveType.Json,
                    GetRequestData(),
                    () =>
                    {
                        var res = GetResponse(WebRequestManager.Instance.JsonText);

                        // resultの値が、OK以外のものは、代理APIエラーとしてエラーダイアログを表示
                        if (res.__bas.result == "OK")
                        {
                            success?.Invoke(res.__dat.slotInfo);
                        }
                        else
                        {
                            Ui.Common.ErrorPopup.CreateTypeAPI(
                                res.__err.errMsg,
                                res.__err.errCode) ;
                        }

                        // Cleared after the OK and non-OK branches, so the popup case also
                        // releases the waiting loop.
                        is_wait = false;
                    },
            (errorCode, container) =>
            {
                // No FailedNextRequest call here; the coroutine only reports the failure and stops
                // waiting.
                failure?.Invoke(errorCode, container);
                is_wait = false;
            });

                // The do/while yields at least one frame, even if a callback has already cleared
                // is_wait before this point.
                do
                    yield return null;
                while (is_wait);
            }
        }
        #endregion

        #region アバター詳細一覧取得
        /// <summary>
        /// Fetches avatar Data for a set of character UUIDs. Entries already in DefaultAvatarCache
        /// are served from it, and only the remaining UUIDs are requested from the server.
        /// </summary>
        public static class Detail
        {
            public const string URL = "default_avatar/detail";

            [Serializable]
            public class DetailResponse : BaseResponse
            {
                public DetailList __dat;
            }

            [Serializable]
            public class DetailList
            {
                public DetailData[] detailList;
            }

            [Serializable]
            public class DetailData
            {
                /// <summary>
                /// Used as the cache key when Request stores the returned avatar.
                /// </summary>
                public string characterUuid;
                public Data defaultAvatar;
            }

            /// <summary>
            /// レスポンス取得
            /// </summary>
            public static DetailResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<DetailResponse>(json);
            }

            /// <summary>
            /// リクエストデータを取得
            /// </summary>
            public static BaseRequestData GetRequestData(string target_character_uuids)
            {
                BaseRequestData data = new BaseRequestData();
                // target_character_uuids is a comma-separated list, in the form Request builds
                // with string.Join.
                data.AddField("target_character_uuids", target_character_uuids);
                return data;
            }

            /// <summary>
            /// APIリクエスト(複数指定/文字列)
            /// </summary>
            public static void Request(string target_character_uuids, Action<DetailData[]> success, Action<int, ErrorContainer> failure, bool is_ignore_cache = false)
            {
                // Splits on commas without trimming, so "a, b" yields "a" and " b". An empty
                // string yields a single empty UUID.
                Request(target_character_uuids.Split(','), success, failure, is_ignore_cache);
            }

            /// <summary>
            /// APIリクエスト(複数/文字列配列)
            /// </summary>
            public static void Request(string[] target_character_uuids, Action<DetailData[]> success, Action<int, ErrorContainer> failure, bool is_ignore_cache = false)
            {
                // The cache is read below and written again in the success callback.
                var cache = SingletonMonoBehaviour<DefaultAvatarCache>.Instance;

                List<DetailData> details = new List<DetailData>();
                // uuids starts as a copy of every target. When the cache is consulted, it is
                // cleared and rebuilt to hold only the cache misses.
                List<string>     uuids   = new List<string>(target_character_uuids);

                // With is_ignore_cache set, every UUID goes to the server, and the reply still
                // overwrites the cache entries.
                if (!is_ignore_cache)
                {
                    uuids.Clear();
                    // Example: with targets a, b and c and only a cached, details becomes [a] and
                    // uuids becomes [b, c], so only "b,c" is requested.
                    foreach (string uuid in target_character_uuids)
                    {
                        if (cache.IsExistDefaultAvatarDataCache(uuid))
                            details.Add(new DetailData() { characterUuid = uuid, defaultAvatar = cache.GetDefaultAvatarDataCache(uuid) });
                        else
                            uuids.Add(uuid);
                    }
                }

                // Runs when every target was cached or no UUIDs were given. success is then called
                // synchronously with whatever details were found, and no request is made.
                if (uuids.Count <= 0)
                {
                    success?.Invoke(details.ToArray());
                    return;
                }

                WebRequestManager.Instance
                    .StartRequest(
                        URL,
                        WebRequestManager.ReceiveType.Json,
                        GetRequestData(uuids.Count > 1 ? string.Join(",", uuids.ToArray()) : uuids[0]),
                        () =>
                        {
                            var res = GetResponse(WebRequestManager.Instance.JsonText);

                            // resultの値が、OK以外のものは、代理APIエラーとしてエラーダイアログを表示
                            if (res.__bas.result == "OK")
                            {
                                // Every returned detail is cached and appended after the cached
                                // hits. The array passed to success therefore lists cache hits
                                // first, then the server's entries in reply order.
                                foreach (var detail in res.__dat.detailList)
                                {
                                    cache.SetDefaultAvatarDataCache(detail.characterUuid, detail.defaultAvatar);
                                    details.Add(detail);
                                }
                                success?.Invoke(details.ToArray());
                            }
                            else
                            {
                                Ui.Common.ErrorPopup.CreateTypeAPI(
                                    res.__err.errMsg,
                                    res.__err.errCode) ;
                            }
                        },
                        (e, c) =>
                        {
                            // Only error code -30000 reaches the caller's failure delegate,
                            // followed by FailedNextRequest. Every other code goes to
                            // WebRequestManager.DefaultFailureHandling, and failure is not
                            // invoked.
                            if (e == -30000)
                            {
                                failure?.Invoke(e, c);
                                WebRequestManager.Instance.FailedNextRequest();
                            }
                            else
                            {
                                WebRequestManager.DefaultFailureHandling(e, c);
                            }
                        });
            }
        }
        #endregion

        #region Listデータ取得
        /// <summary>
        /// Fetches the slot names and, for each part category, the pairs of data ID and master ID
        /// that Save needs to translate master IDs.
        /// </summary>
        public static class List
        {
            public const string URL = "default_avatar/list";

            [Serializable]
            public class ListResponse : BaseResponse
            {
                public PartsList __dat;
            }

            [Serializable]
            public class PartsList
            {
                // デフォルトアバター登録用
                public SlotDetails[] slotList;

                /// <summary>
                /// Each PartsData array serves one category and is searched by mstAvatarPartsId in
                /// GetDataId.
                /// </summary>
                public PartsData[] hairList;
                public PartsData[] faceList;
                public PartsData[] topsList;
                public PartsData[] bottomsList;
                public PartsData[] socksList;
                public PartsData[] shoesList;
                public PartsData[] accessoryHeadList;
                public PartsData[] accessoryFaceList;
                public PartsData[] accessoryChestList;
                public PartsData[] accessoryBackList;
                public PartsData[] accessoryArmList;
                public PartsData[] accessoryEarList;
                public PartsData[] facePaintList;

                /// <summary>
                /// Searches linearly and returns the dataAvatarPartsId of the first entry whose
                /// mstAvatarPartsId equals mstId, or -1 when none matches. Duplicate master IDs
                /// resolve to the earliest entry. partsList must be non-null, since Array.Find
                /// throws ArgumentNullException for a null array.
                /// </summary>
                public static int GetDataId(PartsData[] partsList, int mstId)
                {
                    var parts = Array.Find(partsList, (PartsData p) => { return p.mstAvatarPartsId == mstId; });
                    if (parts != null)
                        return parts.dataAvatarPartsId;
                    else
                        return -1;
                }
            }

            [Serializable]
            public class PartsData
            {
                public int dataAvatarPartsId;
                public int mstAvatarPartsId;
                public int partsNum;
            }

            /// <summary>
            /// レスポンス取得
            /// </summary>
            public static ListResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<ListResponse>(json);
            }

            /// <summary>
            /// リクエストデータを取得
            /// </summary>
            public static BaseRequestData GetRequestData()
            {
                // Empty form, because the list call sends no fields.
                BaseRequestData data = new BaseRequestData();
                return data;
            }

            /// <summary>
            /// APIリクエスト
            /// </summary>
            public static void Request(Action<PartsList> success, Action<int, ErrorContainer> failure = null)
            {
                // Routes outcomes the same way as Save.Request. success receives the whole
                // PartsList only on an "OK" result, and failures run the caller's handler and then
                // FailedNextRequest.
                WebRequestManager.Instance
                    .StartRequest(
                    URL,
                    WebRequestManager.ReceiveType.Json,
                    GetRequestData(),
                    () =>
                    {
                        var res = GetResponse(WebRequestManager.Instance.JsonText);

                        // resultの値が、OK以外のものは、代理APIエラーとしてエラーダイアログを表示
                        if (res.__bas.result == "OK")
                        {
                            success?.Invoke(res.__dat);
                        }
                        else
                        {
                            Ui.Common.ErrorPopup.CreateTypeAPI(
                                res.__err.errMsg,
                                res.__err.errCode) ;
                        }
                    },
                    (errorCode, container) =>
                    {
                        failure?.Invoke(errorCode, container);
                        WebRequestManager.Instance.FailedNextRequest();
                    });
            }
        }
        #endregion

        #region Slot名更新
        /// <summary>
        /// Renames one save slot. The slot number and the new name are sent as the two form fields.
        /// </summary>
        public static class UpdateSlotName
        {
            public const string URL = "default_avatar/update_slot_name";

            /// <summary>
            /// レスポンス取得
            /// </summary>
            public static BaseResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<BaseResponse>(json);
            }

            /// <summary>
            /// リクエストデータを取得
            /// </summary>
            public static BaseRequestData GetRequestData(int slot_no, string slot_name)
            {
                BaseRequestData data = new BaseRequestData();
                data.AddField("slot_no", slot_no);
                data.AddField("slot_name", slot_name);
                return data;
            }

            /// <summary>
            /// APIリクエスト
            /// </summary>
            public static void Request(int slot_no, string slot_name, Action success, Action<int, ErrorContainer> failure)
            {
                // On "OK", success is called with no data. The failure parameter has no default
                // here, though failure?.Invoke still tolerates null.
                WebRequestManager.Instance
                    .StartRequest(
                    URL,
                    WebRequestManager.ReceiveType.Json,
                    GetRequestData(slot_no, slot_name),
                    () =>
                    {
                        var res = GetResponse(WebRequestManager.Instance.JsonText);

                        // resultの値が、OK以外のものは、代理APIエラーとしてエラーダイアログを表示
                        if (res.__bas.result == "OK")
                        {
                            success?.Invoke();
                        }
                        else
                        {
                            Ui.Common.ErrorPopup.CreateTypeAPI(
                                res.__err.errMsg,
                                res.__err.errCode) ;
                        }
                    },
                    (errorCode, container) =>
                    {
                        failure?.Invoke(errorCode, container);
                        WebRequestManager.Instance.FailedNextRequest();
                    });
            }
        }
        #endregion

        #region 最後に使用したアバターを更新する
        /// <summary>
        /// Records the avatar last used. The two binary strings and the slot number are sent
        /// exactly as given; no encoding happens in this class.
        /// </summary>
        public static class LastAvatarUpdate
        {
            public const string URL = "my/last_avatar/update";

            /// <summary>
            /// レスポンス取得
            /// </summary>
            public static BaseResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<BaseResponse>(json);
            }

            /// <summary>
            /// リクエストデータを取得
            /// </summary>
            public static BaseRequestData GetRequestData(string binary_avatar_code, int slot_no, string binary_avatar_detail)
            {
                BaseRequestData data = new BaseRequestData();
                data.AddField("binary_avatar_code", binary_avatar_code);
                data.AddField("slot_no", slot_no);
                data.AddField("binary_avatar_detail", binary_avatar_detail);
                return data;
            }

            /// <summary>
            /// APIリクエスト
            /// </summary>
            public static void Request(string binary_avatar_code, int slot_no, string binary_avatar_detail, Action success, Action<int, ErrorContainer> failure = null)
            {
                WebRequestManager.Instance
                    .StartRequest(
                    URL,
                    WebRequestManager.ReceiveType.Json,
                    GetRequestData(binary_avatar_code, slot_no, binary_avatar_detail),
                    () =>
                    {
                        var res = GetResponse(WebRequestManager.Instance.JsonText);

                        // resultの値が、OK以外のものは、代理APIエラーとしてエラーダイアログを表示
                        if (res.__bas.result == "OK")
                        {
                            success?.Invoke();
                        }
                        else
                        {
                            Ui.Common.ErrorPopup.CreateTypeAPI(
                                res.__err.errMsg,
                                res.__err.errCode) ;
                        }
                    },
                    (e, c) =>
                    {
                        // If the caller supplies failure, only it runs and FailedNextRequest is
                        // not called. Without a handler, FailedNextRequest is called instead.
                        if (failure != null) failure?.Invoke(e, c);
                        else                 WebRequestManager.Instance.FailedNextRequest();
                    });
            }
        }
        #endregion

        #region Json詳細用
        /// <summary>
        /// One saved slot as exchanged with the server. Load returns arrays of it, and Save takes
        /// arrays of it as input.
        /// </summary>
        [Serializable]
        public class SlotInfo
        {
            public int          slotNo;
            public Data defaultAvatar;
        }

        /// <summary>
        /// A slot number with its display name, delivered in PartsList.slotList. UpdateSlotName
        /// sends a new slotName for a slotNo.
        /// </summary>
        [Serializable]
        public class SlotDetails
        {
            public int    slotNo;
            public string slotName;
        }

        /// <summary>
        /// Avatar description that holds only master IDs. JsonUtility fills fields by matching
        /// names to the reply's keys and leaves unmatched fields at 0.
        /// </summary>
        [Serializable]
        public class Data
        {
            public int gender;
            public int mstAvatarPartsBodyId;
            public int headSize;
            public int aroundTheChest;
            public int bust;
            public int waist;
            public int armLength;
            public int armThickness;
            public int torsoLength;
            public int shoulderWidth;
            public int hipSize;
            public int pelvicWidth;
            public int footLength;
            public int footThickness;
            public int lowerChinSize;
            public int chinSize;
            public int chinPosition;
            public int cheekBulge;
            public int lowerChinProtrusion;
            public int lowerChinCracking;
            public int eyebrowHeight;
            public int eyebrowLength;
            public int eyebrowThickness;
            public int betweenTheEyebrows;
            public int eyebrowAngle;
            public int eyePosition;
            public int eyeSize;
            public int betweenEyes;
            public int eyeVerticalLength;
            public int eyeHorizontalLength;
            public int innerCornersOfEyes;
            public int eyelidsHeight;
            public int eyelashThickness;
            public int eyeCorner;
            public int pupilSize;
            public int nosePosition;
            public int noseHeight;
            public int widthOfNose;
            public int noseLength;
            public int noseTipAngle;
            public int noseTipSize;
            public int mouthPosition;
            public int mouthProtrusion;
            public int lipLength;
            public int lipThickness;
            public int mouthCorner;

            // Face
            public int mstAvatarPartsFaceId;
            public int mstAvatarPartsSkinId;
            public int mstAvatarPartsCheekId;
            public int mstAvatarPartsCheekColorPaletteId;
            public int mstAvatarPartsFacePaintId;
            public int mstAvatarPartsEyeShadowId;
            public int mstAvatarPartsEyeShadowColorPaletteId;
            public int mstAvatarPartsLipId;
            public int mstAvatarPartsLipColorPaletteId;
            public int mstAvatarPartsEyelashId;
            public int mstAvatarPartsEyelashColorPaletteId;
            public int mstAvatarPartsEyebrowId;
            public int mstAvatarPartsEyebrowColorPaletteId;
            public int mstAvatarPartsPupilId;
            public int mstAvatarPartsPupilColorPaletteId;

            // Hair
            public int mstAvatarPartsHairId;
            public int mstAvatarPartsHairColorPaletteId;

            // Tops
            public int mstAvatarPartsTopsId;
            public int mstAvatarPartsTopsColorPaletteId;

            // Bottoms
            public int mstAvatarPartsBottomsId;
            public int mstAvatarPartsBottomsColorPaletteId;

            // Socks
            public int mstAvatarPartsSocksId;

            // Shoes
            public int mstAvatarPartsShoesId;
            public int mstAvatarPartsShoesColorPaletteId;

            // Accessory
            public int mstAvatarPartsAccessoryHeadId;
            public int mstAvatarPartsAccessoryFaceId;
            public int mstAvatarPartsAccessoryFaceColorPaletteId;
            public int mstAvatarPartsAccessoryChestId;
            public int mstAvatarPartsAccessoryBackId;
            public int mstAvatarPartsAccessoryRightArmId;
            public int mstAvatarPartsAccessoryLeftArmId;
            public int mstAvatarPartsAccessoryRightEarId;
            public int mstAvatarPartsAccessoryLeftEarId;

            // Preset
            public int mstAvatarPresetBodyId;
            /// <summary>
            /// The preset and coordinate IDs have no counterpart in SaveAvatar, so Save does not
            /// send them.
            /// </summary>
            public int mstAvatarPresetFaceId;

            // Others
            public int mstAvatarCoordinateId;

            /// <summary>
            /// MemberwiseClone makes a shallow copy, which is fully independent here because every
            /// field is an int.
            /// </summary>
            public Data Clone() { return (Data)this.MemberwiseClone(); }
        }
        #endregion
    }
}
