/*
 * Keeps badges in one dictionary under keys made of "badge_" plus an id, so BadgeId.Open becomes
 * "badge_Open"; enum badges and user uuids share one key space.
 */
using System.Collections.Generic;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// The main menu's unread badges by key: a badge id's name, or a user's uuid.
    /// </summary>
    public class BadgeManager
    {
        private readonly Dictionary<string, BadgeController> controllers_ = new Dictionary<string, BadgeController>();

        /// <summary>The chat's open and private badges are there from the start.</summary>
        public BadgeManager()
        {
            foreach (MainMenu.BadgeId id in new[] { MainMenu.BadgeId.Open, MainMenu.BadgeId.Private })
            {
                string key = MakeKey(id);
                // These two start with no Text, so their Update changes nothing on screen until a
                // Text is set on them.
                AddBadgeController(key, new BadgeController(BadgeController.DisplyType.Number, key, null));
            }
        }

        public string MakeKey(MainMenu.BadgeId id)
        {
            return MakeKey(id.ToString());
        }

        public string MakeKey(string id)
        {
            return "badge_" + id;
        }

        public BadgeController GetBadgeController(MainMenu.BadgeId id)
        {
            return GetBadgeController(MakeKey(id));
        }

        public BadgeController GetBadgeController(string key)
        {
            BadgeController controller;
            // A null key returns null here and never reaches the dictionary, which throws on null
            // keys.
            return key != null && controllers_.TryGetValue(key, out controller) ? controller : null;
        }

        public void AddBadgeController(string key, BadgeController controller)
        {
            // Adding under an existing key replaces the old badge.
            controllers_[key] = controller;
        }

        public void Clear()
        {
            foreach (var controller in controllers_.Values)
            {
                // Only registered badges are emptied; a child badge that was never added here
                // keeps its keys.
                controller.keys.Clear();
                controller.Update();
            }
        }
    }
}
