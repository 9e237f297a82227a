/*
 * Downloads thumbnail images over HTTP, caches them as sprites keyed by binary code and binds them
 * to UI Image components through a singleton made by Initialize. StartRequest reuses a cached
 * sprite and raises its refCount. Otherwise it shows a loading sprite and attaches the Image to an
 * in-flight request, a queued one, or a new RequestInfo that starts at once or waits in
 * requestInfoList. Request moves an entry from the queue into requestDic, awaits the GET, caches
 * the sprite, binds every waiting Image, evicts one old unreferenced entry when over thumbnailMax,
 * then starts the next queued request. refCount only falls through RemoveReference, and an entry
 * with references is never evicted automatically.
 */
using Delta.Avatar;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using WebRequest = Delta.Network.WebRequest.WebRequestManager;

namespace Delta.Network.Thumbnail
{
    /// <summary>
    /// サムネイルマネージャー
    /// categoryId：サムネイル画像取得のリクエスト先、カテゴリ区別用
    ///		0：ワールドサムネイル
    ///		1：アバター、衣装
    ///		2：アイテム
    ///	imageKey：サムネイル画像取得のリクエストキーパラメータ
    /// </summary>
    public class ThumbnailManager
    {
        #region award：単体でコピペしても動くように共有クラスもコピー
        // ダウンロードタイプ
        // WebRequest.ThumbnailDownloadContainerとEvent.AwardListManager.csにも同時にダウンロードタイプを追加してください
        public enum DownloadType
        {
            /// <summary>
            /// The number of each value is sent as categoryId in the download URL and compared in
            /// IsExistRequestInfo, so renumbering changes the server path. GetDownloadType never
            /// returns Dummy or Event.
            /// </summary>
            World = 0,          // ワールド
            Avatar = 1,         // アバター
            Item = 2,           // アイテム
            Dummy = 3,          // 商品申請用ダミー (サムネイル無し)
            User = 4,           // ユーザ
            Unknown = 5,        // 不明

            // 以下はサーバには存在しないイベントに応じて特殊に作成した区分 (サーバに渡す際は割り当て区分に変更する)
            // この区分を追加したらWebRequest.ThumbnailDownloadContainer.GetRequestDataの対応確認を忘れないこと
            Event = 6,          // アバターイベントバナー
        }
        #endregion

        /// <summary>
        /// 情報
        /// </summary>
        public class ThumbnailInfo
        {
            /// <summary>
            /// Repeats the dictionary key so that SortCandidate can break ties and eviction can
            /// call UnloadCache with it.
            /// </summary>
            public string binaryCode;

            // サムネイルのスプライト
            public Sprite sprite;

            // 参照中のリクエスト数（リクエスト中は+1状態）
            public int refCount;

            // 最終参照日時
            public long lastRefTime;
        }

        /// <summary>
        /// リクエスト情報
        /// </summary>
        public class RequestInfo
        {
            public string binaryCode;
            /// <summary>
            /// Holds (int)DownloadType. A lookup only matches when both this and binaryCode agree.
            /// </summary>
            public int categoryId;

            // 画像リクエスト用パラメータ
            public Delta.Network.Container.BaseRequestData reqData;

            // 重複を防いでサムネイル画像リソースを参照を管理
            public List<Image> imageList;

            /// <summary>
            /// Stays null until Post runs. It is kept so that AbortAllRequest can cancel the
            /// transfer.
            /// </summary>
            public UnityWebRequest request;
        }

        // シングルトン
        private static ThumbnailManager instance;

        // サムネイル最大数
        private int thumbnailMax = 100;

        // 同時最大リクエスト数
        private int requestMax = 1;

        // ローディングの表示イメージ
        private Dictionary<string, Sprite> loadingImageSprite = new Dictionary<string, Sprite>();

        /// <summary>
        /// Key under which Initialize stores the default loading sprite, and the default name used
        /// by StartRequest and GetLoadingImage.
        /// </summary>
        private const string LOADING_DEFAULT = "default";

        // 保持中のサムネイルリスト
        private Dictionary<string, ThumbnailInfo> thumbnailList = new Dictionary<string, ThumbnailInfo>();

        // リクエスト待ちリスト
        private List<RequestInfo> requestInfoList = new List<RequestInfo>();

        // リクエスト中リスト
        private Dictionary<string, RequestInfo> requestDic = new Dictionary<string, RequestInfo>();

        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize(int thumbnailMax, string defaultLoadingPath)
        {
            // A second call is ignored, so its thumbnailMax and loading path take no effect.
            if (instance != null) return;

            instance = new ThumbnailManager();
            instance.thumbnailMax = thumbnailMax;
            instance.AddLoadingImage(LOADING_DEFAULT, defaultLoadingPath);
        }

