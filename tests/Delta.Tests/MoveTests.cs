using System;
using Delta.Core.Utility;
using Delta.Device;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Delta.Tests
{
    /// <summary>Movement on the smartphone: the on-screen joystick dragged by touch.</summary>
    [Collection("engine")]
    public class MoveTests : IDisposable
    {
        readonly DeviceTypeManager.Device startDevice = AppStarter.device;

        public MoveTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            Input.SetTouches();
            EngineLoop.TimeStep = 0f;
            EngineLoop.Reset();
            AppStarter.device = startDevice;
        }

        static Touch Finger(TouchPhase phase, float x, float y) => new Touch { fingerId = 0, phase = phase, position = new Vector2(x, y) };

        [Fact]
        public void DraggingTheJoystickMovesThePlayerOnASmartphoneUntilReleased()
        {
            // The scene's event system, the world entered on a smartphone, and the joystick shown as
            // the main scene shows it.
            new GameObject("EventSystem", typeof(EventSystem));
            var move = Setup.EnterTheWorldOn(DeviceTypeManager.Device.Smartphone);
            SceneManager.Instance.CurrentScene = SceneManager.SceneName.Normerel_Main;
            MoveController.Instance.SetActiveObject(true);
            EngineLoop.RunFrames(2);

            // A finger put on the stick (bottom left) and dragged to its right, then up, then left: each drag moves the
            // player its way until released, and the player stops once it is.
            var stick = (Vector2)MoveController.Instance.GetComponentInChildren<SmartphoneJoystick>().transform.position;
            foreach (var way in new[] { Vector2.right, Vector2.up, Vector2.left })
            {
                var start = move.AvatarPosTransform.position;
                var to = stick + way * 80;
                Input.SetTouches(Finger(TouchPhase.Began, stick.x, stick.y));
                EngineLoop.RunFrames(1);
                Input.SetTouches(Finger(TouchPhase.Moved, to.x, to.y));
                EngineLoop.RunFrames(4);
                var moved = move.AvatarPosTransform.position - start;
                Assert.True(Vector2.Dot(new Vector2(moved.x, moved.z), way) > 0.1f, way + " " + moved);
                Assert.InRange(Vector2.Dot(new Vector2(moved.x, moved.z), new Vector2(way.y, -way.x)), -0.01f, 0.01f);

                Input.SetTouches(Finger(TouchPhase.Ended, to.x, to.y));
                EngineLoop.RunFrames(1);
                Input.SetTouches();
                EngineLoop.RunFrames(1);
                var stop = move.AvatarPosTransform.position;
                EngineLoop.RunFrames(4);
                // Only the fall (there is no ground here) goes on.
                var after = move.AvatarPosTransform.position - stop;
                Assert.Equal(0f, after.x);
                Assert.Equal(0f, after.z);
            }
            Assert.DoesNotContain(EngineLoop.Errors, e => e.StackTrace.Contains("Delta.Device."));
        }
    }
}
