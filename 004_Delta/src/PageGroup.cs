/*
 * Keeps pages under key names and opens and closes them through coroutines. A static log list,
 * shared by every group, records where Back should return. Awake registers the Inspector pages,
 * all hidden, and finds the nearest parent group and page above this object. Opening closes the
 * current page unless stacking is asked for, then activates and enters the target, and that group
 * becomes the one Back acts on. Closing first closes child groups, then lets the current page
 * leave and hides it, and picks the page with the highest sibling index as the new current.
 */
using System.Collections;

using Delta.Ui;
using Delta.Ui.Common;
using SystemObject = System.Object;

using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// ページを含んでいるグルーピングを行うクラスです
/// </summary>
public class PageGroup : MonoBehaviour
{
    /// <summary>
    /// 最後に開いたグループ(戻る用)
    /// </summary>
    private static PageGroup endGroup = null;

    /// <summary>
    /// Open adds entries, BackEntity takes them from the end, and ClearLog and Clear empty the
    /// whole list for every group.
    /// </summary>
    public static List<Log> logs = new List<Log>();

    /// <summary>
    /// ログクラス
    /// </summary>
    public class Log
    {
        public string name = null;
        public PageGroup pageGroup = null;
        /// <summary>
        /// Given back to OpenCoroutine and from there to PageBase.Enter, where a non-empty array
        /// triggers BackFunction.
        /// </summary>
        public SystemObject[] param = null;

        /// <summary>
        /// ログデータを生成
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="pageGroup"></param>
        public Log(string keyName, PageGroup pageGroup, params SystemObject[] param)
        {
            name = keyName;
            this.pageGroup = pageGroup;
            this.param = param;
        }
    }

    /// <summary>
    /// ページとキー名の紐づける
    /// </summary>
    private Dictionary<string, PageBase> pages = new Dictionary<string, PageBase>();

    /// <summary> 親のページグループ </summary>
    private PageGroup parentGroup = null;

    /// <summary> 親のページ </summary>
    private PageBase parentPage = null;

    /// <summary> 現在開いているページ /// </summary>
    private PageBase current = null;

    /// <summary> ページ情報 </summary>
    [SerializeField]
    private Page[] pageSetting = null;

    /// <summary> 
    /// 最初に指定のページを開く
    /// </summary>
    /// <param name="keyName"> 開きたいページの名前 </param>
    /// <param name="isStack"> スタックするか </param>
    /// <param name="log"> スタック管理のために使用 </param>
    public void Open(string keyName, bool isStack = false, Log log = null)
    {
        // Null logs are skipped. Log does not override Equals, so only the same instance counts as
        // a duplicate.
        if (!logs.Contains(log) && log != null)
        {
            logs.Add(log);
        }
        // No parameters are passed here, so Enter receives an empty array and does not call
        // BackFunction.
        StartCoroutine(OpenCoroutine(keyName, isStack));
    }
    /// <summary>
    /// 最初に指定のページを開く
    /// </summary>
    /// <param name="keyName"> 開きたいページの名前 </param>
    /// <param name="path"> プレハブがまだResources内になかったら入れる </param>
    /// <param name="parent"></param>
    /// <param name="isStack"> スタックするか </param>
    /// <param name="log"> スタック管理のために使用 </param>
    public PageBase Open(string keyName, string path, Transform parent, bool isStack, Log log = null)
    {
        PageBase result = null;
        // The first open of a key creates the prefab under parent and registers it hidden, and
        // later opens reuse that instance.
        if (!pages.ContainsKey(keyName))
        {
            result = Instantiate<GameObject>(Resources.Load(path) as GameObject, parent).GetComponent<PageBase>();
            AddPage(keyName, result);
        }
        else
        {
            // Clearing current makes OpenCoroutine skip its close step, so the page that was
            // showing is not closed before this one enters.
            current = null;
            result = GetPage<PageBase>(keyName);
        }

        Open(keyName, isStack, log);
        return result;
    }
    /// <summary> 
    /// 現在開いているページを閉じる
    /// </summary>
    /// <param name="onClose"> ページを閉じた時に呼ばれるデリゲート </param>
    public void Close(Action onClose)
    {
        StartCoroutine(CloseCoroutine(onClose));
    }

