/*
 * Drives the on-screen controls of a 3D model viewer: buttons, toggles, a zoom slider, and rotate
 * and move marks that fade in and out. Awake publishes the component through the static instance
 * and forwards slider changes to the single callback set by ZoomValueChanged. Start fills the
 * labels and help texts from LocalizeTextManager and creates a ClickBlockerWorld object from
 * Resources. OnDestroy destroys that object and clears instance.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System.Collections;
using UnityEngine;
using Valve.VR;

namespace Delta.Ui.Common
{
    public class Ui3DView : MonoBehaviour
    {
      public UiColliderCallbacker button1;
      public UiColliderCallbacker button2;
      public UiColliderToggleCallbacker toggle1;
      public UiColliderToggleCallbacker toggle2;
      public UiColliderToggleCallbacker toggle3;
      public UiColliderSlider slider;
      public GameObject rotMark;
      public GameObject moveMark;
      public GameObject infoPC;
      public GameObject infoMobile;
      public UnityEngine.UI.Text[] infoText;
      UnityEngine.UI.Slider slider_raw;
      /// <summary>
      /// Set in Awake and cleared in OnDestroy, so it is null before Awake and after destruction.
      /// </summary>
      public static Ui3DView instance;
      UnityEngine.Events.UnityAction<float> change;

      // クリック判定をブロックするオブジェクト
      GameObject clickBlockerWorld_;

      void Awake()
      {
        instance = this;
        slider_raw = slider.GetComponent<UnityEngine.UI.Slider>();
        // The listener reads change at call time, so a callback set later through ZoomValueChanged
        // still receives values.
        slider_raw.onValueChanged.AddListener(f =>
        {
          change?.Invoke(f);
        });
        infoPC.SetActive(true);
      }

      void Start()
      {
        button1.gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = Singleton<LocalizeTextManager>.Instance.GetUIText("text_ui_3dview_button_close_text");
        button2.gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = Singleton<LocalizeTextManager>.Instance.GetUIText("text_ui_3dview_button_reset_text");

        // The keys come in pairs: mouse left with rotate, mouse right with move, one finger with
        // rotate, and two fingers with move. infoText is filled by index, so it must have no more
        // than eight entries.
        string[] infos = { 
          "text_ui_3dview_info_mouse_left_text", 
          "text_ui_3dview_info_rotate_model_text", 
          "text_ui_3dview_info_mouse_right_text",
          "text_ui_3dview_info_move_model_text",
          "text_ui_3dview_info_swipe_one_finger_text", 
          "text_ui_3dview_info_rotate_model_text",
          "text_ui_3dview_info_swipe_two_finger_text", 
          "text_ui_3dview_info_move_model_text"
        };

        for(int i=0; i<infoText.Length; ++i)
        {
          infoText[i].text = Singleton<LocalizeTextManager>.Instance.GetUIText(infos[i]);
        }

        // クリック判定をブロックするオブジェクトを生成
        var clickBlocker = Resources.Load<GameObject>("Prefab/Utility/ClickBlockerWorld");
        if( clickBlocker != null )
        {
          clickBlockerWorld_ = Instantiate( clickBlocker );
        }
      }

      /// <summary>
      /// Setting Slider.value raises onValueChanged when the value differs, so the zoom callback
      /// fires here as well.
      /// </summary>
      public void setZoomValue( float value )
	  {
         slider_raw.value = value;
	  }

	  public float getZoomValue()
	  {
        return slider_raw.value;
	  }

      /// <summary>
      /// Holds only one callback, and a new call replaces the previous one.
      /// </summary>
      public void ZoomValueChanged( UnityEngine.Events.UnityAction<float> _change )
      {
        change = _change;
      }

      /// <summary>
      /// A running fade is not stopped before a new one starts, so calling On and Off close
      /// together leaves two coroutines writing the same mark's alpha.
      /// </summary>
      public void RotOn()
      {
        StartCoroutine( fadeIn( rotMark ) );
      }

      public void RotOff()
      {
        StartCoroutine( fadeOut( rotMark ) );
      }

      public void MoveOn()
      {
        StartCoroutine( fadeIn( moveMark ) );
      }

      public void MoveOff()
      {
        StartCoroutine( fadeOut( moveMark ) );
      }

      public IEnumerator fadeIn( GameObject obj )
      {
        float value = 0f;
        while( value < 1f )
        {
          setAlpha( obj, value );
          // Alpha rises at 4 per second, so a fade lasts about a quarter second. At 60 fps each
          // frame adds about 0.067, giving about 15 steps before alpha is pinned to 1.
          value += Time.deltaTime * 4f;
          yield return null;
        }

        setAlpha( obj, 1f );
      }

      public IEnumerator fadeOut( GameObject obj )
      {
        float value = 1f;
        while( value > 0f )
        {
          setAlpha( obj, value );
          value -= Time.deltaTime * 4f;
          yield return null;
        }
        setAlpha( obj, 0f );
      }

      /// <summary>
      /// The object needs a CanvasGroup; without one, GetComponent returns null and the assignment
      /// throws.
      /// </summary>
      public void setAlpha( GameObject obj, float a )
      {
        obj.GetComponent<CanvasGroup>().alpha = a;
      }

      void OnDestroy()
      {
        instance = null;

        if( clickBlockerWorld_ != null )
        {
          Destroy( clickBlockerWorld_ );
        }        
      }

    }
}
