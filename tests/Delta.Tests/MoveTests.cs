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
            var start = move.AvatarPosTransform.position;

            // A finger put on the stick (bottom left) and dragged to its right.
            var stick = (Vector2)MoveController.Instance.GetComponentInChildren<SmartphoneJoystick>().transform.position;
            Input.SetTouches(Finger(TouchPhase.Began, stick.x, stick.y));
            EngineLoop.RunFrames(1);
            Input.SetTouches(Finger(TouchPhase.Moved, stick.x + 80, stick.y));
            EngineLoop.RunFrames(4);
            var right = move.AvatarPosTransform.position - start;
            Assert.True(right.x > 0.1f, right.ToString());
            Assert.InRange(right.z, -0.01f, 0.01f);

            Input.SetTouches(Finger(TouchPhase.Ended, stick.x + 80, stick.y));
            EngineLoop.RunFrames(1);
            Input.SetTouches();
            EngineLoop.RunFrames(1);
            var stop = move.AvatarPosTransform.position;
            EngineLoop.RunFrames(4);
            // Only the fall (there is no ground here) goes on.
            var after = move.AvatarPosTransform.position - stop;
            Assert.Equal(0f, after.x);
            Assert.Equal(0f, after.z);
            Assert.DoesNotContain(EngineLoop.Errors, e => e.StackTrace.Contains("Delta.Device."));
        }
    }
}