    /// <summary>
    /// 現在開かれているページを戻る
    /// </summary>
    /// <param name="onClose"></param>
    public static void Back(Action onClose)
    {
        // Does nothing until some group has run OpenCoroutine, because endGroup is the last group
        // that did.
        endGroup?.BackEntity(onClose);
    }
    private void BackEntity(Action onClose)
    {
        // When logs exist, this group's current page closes first, and only then is the latest
        // entry reopened and removed. With no logs, the whole menu closes instead.
        if (logs.Count > 0)
        {
            Close(() =>
            {
                Log l = logs.Last();
                if (l != null)
                {
                    // The coroutine is started on this component even when the entry belongs to
                    // another group, so it runs only while this object stays active.
                    StartCoroutine(BackOpenCroutine(l.pageGroup, l.name, l.param));
                    logs.Remove(l);
                }

                if (onClose != null)
                {
                    onClose();
                }
            });
        }
        else
        {
            MenuInstance.Instance.CloseMenu(null);
        }
    }

    /// <summary> ページグループに追加したいページを追加する </summary>
    /// <param name="keyName">アドレス</param>
    /// <param name="page">追加したいページ</param>
    public void AddPage(string keyName, PageBase page)
    {
        page.keyName = keyName;
        page.BelongGroup = this;
        // The indexer replaces any page already stored under this key and leaves the old object in
        // place.
        pages[keyName] = page;
        // Pages start hidden; OpenCoroutine activates them when they are opened.
        page.gameObject.SetActive(false);
    }

    /// <summary> ページグループから指定したページを削除する </summary>
    /// <param name="keyName">削除したいページ</param>
    public void RemovePage(string keyName)
    {
        pages.Remove(keyName);
    }

    /// <summary>
    /// ページグループで管理しているページを取得するための関数
    /// </summary>
    /// <typeparam name="T"> 指定したページの型。 指定しなかったら PageBase を返す </typeparam>
    /// <param name="keyName"> 取得したいページの Address </param>
    /// <returns> 指定したページが登録されていたらそのページを、
    /// 登録されていなかったら NULL を返す </returns>
    public T GetPage<T>(string keyName) where T : PageBase
    {
        PageBase result;
        // Null comes back both for an unknown key and for a page that is not of type T.
        return pages.TryGetValue(keyName, out result) ? result as T : default(T);
    }

    /// <summary> 現在開かれているページを取得する </summary>
    /// <returns> 現在開かれているページ </returns>
    public PageBase GetCurrent()
    {
        return current;
    }

    /// <summary>
    /// ページがあるかの確認
    /// </summary>
    /// <returns>あるかの確認</returns>
    public bool IsExistsPage()
    {
        return pages.Count > 0;
    }

    /// <summary>
    /// ログを全て削除する
    /// </summary>
    public static void ClearLog()
    {
        logs.Clear();
    }
    public bool IsExistsLog()
    {
        return logs.Count > 0 ? true : false;
    }

    // PageGroup全て削除
    public void Clear()
    {
        foreach (var value in pages)
        {
            // Destroys every page object and also empties the static log list, which affects Back
            // for all groups.
            Destroy(value.Value.gameObject);
        }
        logs.Clear();
        pages.Clear();
        current = null;
    }

    // PageGroupクラスに登録.
    public void PageSet()
    {
        foreach (var page in pageSetting)
        {
            AddPage(page.name, page.page);
            // When the loop ends, current is the page of the last entry, so a later Close has a
            // page to act on.
            current = page.page;
        }
    }

    /// <summary>
    /// ページの内容を構成するための関数
    /// </summary>
    public void Awake()
    {
        PageSet();

        if (transform.parent)
        {
            // The search starts at the parent so this object's own PageGroup is not found.
            // GetComponentInParent checks that parent first, then its ancestors.
            parentGroup = gameObject.transform.parent.GetComponentInParent<PageGroup>();
            parentPage = gameObject.transform.parent.GetComponentInParent<PageBase>();
        }
    }

