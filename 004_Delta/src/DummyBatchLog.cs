/*
 * Collects send statistics and prints a summary to the console about once a second. Senders call
 * AddRecord, and records are grouped by offset. Update counts frames. Once a second of real time
 * has passed, it prints the frame count, total bytes and record count, then one line per offset,
 * and clears the records for the next window.
 */
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using System.Linq;

public class DummyBatchLog : SingletonMonoBehaviour<DummyBatchLog>
{
    int fpscounter = 0;
    int FPS = 0;
    float lastFPStime = 0; 

    class Record
    {
        public int Offset;
        public int Len;
        public ulong EntityID;
    }

    public void AddRecord(ulong entityID, int offset, int len)
    {
        if(!record.ContainsKey(offset)) {
            record.Add(offset, new List<Record> ());
        }
        record[offset].Add (new Record{EntityID=entityID, Offset=offset, Len=len});
    }
    

    void Update() {
        fpscounter++;
        var t_now =  Time.realtimeSinceStartup;
        if(t_now-lastFPStime >= 1.0f ) {
            FPS = fpscounter;
            fpscounter = 0;
            lastFPStime = t_now;
            System.Console.WriteLine ("FPS: "+ FPS +" s: "+ record.Sum ((o) => o.Value.Sum ( r => r.Len)).ToString ()+" c: "+ record.Sum ((o) => o.Value.Count).ToString ());
            foreach (var item in record) {
                var sum = item.Value.Sum ( r => r.Len);
                var cnt = item.Value.Select (r => r.EntityID).Distinct ().Count ();
                // Each group holds at least one record, so cnt is at least 1, and both per-entity
                // figures use integer division. For example, 3 records totalling 100 bytes from 2
                // entities print "per: 50 c: 1".
                System.Console.WriteLine( item.Key+": "+ sum.ToString()+" c: "+item.Value.Count+" per: "+(sum/cnt)+" c: "+(item.Value.Count/cnt));
            }
            record.Clear ();
        }
    }

    Dictionary<int, List<Record> > record = new Dictionary<int, List<Record> >();
}