        /// <summary>
        /// インスタンス取得
        /// </summary>
        public static ThumbnailManager Instance
        {
            get
            {
                // Logs and returns null before Initialize has run, so callers must initialize
                // first.
                if (instance == null)
                {
                    Debug.LogErrorFormat("TnumnailManager instance is null");
                    return null;
                }

                return instance;
            }
        }
        /// <summary>
        /// Matches by prefix in the order shown. For example, "avt12" gives Avatar and "wrld3"
        /// gives World, while "abc", null and "" give Unknown.
        /// </summary>
        public static DownloadType GetDownloadType(string binary_code)
        {
            // 特殊なサムネ区分 (ダウンロード区分でなくTypeIDとして扱うもの)はここに追加してください
            if (string.IsNullOrEmpty(binary_code))
            {
                return DownloadType.Unknown;
            }
            else if (binary_code.StartsWith("avt"))
            {
                return DownloadType.Avatar;
            }
            else if (binary_code.StartsWith("wrld"))
            {
                return DownloadType.World;
            }
            else if (binary_code.StartsWith("itm"))
            {
                return DownloadType.Item;
            }
            else if (binary_code.StartsWith("usr"))
            {
                return DownloadType.User;
            }

            return DownloadType.Unknown;
        }

        /// <summary>
        /// リストの参照がある取得
        /// </summary>
        private int ThumbnailListReferencedCount
        {
            get
            {
                // Scans the whole cache on every read and counts only entries that some Image
                // still references.
                int count = 0;

                foreach (var element in thumbnailList)
                {
                    if (element.Value.refCount > 0)
                    {
                        ++count;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// ローディング情報の追加
        /// </summary>
        public void AddLoadingImage(string loadingName, string path)
        {
            // An existing name keeps its first sprite. A failed load adds nothing, so
            // GetLoadingImage for that name later returns null.
            if (loadingImageSprite.ContainsKey(loadingName)) return;

            Sprite sp = Resources.Load<Sprite>(path);
            if (sp == null)
            {
                Debug.LogErrorFormat("[ThumbnailManager.AddLoadingImage] none asset path:{0}", path);
                return;
            }

            loadingImageSprite.Add(loadingName, sp);
        }

        /// <summary>
        /// 同時のサムネイル取得リクエスト数
        /// </summary>
        public void SetRequestMax(int num)
        {
            // No range check is made. A value of 0 or less makes TryRequest refuse every start,
            // and forced does not bypass this limit.
            requestMax = num;
        }

        /// <summary>
        /// 同時のサムネイル取得リクエスト数を取得
        /// </summary>
        public int GetRequestMax()
        {
            return requestMax;
        }

        /// <summary>
        /// ローディング情報の取得
        /// </summary>
        public Sprite GetLoadingImage(string loadingName = LOADING_DEFAULT)
        {
            if (loadingImageSprite.ContainsKey(loadingName))
            {
                return loadingImageSprite[loadingName];
            }

            Debug.LogErrorFormat("[ThumbnailManager.GetLoadingImage] none image <{0}>", loadingName);
            return null;
        }

        /// <summary>
        /// サムネイルの参照情報が存在するかチェック
        /// </summary>
        public bool IsExistThumbnailList(string binaryCode)
        {
            if (thumbnailList.ContainsKey(binaryCode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// サムネイルのリクエスト情報が存在するかチェック
        /// </summary>
        public bool IsExistRequestInfo(DownloadType type, string binaryCode)
        {
            // Checks in-flight requests first, then the waiting queue. The same code queued under
            // another type counts as absent.
            if (requestDic.ContainsKey(binaryCode))
            {
                var reqInfo = requestDic[binaryCode];
                if (reqInfo != null && reqInfo.categoryId == (int)type)
                {
                    return true;
                }
            }

            var reqInfo2 = GetRequestInfo(binaryCode);
            if (reqInfo2 != null && reqInfo2.categoryId == (int)type)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// サムネイルのリクエスト
        /// forced：強制的にリクエスト（最大数上限を無視する処理）
        /// </summary>
        public bool StartRequest(DownloadType type, string binaryCode, Image image, string loadingName = LOADING_DEFAULT, bool forced = false)
        {
            // 参照イメージの確認（参照存在すれば)終了
            if (SetImageByReferenceCache(binaryCode, image)) return true;

            // ローディングイメージ取得
            if (loadingImageSprite.ContainsKey(loadingName))
            {
                // The Image shows the loading sprite until Request binds the real one, and keeps
                // it if the download fails.
                image.sprite = loadingImageSprite[loadingName];
            }
            else
            {
                image.sprite = null;
                Debug.LogErrorFormat("[ThumbnailManager.StartRequest] none image <{0}>", loadingName);
            }

            // False only when the capacity check refuses a new request. The Image is then left on
            // its loading sprite with nothing recorded.
            return ThumbnailRequest(type, binaryCode, image, forced);
        }

        /// <summary>
        /// サムネイルイメージ参照の解除
        /// </summary>
        public void RemoveReference(string binaryCode, Image image)
        {
            // キャッシュリストから除去
            if (thumbnailList.ContainsKey(binaryCode))
            {
                var info = thumbnailList[binaryCode];

                // 参照数0により、リクエスト中のイメージチェック
                if (info.refCount > 0)
                {
                    // Lowering a count to 0 may free capacity, because
                    // ThumbnailListReferencedCount drops by one. For that reason the head of the
                    // queue is retried.
                    --info.refCount;

                    // 参照数0になったら待機中のリクエストがあれば開始
                    if (info.refCount == 0 && requestInfoList.Count > 0)
                    {
                        TryRequest(requestInfoList[0]);
                    }
                }
                // Returns even when refCount was already 0, so an extra release does not go
                // negative.
                return;
            }

            if (requestDic.ContainsKey(binaryCode))
            {
                // Only detaches this Image; the download continues and still caches its result.
                requestDic[binaryCode].imageList.Remove(image);
                return;
            }

            // 待機中のイメージから除去
            var info2 = GetRequestInfo(binaryCode);
            if (info2 != null)
            {
                info2.imageList.Remove(image);

                // 要素数0になった場合はリクエストキャンセル
                if (info2.imageList.Count == 0)
                {
                    // When the last waiting Image is removed, the queued request is dropped before
                    // it starts.
                    requestInfoList.Remove(info2);
                }
            }
        }

        /// <summary>
        /// 全てのサムネイルリソース管理を破棄
        /// （ロード済み通信リクエストの強制破棄、ロード済みサムネイル画像の破棄）
        /// </summary>
        public void ThumbnailManageClean()
        {
            // Requests are aborted before the cache is emptied.
            AbortAllRequest();

            UnloadAllCache();
        }

        /// <summary>
        /// 全てのサムネイルリクエスト情報の中止
        /// </summary>
        public void AbortAllRequest()
        {
            // Queued entries are discarded without touching their Images, which keep the loading
            // sprite.
            requestInfoList.Clear();

            foreach (var info in requestDic.Values)
            {
                if (info.request != null)
                {
                    info.request.Abort();
                }
            }

            // Cleared after aborting, so a later requestDic.Remove in Request finds nothing to
            // remove.
            requestDic.Clear();
        }

        /// <summary>
        /// 強制解放対象のキャッシュ破棄
        /// </summary>
        public void TryUnloadCache(string binaryCode, bool force = false)
        {
            if (thumbnailList.ContainsKey(binaryCode))
            {
                // With force, the sprite is destroyed even while Images still show it.
                if (force || thumbnailList[binaryCode].refCount == 0)
                {
                    UnloadCache(binaryCode);
                }
            }
        }

        /// <summary>
        /// すべてキャッシュの破棄
        /// </summary>
        public void UnloadAllCache()
        {
            foreach (var info in thumbnailList.Values)
            {
                // Destroys the texture and sprite of every entry whatever its refCount, then
                // empties the dictionary.
                UnityEngine.Object.Destroy(info.sprite.texture);
                UnityEngine.Object.Destroy(info.sprite);
            }

            ClearAllCache();
        }

        /// <summary>
        /// 未使用キャッシュの破棄
        /// </summary>
        public void UnloadUnusedCache()
        {
            // Dictionaryのループ中に値は削除できない為、一旦コピーする
            var tmp_list = new List<string>(thumbnailList.Keys);
            foreach (var key in tmp_list)
            {
                // Only entries no Image references are destroyed; referenced ones stay cached.
                if (thumbnailList[key].refCount == 0)
                {
                    UnityEngine.Object.Destroy(thumbnailList[key].sprite.texture);
                    UnityEngine.Object.Destroy(thumbnailList[key].sprite);
                    thumbnailList.Remove(key);
                }
            }
        }

        /// <summary>
        /// サムネイルキャッシュの除去
        /// </summary>
        private void ClearAllCache()
        {
            // Drops entries without destroying their sprites; UnloadAllCache destroys them before
            // calling this.
            thumbnailList.Clear();
        }

        /// <summary>
        /// 指定キャッシュの除去
        /// </summary>
        private void UnloadCache(string binaryCode)
        {
            // Destroys the texture before the sprite built on it, then forgets the key.
            if (thumbnailList.ContainsKey(binaryCode))
            {
                UnityEngine.Object.Destroy(thumbnailList[binaryCode].sprite.texture);
                UnityEngine.Object.Destroy(thumbnailList[binaryCode].sprite);
                thumbnailList.Remove(binaryCode);
            }
        }

        /// <summary>
        /// 同一BinaryIDを検索し、リクエスト情報を取得
        /// </summary>
        private RequestInfo GetRequestInfo(string binaryCode)
        {
            // Linear search of the queue that returns the first entry with this code, or null.
            return requestInfoList.Find(info => info.binaryCode == binaryCode);
        }

        /// <summary>
        /// サムネイル画像のリクエスト
        /// </summary>
        private bool ThumbnailRequest(DownloadType type, string binaryCode, Image image, bool forced)
        {
            // リクエスト済み
            if (requestDic.ContainsKey(binaryCode))
            {
                // Joining an in-flight request skips the capacity check and always succeeds.
                requestDic[binaryCode].imageList.Add(image);
                return true;
            }

            var reqInfo = GetRequestInfo(binaryCode);

            // リクエストなし
            if (reqInfo == null)
            {
                // 参照数の確認
                if (!forced && ThumbnailListReferencedCount + requestDic.Count + requestInfoList.Count >= thumbnailMax)
                {
                    // The cap counts referenced cache entries, in-flight requests and queued
                    // requests together. For example, with thumbnailMax 100, 60 referenced
                    // entries, 1 in flight and 39 queued, the sum is 100, which reaches the cap,
                    // so false is returned.
                    return false;
                }

                reqInfo = new RequestInfo();
                reqInfo.binaryCode = binaryCode;
                reqInfo.categoryId = (int)type;
                // Reads the login info from UserInfoManager, so a user must be logged in before
                // any new request is created.
                reqInfo.reqData = Delta.Network.WebRequest.ThumbnailDownloadContainer.GetRequestData(Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.accountToken, SystemInfo.deviceUniqueIdentifier, Delta.Core.Utility.SingletonMonoBehaviour<Delta.Avatar.UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, (int)type, binaryCode);
                reqInfo.imageList = new List<Image>();
                reqInfo.imageList.Add(image);

                bool requested = false;

                // 先頭ならリクエスト開始
                if (requestInfoList.Count == 0)
                {
                    // Starts only when the queue is empty, so a new request never jumps ahead of
                    // waiting ones.
                    requested = TryRequest(reqInfo);
                }

                // リクエストしなかったら待機リストへ
                if (!requested) requestInfoList.Add(reqInfo);
            }
            // リクエスト情報がある場合はイメージリストに追加
            else
            {
                // The Image shares the queued request, so one download serves every Image with the
                // same code.
                reqInfo.imageList.Add(image);
            }

            return true;
        }

        /// <summary>
        /// リクエスト開始
        /// </summary>
        private bool TryRequest(RequestInfo reqInfo)
        {
            // 同時リクエストの上限
            if (requestDic.Count >= requestMax) return false;

            // 参照数の確認
            if (ThumbnailListReferencedCount + requestDic.Count >= thumbnailMax) return false;

            // Not awaited. The async method runs synchronously up to its first await, so the entry
            // is already in requestDic and off the queue when TryRequest returns.
            Request(reqInfo);

            return true;
        }

        /// <summary>
        /// リクエスト
        /// </summary>
        private async Task Request(RequestInfo reqInfo)
        {
            string binaryCode = reqInfo.binaryCode;
            // Dictionary.Add throws on a duplicate key, so this relies on ThumbnailRequest having
            // routed repeat codes to the existing entry.
            requestDic.Add(binaryCode, reqInfo);
            requestInfoList.Remove(reqInfo);

            // テクスチャ取得
            Texture2D tex = Delta.Network.WebRequest.ThumbnailDownloadContainer.GetResponse(await Post<byte[]>(reqInfo));

            if (tex != null)
            {
                // The sprite covers the whole texture, with its pivot at the bottom-left corner.
                Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);

                // サムネイル情報登録
                var info = new ThumbnailInfo { binaryCode = binaryCode, sprite = sp, refCount = 0, lastRefTime = GameTimeManager.Instance.GetGameUnixTime() };
                thumbnailList.Add(binaryCode, info);

                // 参照中のImageにバインド
                if (reqInfo.imageList.Count > 0)
                {
                    foreach (var image in reqInfo.imageList)
                    {
                        // Each bound Image raises refCount by one, so three waiting Images leave
                        // the new entry at refCount 3.
                        SetImageByReferenceCache(binaryCode, image);
                    }
                }

                // 参照されていない対象から削除
                if (thumbnailList.Count > thumbnailMax)
                {
                    // Evicts at most one entry per download: the unreferenced entry with the
                    // oldest lastRefTime. If every entry is referenced, the cache stays above
                    // thumbnailMax. For example, at 101 entries with thumbnailMax 100, one entry
                    // with refCount 0 is removed.
                    List<ThumbnailInfo> sortList = new List<ThumbnailInfo>();

                    foreach (var element in thumbnailList)
                    {
                        if (element.Value.refCount == 0)
                        {
                            sortList.Add(element.Value);
                        }
                    }

                    if (sortList.Count > 0)
                    {
                        sortList.Sort(SortCandidate);
                        UnloadCache(sortList[0].binaryCode);
                    }
                }
            }
            else
            {
                // Nothing is cached, so a later StartRequest for this code downloads it again.
                Debug.LogWarningFormat("[ThumbnailManager] no image binaryCode:{0}", binaryCode);
            }

            // リクエスト中情報の除去
            requestDic.Remove(binaryCode);

            // 待機中のサムネイルがあったら、とりあえずバインドされているものを開始。
            // 次のリクエストが開始したら外したいものが間にあるかもしれないので
            if (requestInfoList.Count > 0)
            {
                // Keeps the queue moving, since no other code path starts waiting requests except
                // RemoveReference.
                TryRequest(requestInfoList[0]);
            }
        }

        /// <summary>
        /// 時間選別
        /// </summary>
        private int SortCandidate(ThumbnailInfo info1, ThumbnailInfo info2)
        {
            // Sorts in ascending lastRefTime order, so the least recently bound entry comes first.
            long sortNum = info1.lastRefTime - info2.lastRefTime;
            if (sortNum > 0) return 1;
            if (sortNum < 0) return -1;

            // ハッシュの並びに補正無しの昇順とする
            // 文字列の大小判定で判定する。同じ作成時刻になる場合がるためこれで合わせる
            return info1.binaryCode.CompareTo(info2.binaryCode);
        }

        /// <summary>
        /// 画像取得リクエスト
        /// </summary>
        private async Task<byte[]> Post<Bytes>(RequestInfo reqInfo)
        {
            string url = Delta.Network.WebRequest.WebRequestManager.URL + "thumbnail/download";
            // For example, categoryId 1 and code "avt9" give URL + "thumbnail/download/1/avt9".
            // The code is inserted without escaping.
            string regEx = url + "/" + reqInfo.categoryId.ToString() + "/" + reqInfo.binaryCode;

            var req = UnityWebRequest.Get(regEx);
            // Stored before sending, so an abort can reach a transfer that is still running.
            reqInfo.request = req;

            return await ProcessRequest<Bytes>(req);
        }

        private async Task<byte[]> ProcessRequest<Bytes>(UnityWebRequest req)
        {
            // 単純なGETで送る
            var b = await ExecuteRequestToGetTask(req);

            // http系エラー
            if (req.isHttpError)
            {
                // Only HTTP status errors become null here; any other failure passes on whatever
                // the download handler holds.
                Debug.LogErrorFormat("[ThumbnailManager] HttpError:{0}", req.responseCode);
                return null;
            }

            return b;
        }

        // 実行し、結果を返すTaskを返す
        private async Task<byte[]> ExecuteRequestToGetTask(UnityWebRequest req)
        {
            // A TaskCompletionSource turns the AsyncOperation's completed event into something
            // that can be awaited.
            var op = req.SendWebRequest();
            var tcs = new TaskCompletionSource<byte[]>();

            // 結果が出たらSetResultで結果（バイナリデータ）を渡す
            op.completed += (e) =>
            {
                // Completes with the raw downloaded bytes; decoding them is left to
                // ThumbnailDownloadContainer.GetResponse.
                tcs.SetResult(req.downloadHandler.data);
            };

            return await tcs.Task;
        }

        /// <summary>
        /// すでにキャッシュしてある参照済みのスプライトを使用
        /// </summary>
        private bool SetImageByReferenceCache(string binaryCode, Image image)
        {
            if (!thumbnailList.ContainsKey(binaryCode))
            {
                return false;
            }

            var info = thumbnailList[binaryCode];
            image.sprite = info.sprite;
            // Each binding counts as a reference and refreshes lastRefTime, which keeps recently
            // used sprites out of eviction.
            info.refCount++;
            info.lastRefTime = GameTimeManager.Instance.GetGameUnixTime();

            return true;
        }
    }
}