    /// <summary>
    /// 指定のページを開く処理
    /// </summary>
    /// <param name="keyName"> 指定のページ </param>
    /// <returns></returns>
    protected IEnumerator OpenCoroutine(string keyName, bool isStack, params SystemObject[] param)
    {
        // A non-stacking open waits until the current page has closed. A stacking open leaves it
        // active underneath.
        if (!isStack && current != null)
        {
            yield return StartCoroutine(CloseCoroutine(null));
        }

        // Set before the lookup, so even a failed open makes this group the target of Back.
        endGroup = this;
        // TryGetValue writes current directly, so an unknown key leaves current null.
        if (pages.TryGetValue(keyName, out current))
        {
            if (!current.gameObject.activeSelf)
            {
                current.gameObject.SetActive(true);
            }
            yield return StartCoroutine(current.Enter(param));
        }
        else
        {
            Debug.LogError("[PageGroup]" + name + " ERROR OpenCroutine -> current null");
        }
    }

    /// <summary>
    /// 現在開いているページを閉じるコルーチン
    /// </summary>
    /// <param name="onClose"> ページを閉じた時に行いたい処理 </param>
    /// <returns></returns>
    protected IEnumerator CloseCoroutine(Action onClose)
    {
        // Without a current page, an error is logged and onClose is never called.
        if (!current)
        {
            Debug.LogError("[PageGroup]" + name + " ERROR CloseCroutine -> current null");
            yield break;
        }
        // Child groups finish closing before this group's own page leaves.
        yield return StartCoroutine(ChildGroupClose());

        // current is checked again because it can change during the yields above.
        if (current)
        {
            yield return StartCoroutine(current.Leave());
        }
        if (current)
        {
            current.gameObject.SetActive(false);
            current = null;

            if (pages.Count > 0)
            {

                // The candidate starts as the last value in dictionary order and is replaced only
                // by a page with a strictly higher sibling index. For example, indices 0, 2 and 1
                // select the page at 2. The page just hidden can be chosen again.
                current = pages.Values.ToList()[pages.Count - 1];
                int siblingIndex = current.transform.GetSiblingIndex();
                foreach (var _page in pages.Values.ToList())
                {
                    if (current != _page)
                    {
                        int _siblingIndex = _page.transform.GetSiblingIndex();
                        if (siblingIndex < _siblingIndex)
                        {
                            siblingIndex = _siblingIndex;
                            current = _page;
                        }
                    }
                }
            }
        }

        onClose?.Invoke();
    } // IEnumerator End

    /// <summary>
    /// ページグループが管理しているページグループを全て閉じるコルーチン。
    /// </summary>
    /// <returns></returns>
    protected IEnumerator ChildGroupClose()
    {
        // GetComponentsInChildren skips inactive objects by default. The filter keeps only groups
        // whose parent is this group, not deeper descendants.
        var child = GetComponentsInChildren<PageGroup>().Where(x => gameObject != x.gameObject && x.parentGroup == this).ToArray();
        if (child != null && child.Length > 0)
        {
            Coroutine[] closeCroutines = new Coroutine[child.Length];
            int closeCroutineNum = 0;
            foreach (PageGroup group in child)
            {
                if (group.parentGroup == this)
                {
                    // All child closes start at once and run in parallel.
                    closeCroutines[closeCroutineNum++] = StartCoroutine(group.CloseCoroutine(null));
                }
            }
            // Waiting on each one in turn means this coroutine ends only after every child has
            // closed.
            foreach (Coroutine closeCroutine in closeCroutines)
            {
                yield return closeCroutine;
            }
        }
    }

    /// <summary>
    /// 戻る時の処理
    /// </summary>
    /// <param name="group"></param>
    /// <param name="keyName"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    protected IEnumerator BackOpenCroutine(PageGroup group, string keyName, params SystemObject[] param)
    {
        // 親が存在するまで連鎖する
        if (group.parentGroup != null || group.parentPage != null)
        {
            // If the parent page is hidden, the parent chain is reopened first, without
            // parameters, and then the target page opens inside it.
            if (!group.parentPage.gameObject.activeSelf)
            {
                yield return StartCoroutine(BackOpenCroutine(group.parentGroup, group.parentPage.keyName));
                yield return StartCoroutine(group.OpenCoroutine(keyName, false, param));
            }
            else
            {
                yield return StartCoroutine(group.OpenCoroutine(keyName, false, param));
            }
        }
        else
        {
            // Groups with no parent just open the page, replacing whatever is current.
            yield return StartCoroutine(group.OpenCoroutine(keyName, false, param));
        }
    }

    /// <summary>
    /// Pairs a key name with a page set in the Inspector. PageSet registers each pair during Awake.
    /// </summary>
    [Serializable]
    public struct Page
    {
        public string name;
        public PageBase page;
    }
}
