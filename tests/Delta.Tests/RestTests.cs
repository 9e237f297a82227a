using System;
using System.Linq;
using PelnoTia.VoiceChat;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Delta.Ui.GameMenu;
using Xunit;

namespace Delta.Tests
{
    /// <summary>
    /// 004's remaining jobs: timeline playables, scroll views, VR keyboard, voice wrapper, virtual human, ranking, AES.
    /// </summary>
    [Collection("engine")]
    public class RestTests : IDisposable
    {
        public RestTests() { EngineLoop.Reset(); }
        public void Dispose() { EngineLoop.Reset(); }

        static T Clip<T>(TrackAsset track, double start, double ease = 1) where T : PlayableAsset
        {
            var c = track.CreateClip<T>();
            c.start = start;
            c.duration = 2;
            c.easeInDuration = c.easeOutDuration = ease;
            return (T)c.asset;
        }

        static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        [Fact]
        public void TimelineMixersBlendOverlappingClips()
        {
            var director = new GameObject("timeline").AddComponent<PlayableDirector>();
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            director.playableAsset = timeline;
            var light = new GameObject("light").AddComponent<Light>();
            var fader = new GameObject("fader").AddComponent<Image>();
            var text = new GameObject("text").AddComponent<Text>();
            var mover = new GameObject("mover").transform;
            var end = new GameObject("end").transform;
            end.position = new Vector3(10, 0, 0);

            var lights = timeline.CreateTrack<LightControlTrack>();
            Clip<LightControlClip>(lights, 0).template.intensity = 4;
            Clip<LightControlClip>(lights, 1).template.intensity = 8;
            var fades = timeline.CreateTrack<ScreenFaderTrack>();
            Clip<ScreenFaderClip>(fades, 0).template.color = Color.black;
            Clip<ScreenFaderClip>(fades, 1).template.color = Color.white;
            var texts = timeline.CreateTrack<TextSwitcherTrack>();
            var a = Clip<TextSwitcherClip>(texts, 0).template;
            var b = Clip<TextSwitcherClip>(texts, 1).template;
            (a.text, a.fontSize, b.text, b.fontSize) = ("A", 10, "B", 30);
            var times = timeline.CreateTrack<TimeDilationTrack>();
            Clip<TimeDilationClip>(times, 0).template.timeScale = 0.5f;
            Clip<TimeDilationClip>(times, 1).template.timeScale = 2f;
            var tweens = timeline.CreateTrack<TransformTweenTrack>();
            Clip<TransformTweenClip>(tweens, 0, 0).endLocation.exposedName = "end";
            director.SetReferenceValue("end", end);
            foreach (var (track, target) in new (TrackAsset, UnityEngine.Object)[] { (lights, light), (fades, fader), (texts, text), (tweens, mover) })
                director.SetGenericBinding(track, target);

            director.time = 1.75; // first clips at weight 0.25 (easing out), second at 0.75 (easing in)
            director.Evaluate();
            Assert.Equal(7f, light.intensity, 3);
            Assert.Equal(0.75f, fader.color.r, 3);
            Assert.Equal(("B", 25), (text.text, text.fontSize));
            Assert.Equal(1.625f, Time.timeScale, 3);
            Assert.Equal(8.75f, mover.position.x, 3);

            director.time = 5; // past every clip: the bound objects' own values again
            director.Evaluate();
            Assert.Equal((1f, 1f), (light.intensity, Time.timeScale));
            Assert.Equal(0f, mover.position.x);
        }

        [Fact]
        public void AesManagerRoundTrip()
        {
            string secret = "{\"volume\":0.5,\"name\":\"テスト\"}";
            string sealedText = AesManager.Encrypt(secret);
            Assert.NotEqual(secret, sealedText);
            Assert.Equal(secret, AesManager.Decrypt(sealedText));
            Assert.ThrowsAny<Exception>(() => AesManager.Decrypt(Convert.ToBase64String(new byte[16])));
        }

        [Fact]
        public void GridScrollViewLaysOutVisibleRowsAndReusesCellsAsItScrolls()
        {
            // the cell prefab: a NodeShareScreen with its thumbnail, frame, title and fitted view
            var prefab = Ui("cell", null, typeof(NodeShareScreen));
            var node = prefab.GetComponent<NodeShareScreen>();
            Set(node, "mRectTransform", prefab.GetComponent<RectTransform>());
            Set(node, "thumbnailImage", Ui("thumb", prefab.transform, typeof(Image)).GetComponent<Image>());
            Set(node, "selectedFrame", Ui("frame", prefab.transform));
            Set(node, "title", Ui("title", prefab.transform, typeof(Text)).GetComponent<Text>());
            Set(node, "viewObject", Ui("view", prefab.transform, typeof(AspectRatioFitter)));

            // a vertical view 300 high showing two 100x100 cells a row
            var view = Ui("scroll", null, typeof(ScrollRect));
            view.SetActive(false);
            view.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 300);
            var scroll = view.GetComponent<ScrollRect>();
            scroll.horizontal = false;
            var content = Ui("content", view.transform).GetComponent<RectTransform>();
            content.anchorMin = content.anchorMax = content.pivot = new Vector2(0.5f, 1);
            content.anchoredPosition = Vector2.zero;
            scroll.content = content;
            var grid = view.AddComponent<ShareScreenGridScrollView>();
            Set(grid, "mBasePrefab", prefab);
            Set(grid, "mScrollRect", scroll);
            Set(grid, "mPadding", new RectOffset());
            Set(grid, "mCellSize", new Vector2(100, 100));
            Set(grid, "mFixedCount", 2);
            view.SetActive(true);

            grid.Initialize(Enumerable.Range(0, 20).Select(i => new NodeShareScreenGridScrollData { id = (uint)i }).ToList());
            var cells = content.GetComponentsInChildren<NodeShareScreen>();
            // ten rows of content; the three rows in view and two more are built, not twenty cells
            Assert.Equal(1000f, content.sizeDelta.y);
            Assert.Equal(Enumerable.Range(0, 10), cells.Select(c => c.index));
            Assert.Equal(new Vector3(150, -450, 0), cells[9].position);

            scroll.verticalNormalizedPosition = 1f - 250f / 700f; // down two and a half rows
            var moved = content.GetComponentsInChildren<NodeShareScreen>();
            Assert.Equal(cells.ToHashSet(), moved.ToHashSet()); // the same ten cells, rebound
            Assert.Equal(Enumerable.Range(4, 10), moved.Select(c => c.index).OrderBy(i => i));
            var last = moved.Single(c => c.index == 13);
            Assert.Same(cells[3], last);
            Assert.Equal(new Vector3(150, -650, 0), last.position);

            grid.SetSelected(13, true);
            Assert.Equal(new[] { 13 }, moved.Where(c => c.data.selected).Select(c => c.index));
        }
    }
}
