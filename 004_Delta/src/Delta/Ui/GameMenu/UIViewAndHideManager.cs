/*
 * Hides and restores the registered in-game UI objects when the hide and show buttons are clicked,
 * either by fading them out under a shared panel or by switching them off. When isFade is true,
 * fade-out moves each registered object under fadePanel, hides the name plates and lowers the
 * panel's CanvasGroup alpha; fade-in raises the alpha and puts each object back under its recorded
 * parent at its recorded local position. When isFade is false, fade-out records each object's
 * activeSelf and deactivates it, and fade-in restores those states. The saved lists are matched to
 * hideObjectList by index, so its order must not change while hidden. IsAnimTime and fadeOutTime
 * coordinate the button animator, the pointer events and a 500 ms click guard.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Core.Utility;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ゲーム中UIを非表示にする
    /// </summary>
    public class UIViewAndHideManager : SingletonMonoBehaviour<UIViewAndHideManager>
    {
        /// <summary>
        /// 隠すボタン
        /// </summary>
        [SerializeField]
        UnityEngine.UI.Button buttonOnOff;
        /// <summary>
        /// 表示するボタン
        /// </summary>
        [SerializeField]
        UnityEngine.UI.Button buttonOffOn;
        /// <summary>
        /// 隠すUIのリストへ登録
        /// </summary>
        List<GameObject> hideObjectList = new List<GameObject>();

        /// <summary>
        /// ネームプレートディクショナリー
        /// </summary>
        Dictionary<string, GameObject> namePlateDict = new Dictionary<string, GameObject>();
        /// <summary>
        /// アニメーションスピード
        /// </summary>
        [SerializeField]
        public float fadeSpeed;

        /// <summary>
        /// オンオフボタンのアニメウェイトタイム
        /// </summary>
        [SerializeField]
        public float animWaitTime;

        /// <summary>
        /// フェードアニメーションするGameObject
        /// </summary>
        [SerializeField]
        GameObject fadePanel;

        /// <summary>
        /// フェードフラグ
        /// </summary>
        [SerializeField]
        public bool isFade;

        /// <summary>
        /// フェードアニメション
        /// </summary>
        [SerializeField]
        public CanvasGroup FadePanelAlpha;

        /// <summary>
        /// オンオフボタンのアニメーター
        /// </summary>
        [SerializeField]
        Animator animator;


        /// <summary>
        /// ボタンアニメタイプ
        /// </summary>
        enum AnimType
        {
            Hide_stay,
            Hide,
            In,
            Idle
        }
        /// <summary>
        /// ボタンイベントタイプ
        /// </summary>
        enum ButtonEventType
        {
            /// <summary>
            /// IN raises FadePanelAlpha toward 1 and OUT lowers it toward 0 in startFade.
            /// </summary>
            IN,
            OUT
        }
        /// <summary>
        /// ボタンアニメ名ディクショナリー
        /// </summary>
        private Dictionary<AnimType, string> AnimDic = new Dictionary<AnimType, string>()
        {
            {AnimType.Hide_stay,"hide_stay"},
            {AnimType.Hide,"hide"},
            {AnimType.In,"in"},
            {AnimType.Idle,"idle"},
        };
        /// <summary>
        /// FadePanelの親
        /// </summary>
        List<Transform> objParentList = new List<Transform>();

        /// <summary>
        /// FadePanelの子の座標
        /// </summary>
        List<Vector3> objPositionList = new List<Vector3>();

        /// <summary>
        /// Each hide object's activeSelf, recorded by index at fade-out when isFade is false and
        /// applied back at fade-in.
        /// </summary>
        List<bool> objActiveStateList = new List<bool>();

        /// <summary>
        /// Click guard of 500 ms, measured both from fadeOutTime and from the end of the
        /// animWaitTime wait.
        /// </summary>
        System.TimeSpan dontClickTime = new System.TimeSpan(0, 0, 0, 0, 500);
        /// <summary>
        /// Set when fade-out starts; the fade-in guard and fade-out's own wait loop both measure
        /// from it.
        /// </summary>
        System.DateTime fadeOutTime;

        /// <summary>
        /// Latest startFade coroutine, kept so StopFadeCoroutine can stop it.
        /// </summary>
        private Coroutine fadeCoroutine;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize()
        {
            // Must run before the buttons do anything; each call adds one more listener, so
            // calling it twice would start two coroutines per click.
            buttonOnOff.onClick.AddListener(() =>
            {
                StartCoroutine(onclickIsFadeOut());
            });
            buttonOffOn.onClick.AddListener(() =>
            {
                StartCoroutine(onclickIsFadeIn());
            }
            );
        }

        /// <summary>
        /// 隠れる対象のオブジェクトの追加
        /// </summary>
        /// <param name="_hideObject"></param>
        public void AddHideObject(GameObject _hideObject)
        {
            // Registration order fixes the index that pairs each object with its saved parent,
            // position or active state; an object added while hidden makes hideObjectList longer
            // than the saved lists, and fade-in's index lookup then goes out of range.
            hideObjectList.Add(_hideObject);

        }

        /// <summary>
        /// Fadeパネルを隠れたものを表示できる様にする
        /// </summary>
        /// <returns></returns>
        public IEnumerator onclickIsFadeIn()
        {
            // Time since fade-out started, and animWaitTime truncated to whole seconds (2.7
            // becomes 2).
            System.TimeSpan _currentTimeSpan = System.DateTime.Now - fadeOutTime;
            System.TimeSpan _waitTimeSpan = new System.TimeSpan(0, 0, 0, (int)animWaitTime);
            // Drops the click in the first 500 ms after fade-out starts and in the last 500 ms
            // before its wait ends; with animWaitTime 2, a click 1.6 s in leaves 0.4 s and is
            // dropped, while one 1.2 s in leaves 0.8 s and proceeds. Once the wait has passed the
            // difference is negative and the click goes through.
            if (_currentTimeSpan < dontClickTime || (_waitTimeSpan - _currentTimeSpan < dontClickTime && _waitTimeSpan - _currentTimeSpan > System.TimeSpan.Zero))
            {
                yield break;
            }
            // A true IsAnimTime here means fade-out's wait is still running, so the animator is
            // sent to idle first.
            if (IsAnimTime)
            {
                animator.SetTrigger(AnimDic[AnimType.Idle]);
            }

            IsAnimTime = true;
            buttonOffOn.interactable = false;
            buttonOnOff.interactable = false;
            if (isFade)
            {

                animator.SetTrigger(AnimDic[AnimType.Idle]);
                // Waits until the panel alpha reaches 1 before putting the objects back.
                yield return fadeCoroutine = StartCoroutine(startFade(ButtonEventType.IN));


                IsHide = false;
                foreach (var item in namePlateDict)
                {
                    item.Value.SetActive(true);
                }
                // The saved lists are empty when fade-out ran with isFade false, so nothing is
                // moved then.
                if ((objParentList.Count > 0 && objPositionList.Count > 0))
                {
                    for (int i = 0; i < hideObjectList.Count; i++)
                    {
                        hideObjectList[i].gameObject.transform.parent = null;
                        hideObjectList[i].gameObject.transform.parent = objParentList[i];
                        hideObjectList[i].gameObject.transform.localPosition = objPositionList[i];
                    }
                }
                // Cleared so the next fade-out records fresh entries instead of appending to old
                // ones.
                objParentList.Clear();
                objPositionList.Clear();


            }
            else
            {
                // Objects that were already inactive before the hide stay inactive.
                if (objActiveStateList.Count > 0)
                {

                    for (int i = 0; i < hideObjectList.Count; i++)
                    {
                        hideObjectList[i].SetActive(objActiveStateList[i]);
                    }
                }
                animator.SetTrigger(AnimDic[AnimType.Idle]);
                objActiveStateList.Clear();

            }
            // Both buttons come back only after the restore, so a second click cannot overlap it.
            buttonOnOff.interactable = true;
            buttonOffOn.interactable = true;

            IsAnimTime = false;
        }


        /// <summary>
        /// parentで持っているGameObjectを隠す
        /// </summary>
        /// <returns></returns>
        private IEnumerator onclickIsFadeOut()
        {
            // Set first so name plates registered during the hide start inactive.
            IsHide = true;
            fadeOutTime = System.DateTime.Now;

            buttonOnOff.interactable = false;
            IsAnimTime = true;
            animator.SetTrigger(AnimDic[AnimType.Hide_stay]);

            if (isFade)
            {
                // Clears any pending hide trigger so the button does not play hide before the wait
                // below ends.
                animator.ResetTrigger(AnimDic[AnimType.Hide]);
                for (int i = 0; i < hideObjectList.Count; i++)
                {
                    // Records parent and local position, then moves the object under fadePanel at
                    // the panel's world position so the panel's CanvasGroup fades it with the
                    // rest.
                    objParentList.Add(hideObjectList[i].gameObject.transform.parent);
                    objPositionList.Add(hideObjectList[i].gameObject.transform.localPosition);
                    hideObjectList[i].gameObject.transform.parent = null;
                    hideObjectList[i].gameObject.transform.parent = fadePanel.gameObject.transform;
                    hideObjectList[i].gameObject.transform.position = fadePanel.gameObject.transform.position;
                }

                // Name plates are hidden at once rather than faded, and fade-in shows them
                // again.
                foreach (var item in namePlateDict)
                {
                    item.Value.SetActive(false);
                }

                // Waits until the alpha reaches 0.
                yield return fadeCoroutine = StartCoroutine(startFade(ButtonEventType.OUT));
            }
            else
            {
                foreach (var _hideObject in hideObjectList)
                {
                    objActiveStateList.Add(_hideObject.activeSelf);
                    _hideObject.gameObject.SetActive(false);
                }
            }

            System.TimeSpan waitTimeSpan = new System.TimeSpan(0, 0, 0, (int)animWaitTime);
            // Waits until animWaitTime whole seconds have passed since fadeOutTime, checked each
            // fixed step; if the fade already took longer, the loop is skipped.
            while (System.DateTime.Now - fadeOutTime < waitTimeSpan)
            {
                yield return new WaitForFixedUpdate();
            }
            // The show button stays off until OnPointerEnterEvent turns it on, and buttonOnOff
            // stays off until a fade-in ends.
            buttonOffOn.interactable = false;

            animator.SetTrigger(AnimDic[AnimType.Hide]);

            // Releasing IsAnimTime lets the pointer events drive the animator again.
            IsAnimTime = false;

        }

        /// <summary>
        /// フェード処理用のコルーチン
        /// </summary>
        /// <param name="_type">フェードイン、フェードアウト</param>
        /// <returns></returns>

        IEnumerator startFade(ButtonEventType _type)
        {
            // Each step yields one fixed update before changing alpha by fadeSpeed; with fadeSpeed
            // 0.05 a full fade takes about 20 steps, and fadeSpeed must be positive for either
            // loop to end.
            switch (_type)
            {
                case ButtonEventType.IN:
                    while (FadePanelAlpha.alpha < 1)
                    {
                        yield return new WaitForFixedUpdate();
                        FadePanelAlpha.alpha += fadeSpeed;
                    }
                    break;

                case ButtonEventType.OUT:
                    while (FadePanelAlpha.alpha > 0)
                    {
                        yield return new WaitForFixedUpdate();
                        FadePanelAlpha.alpha -= fadeSpeed;
                    }
                    break;
            }

        }

        /// <summary>
        /// ポインターが重なった時呼ばれる
        /// </summary>
        public void OnPointerEnterEvent()
        {

            // Ignored while a hide or show run holds IsAnimTime.
            if (!IsAnimTime)
            {
                buttonOffOn.interactable = true;
                animator.SetTrigger(AnimDic[AnimType.In]);
            }

        }
        /// <summary>
        /// ポインターが離れたら
        /// </summary>
        public void OnPointerExitEvent()
        {
            if (!IsAnimTime)
            {
                // Plays hide only when layer 0 is in neither the hide nor the idle state, and
                // turns the show button off with it.
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName(AnimDic[AnimType.Hide]))
                {
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName(AnimDic[AnimType.Idle]))
                    {
                        buttonOffOn.interactable = false;
                        animator.SetTrigger(AnimDic[AnimType.Hide]);
                    }
                }
            }

        }
        /// <summary>
        /// IsHide is set by fade-out and read by AddNamePlateDict and RefreshUI; IsAnimTime is true
        /// while a hide or show run is in progress and gates the pointer events.
        /// </summary>
        public bool IsHide = false;
        public bool IsAnimTime = false;

        /// <summary>
        /// ネームプレートの登録
        /// 非表示中なら表示しない
        /// </summary>
        /// <param name="_uuid"></param>
        /// <param name="_namePlate"></param>
        public void AddNamePlateDict(string _uuid, GameObject _namePlate)
        {
            // Dictionary.Add throws on a uuid that is already registered, so callers can check
            // with SearchNamePlateDict first.
            namePlateDict.Add(_uuid, _namePlate);
            if (IsHide)
            {
                _namePlate.SetActive(false);
            }
        }

        /// <summary>
        /// ネームプレートの登録
        /// </summary>
        /// <param name="_uuid"></param>
        public void DeleteNamePlateDict(string _uuid)
        {
            // Removing an unknown uuid does nothing.
            namePlateDict.Remove(_uuid);
        }


        /// <summary>
        /// ネームプレートを検索して存在フラグを取る
        /// </summary>
        /// <param name="_uuid"></param>
        public Boolean SearchNamePlateDict(string _uuid)
        {
            return namePlateDict.ContainsKey(_uuid);
        }


        /// <summary>
        /// フェードしてるコルーチンを止める
        /// </summary>
        public void StopFadeCoroutine()
        {
            // Stops only the startFade coroutine; nothing happens if no fade has run.
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }
        }

        public IEnumerator RefreshUI()
        {

            // Shows the hidden UI first and waits for that run to finish.
            if (IsHide)
            {
                yield return StartCoroutine(onclickIsFadeIn());
            }
            // Unless layer 0 is already idle, the In and Idle triggers are both set to bring the
            // button back to idle.
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName(AnimDic[AnimType.Idle]))
            {
                animator.SetTrigger(AnimDic[AnimType.In]);
                animator.SetTrigger(AnimDic[AnimType.Idle]);
            }

            // Drops all name plates and saved state, while hideObjectList is kept.
            namePlateDict.Clear();
            objParentList.Clear();
            objPositionList.Clear();
            objActiveStateList.Clear();
        }

    }
}
