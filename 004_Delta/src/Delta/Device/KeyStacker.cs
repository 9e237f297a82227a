/*
 * Keeps unique string keys in a list. Add skips duplicates, Remove ignores keys that are absent,
 * and IsZero reports when the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Device
{
    public class KeyStacker
    {
        List<string> keys_ = new List<string>();

        public void Clear()
        {
            keys_.Clear();
        }

        public bool Contains(string key)
        {
            return keys_.Contains(key);
        }

        public void Add(string key)
        {
            if (keys_.Contains(key) == false)
            {
                keys_.Add(key);
            }
        }

        public void Remove(string key)
        {
            if (keys_.Contains(key) == true)
            {
                keys_.Remove(key);
            }
        }

        public bool IsZero()
        {
            return keys_.Count == 0;
        }
    }
}
