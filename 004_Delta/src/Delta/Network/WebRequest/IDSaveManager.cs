/*
 * Tracks whether a keyed dictionary has changed since it was last saved or loaded, by comparing
 * two timestamps. Remove and the base JsonToDicsionary stamp date_ with the current time.
 * SynchroSaveLoadDate copies date_ into saveDate_, and IsModifiedData reports true only while
 * date_ is later than saveDate_.
 */
using System;
using System.Collections.Generic;

namespace Delta.Network.WebRequest
{
    public class IDSaveManager<KeyObject,ValueObject> where ValueObject : class
    {
        protected Dictionary<KeyObject, ValueObject> dictionary_ = new Dictionary<KeyObject, ValueObject>();
        protected DateTime date_ = DateTime.Now;
        protected DateTime saveDate_ = DateTime.Now;

        bool saveFlag_ = false;
        public bool SaveFlag { set => saveFlag_ = value; get => saveFlag_; }


        public virtual string DictionaryToJson()
        {
            return "";
        }

        /// <summary>
        /// Subclasses that override this and call the base implementation get date_ stamped, which
        /// marks the data as changed relative to saveDate_.
        /// </summary>
        public virtual void JsonToDicsionary(string json)
        {
            date_ = DateTime.Now;
        }

        public DateTime GetDate()
        {
            return date_;
        }

        public int GetDictionaryCount()
        {
            return dictionary_.Count;
        }

         public void Remove(KeyObject binaryId)
        {
            dictionary_.Remove(binaryId);
            date_ = DateTime.Now;
        }

        public void SynchroSaveLoadDate()
        {
            saveDate_ = date_;
        }

        public bool IsModifiedData()
        {
            // Example: a sync at 10:00:00 followed by a Remove at 10:00:05 gives true until the
            // next SynchroSaveLoadDate.
            return date_ > saveDate_ ? true : false;
        }
        
    }


}
