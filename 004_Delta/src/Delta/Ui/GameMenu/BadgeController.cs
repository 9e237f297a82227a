/*
 * A tree of unread counters: each badge holds its own unread ids in keys, Count adds up the keys
 * of every descendant, and Update shows that total and hides the Text's parent when it is zero.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// An unread badge: the keys (message ids) not read yet, its own and its children's, shown as a
    /// number on a Text whose parent is visible only while something is unread.
    /// </summary>
    public class BadgeController
    {
        public enum DisplyType
        {
            Number,
        }

        public DisplyType displyType;
        public string key;
        public Text text;
        public List<string> keys = new List<string>();
        public List<BadgeController> childBadgeControllers = new List<BadgeController>();

        public BadgeController(DisplyType displyType, string key, Text text)
        {
            this.displyType = displyType;
            this.key = key;
            this.text = text;
        }

        public int Count
        {
            get
            {
                int count = keys.Count;
                foreach (var child in childBadgeControllers)
                {
                    // The count is recursive: a badge with 2 keys and one child holding 3 reports
                    // 5.
                    count += child.Count;
                }
                return count;
            }
        }

        public bool Contains(string id)
        {
            return keys.Contains(id);
        }

        public void Add(string id)
        {
            // Duplicate ids are ignored, so an id counts only once per badge.
            if (!keys.Contains(id))
            {
                keys.Add(id);
            }
            // Only this badge's Text is refreshed; a parent that includes this badge in its Count
            // shows the new total only after its own Update runs.
            Update();
        }

        public void Remove(string id)
        {
            keys.Remove(id);
            Update();
        }

        public void Update()
        {
            if (text != null)
            {
                int count = Count;
                text.text = count.ToString();
                if (text.transform.parent != null)
                {
                    text.transform.parent.gameObject.SetActive(count > 0);
                }
            }
        }
    }
}
