/*
 * Moves an emote icon with the pointer during a drag. Pick stores the data and pointer, loads the
 * icon from Resources and shows the object, and Update follows the pointer each frame. Drop hands
 * the data to the callback, then clears the data and pointer and hides the object.
 */
using Delta.Avatar.Emote;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace Delta.Ui {
    public class EmoteDragObject : MonoBehaviour {
        [SerializeField]
        private EmoteData mData;
        [SerializeField]
        private Image mImage;
        private PointerEventData mPointer;
        [SerializeField]
        private Transform mCacheTransform;

        private void Update() {
            if(mPointer != null) {
                mCacheTransform.position = mPointer.position;
            }
        }

        public bool IsPick() {
            return mData != null;
        }

        public void Pick( PointerEventData pointer, EmoteData data ) {
            mData = data;
            mPointer = pointer;
            mCacheTransform.position = pointer.position;
            mImage.sprite = Resources.Load<Sprite>( "emote/" + data.IconName );
            gameObject.SetActive( true );
        }

        public void Drop( Action<EmoteData> drop ) {
            drop( mData );
            mData = null;
            mPointer = null;
            gameObject.SetActive( false );
        }
    }
}
