/*
 * Singleton component that holds debug output settings, an optional DebugCanvas prefab and a list
 * of timed messages.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Delta.Device;
using Delta.Core.Utility;


namespace Delta.Core.Test{
    public class DebugOutText : SingletonMonoBehaviour<DebugOutText>{
        [SerializeField]bool outlog;
        [SerializeField]DebugCanvas outFieldPrefab;
        DebugCanvas outField;

        string oldStr = "abc";

        void Start(){
            SetDebugOutText(false);
        }

        void Update(){
        }

        public void SetDebugOutText(bool f){
        }

        public bool SetText(string text,int time = 120){
            return false;
        }
        List<Message> message = new List<Message>();

        class Message{
            int id;
            public string text;
            public int time;
            public int timer;

            /// <summary>
            /// textId defaults to -1. The timer is not reset here, so a reused message keeps its
            /// current count.
            /// </summary>
            public void SetText(string str,int textId = -1,int setTime = 120){
                this.text = str;
                this.id = textId;
                this.time = setTime;
            }

            /// <summary>
            /// Counts one tick per call and returns -1 once the counter exceeds time, resetting it
            /// to 0. With the default time of 120, the 121st call returns -1 and the cycle starts
            /// again; every other call returns 0.
            /// </summary>
            public int Update(){
                timer++;
                if(time < timer){
                    timer = 0;
                    return -1;
                }
                return 0;
            }
        }
    }
}
