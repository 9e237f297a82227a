// Stand-in for UnityEngine.U2D.SpriteAtlas and SpriteAtlasManager: a named set of sprites, and the request event
// raised when a sprite's atlas is wanted.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal readonly List<Sprite> sprites = new List<Sprite>();
        public string tag { get; set; } = "";
        public Sprite GetSprite(string name) { var s = sprites.FirstOrDefault(x => x.name == name); return s != null ? Object.Instantiate(s) : null; }
    }

    public static class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
        public static event Action<SpriteAtlas> atlasRegistered;
        internal static bool Request(string tag, Action<SpriteAtlas> action) { if (atlasRequested == null) return false; atlasRequested(tag, action); return true; }
        internal static void Registered(SpriteAtlas atlas) { atlasRegistered?.Invoke(atlas); }
    }
}
