/*
 * Turns EventSystem pointer callbacks into press, long-press, release, click, drag, scroll, enter
 * and exit notifications, delivered through assignable delegate properties. A state machine in
 * eventPhase ties OnPointerDown, Update and OnPointerUp together. Pointer down stores the event
 * data and starts timing. Update adds frame time and fires the long press once LongPressTime is
 * reached. Pointer up fires a short press if the hold was brief, or a release after a long press.
 * Starting a drag cancels a pending press, and each drag step is also reported as a scroll with
 * its delta negated.
 */
using UnityEngine.EventSystems;

namespace Delta.Ui.Common
{
	public class UiColliderEventTrigger : UiColliderBase, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IScrollHandler
	{
        //イベント発火状況
        private enum EventPhase
        {
            /// <summary>
            /// No press is being tracked, and Update returns at once.
            /// </summary>
            None,
            /// <summary>
            /// Pointer down was seen and the hold timer is running.
            /// </summary>
            Press,
            /// <summary>
            /// The long press has already fired and mNowData is cleared; the state stays here until
            /// pointer up.
            /// </summary>
            LongPress,
        }

		/// <summary>
		/// Default in seconds: a release with pressedTime at or under ClickPressTime counts as a
		/// short press.
		/// </summary>
		private const float CLICK_PRESS_TIME = 0.2f;
		
		/// <summary>
		/// Default in seconds that a press must be held before the long-press event fires.
		/// </summary>
		private const float LONG_PRESS_TIME = 1.0f;
		
		
		/// <summary>
		/// 押下判定を格納するイベントのdelegateです。
		/// </summary>
		public delegate void OnPointerEvent( PointerEventData data );
		
		/// <summary>
		/// 短押しで発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnPressEvent { get; set; }
		
		/// <summary>
		/// 長押しで発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnLongPressEvent { get; set; }
		
		/// <summary>
		/// 指を離したとき発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnReleaseEvent { get; set; }
		
		/// <summary>
		/// スクロールで発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnScrollEvent { get; set; }
		
		/// <summary>
		/// ドラッグを開始したときに発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnBeginDragEvent { get; set; }
		
		/// <summary>
		/// ドラッグしているときに発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnDragEvent { get; set; }
		
		/// <summary>
		/// ドラッグを終了したときに発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnEndDragEvent { get; set; }
		
		/// <summary>
		/// 指をオブジェクトに合わせたときに発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnEnterEvent { get; set; }
		
		/// <summary>
		/// 指をオブジェクトから離したときに発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnExitEvent { get; set; }
		
		/// <summary>
		/// 短押しで発行されるイベントのとどの位の長さで判定するかの値を取得・設定します。
		/// </summary>
		public float ClickPressTime { get; set; } = CLICK_PRESS_TIME;
		
		/// <summary>
		/// 長押しで発行されるイベントのとどの位の長さで判定するかの値を取得・設定します。
		/// </summary>
		public float LongPressTime { get; set; } = LONG_PRESS_TIME;
        
		/// <summary>
		/// クリック発行されるイベントハンドラです。
		/// </summary>
		public OnPointerEvent OnClickEvent { get; set; }

        //イベント発火状況
        private EventPhase eventPhase;

        //押下された時間
        private float pressedTime;

        //現在押されてるデータ
        private PointerEventData mNowData;
        
		/// <summary>
		/// State is reset only after the base initialisation succeeds. A false result from the base
		/// is passed straight back with the state left untouched.
		/// </summary>
		public override bool Initialize()
		{
			if (!base.Initialize())
				return false;
            
			this.eventPhase = EventPhase.None;
			this.pressedTime = 0f;
            
			return true;
		}

        //----------------------------------------------------------------------
        //    ポインタ
        //--------------------------------------------------------------------*/

