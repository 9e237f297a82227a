/*
 * Shows ActionLogger messages as rows in a scroll view. Start subscribes SetLog to the logger's
 * queue event and OnDestroy removes it, both only when an ActionLogger exists. Rows are pooled up
 * to 20; once the pool is full, each new message reuses the oldest row. The view is then pinned to
 * the bottom.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common.Loading
{
public class LoadScreenLogManager : MonoBehaviour
{
    [SerializeField] GameObject loadScreenLogPrefab;
    [SerializeField] GameObject logFrame;
    [SerializeField] ScrollRect scrollRect;

    /// <summary>
    /// Pool cap. Because the count is even, recycled rows keep alternating colours: row 0 moved
    /// after row 19 still follows an odd id.
    /// </summary>
    const int LoadScreenLogMax = 20;

    List<GameObject> loadScreenLogs_ = new List<GameObject>();
    private int requestInitScrollViewCounter_;
    private bool requestInitScrollView_;
    /// <summary>
    /// Setting true pins the scroll view to the bottom for the next two LateUpdate calls; setting
    /// false cancels that.
    /// </summary>
    public bool requestInitScrollView { set
	    {
            requestInitScrollView_ = value;
            requestInitScrollViewCounter_ = requestInitScrollView_ ? 2 : 0;
        } }

    // Start is called before the first frame update
    void Start()
    {
        if (SingletonMonoBehaviour<ActionLogger>.HasInstance)
        {
            ActionLogger.OnLogQueue += SetLog;
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        return;
    }

    void LateUpdate()
    {
        if (requestInitScrollView_ && 0 < requestInitScrollViewCounter_){
            requestInitScrollViewCounter_ --;
            if (requestInitScrollViewCounter_ <= 0)
            {
                requestInitScrollView_ = false;
            }
            // 0 is the bottom of a vertical ScrollRect, where the newest row is placed.
            scrollRect.verticalNormalizedPosition = 0;
        }
        return;
    }

    void OnDestroy()
    {
        if (SingletonMonoBehaviour<ActionLogger>.HasInstance)
        {
            ActionLogger.OnLogQueue -= SetLog;
            return;
        }
    }

    void SetLog(string log)
    {
        var logObject = GetLoadScreenLog().GetComponent<LoadScreenLog>();
        logObject.text.text = log;
        requestInitScrollView = true;
    }

    GameObject GetLoadScreenLog()
    {
        GameObject log;

        if (loadScreenLogs_.Count < LoadScreenLogMax)
        {
            int i = loadScreenLogs_.Count;
            log = Instantiate(loadScreenLogPrefab, scrollRect.content.transform, false);
            log.transform.SetAsLastSibling(); 
            loadScreenLogs_.Add(log);
            // The id is the creation index and is used only to pick the alternating row colour.
            log.GetComponent<LoadScreenLog>().SetId(i);
            return log;
        }
        else
        {
            // With a full pool, the first child (the oldest row shown) is moved to the end and
            // overwritten, keeping its original colour.
            log = scrollRect.content.GetChild(0).gameObject;
            log.transform.SetAsLastSibling();
        }
        return log;
    }
}

}