        public void OnPointerUp( PointerEventData eventData )
        {
            // With the defaults, a release after 0.15 s gives 0.15 ≤ 0.2 and raises OnPress. A
            // release after 0.5 s raises nothing, because between 0.2 s and 1.0 s neither the
            // press nor the long press applies.
            switch ( this.eventPhase )
            {
                case EventPhase.Press:
                    {
                        if ( this.pressedTime <= ClickPressTime )
                        {
                            //< クリック
                            OnPress( this.mNowData );
                        }
                    }
                    break;
                // The release after a long press fires OnRelease with the release event data,
                // since Update already cleared mNowData.
                case EventPhase.LongPress:
                    {
                        OnRelease( eventData );
                    }
                    break;
            }

            // The reset runs for every phase, so a pointer up with no recorded press simply clears
            // the state.
            this.mNowData      = null;
            this.pressedTime   = 0f;
            this.eventPhase    = EventPhase.None;
        }

        public void OnPointerDown( PointerEventData eventData )
        {
            // 既に押されてないか
            if ( this.eventPhase == EventPhase.Press || this.eventPhase == EventPhase.LongPress)
                return;

            // データを置いておく
            this.mNowData = eventData;
            
            // The timer restarts at zero; Update adds deltaTime to it only while the phase is
            // Press.
            this.pressedTime  = 0;
            this.eventPhase     = EventPhase.Press;
        }
		
		private void Update()
		{
            switch ( this.eventPhase )
            {
                case EventPhase.None:
                    return;

                case EventPhase.Press:
                    {
                        // The hold time is a sum of frame times, so the long press fires on the
                        // first frame where the total reaches LongPressTime. At 60 fps that is
                        // after about 60 frames.
                        this.pressedTime += UnityEngine.Time.deltaTime;

                        if ( this.pressedTime >= LongPressTime )
                        {
                            // This fires once per press, because the phase switches to LongPress
                            // right after it. Clearing mNowData keeps OnPointerUp from also
                            // raising OnPress.
                            OnLongPress( this.mNowData );

                            this.mNowData      = null;
                            this.eventPhase    = EventPhase.LongPress;
                        }
                    }
                    break;
                case EventPhase.LongPress:
                    return;
            }
        }



        private void OnPress(PointerEventData data)
        {
            OnPressEvent?.Invoke(data);
        }
        private void OnLongPress(PointerEventData data)
        {
            OnLongPressEvent?.Invoke(data);
        }
        public void OnRelease(PointerEventData data)
        {
            OnReleaseEvent?.Invoke(data);
        }
        /// <summary>
        /// This comes from the EventSystem click callback and does not depend on eventPhase, so a
        /// short tap can raise both OnClickEvent and OnPressEvent.
        /// </summary>
        public void OnPointerClick(PointerEventData data)
        {
            OnClickEvent?.Invoke(data);
        }
        public void OnScroll(PointerEventData data)
        {
            OnScrollEvent?.Invoke(data);
        }
        public void OnBeginDrag( PointerEventData eventData )
        {
            // ドラッグ時に押下判定をなくす
            if ( this.eventPhase == EventPhase.Press)
            {
                // A drag that starts before LongPressTime therefore produces neither a press nor a
                // long press. A drag that starts after a long press leaves the LongPress phase in
                // place, so pointer up still raises the release.
                this.mNowData      = null;
                this.pressedTime   = 0f;
                this.eventPhase    = EventPhase.None;
            }

            OnBeginDragEvent?.Invoke(eventData);
        }
        public void OnDrag(PointerEventData eventData)
        {
            OnDragEvent?.Invoke(eventData);
            // This changes the shared eventData: scrollDelta is overwritten with the negated drag
            // delta, so a delta of (0,5) reaches OnScrollEvent as (0,-5). OnDragEvent runs first
            // and sees the original scrollDelta.
            eventData.scrollDelta = -eventData.delta;
            OnScrollEvent?.Invoke(eventData);
        }
		public void OnEndDrag( PointerEventData eventData )
        {
			OnEndDragEvent?.Invoke(eventData);
		}
		public override void OnPointerEnter( PointerEventData eventData )
        {
			// The base handling runs before the delegate, both here and in OnPointerExit.
			base.OnPointerEnter(eventData);
			OnEnterEvent?.Invoke( eventData );
		}
		public override void OnPointerExit( PointerEventData eventData )
        {
			base.OnPointerExit(eventData);
			OnExitEvent?.Invoke( eventData );
		}
		
	}
}
