/*
 * Checks the voice pipeline end to end. A local NormerelVoice captures a microphone clip filled
 * with a 400 Hz tone and sends frames through onSendVoice, which stores them in sent. A second,
 * remote voice is fed those frames through OnRecievedVoice and streams them. The constructor runs
 * before each test, resetting the engine with a 0.02 s frame step and a single microphone device.
 * Timing checks rely on 16000 samples per second and 640-sample frames, so sample counts are
 * multiples of Frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoTia.VoiceChat;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class VoiceChatTests
{
    /// <summary>
    /// A minimal voice target, telling whether the voice is local and which player it belongs to.
    /// </summary>
    class Target : IVoiceTarget { public bool IsLocal { get; set; } public NormerelPlayer TargetPlayer { get; set; } }
    /// <summary>
    /// One send as onSendVoice reported it: target kind, player ids, header values and the payload
    /// bytes.
    /// </summary>
    class Sent { public NormerelTargets To; public int[] Ids; public object[] Header; public byte[] Data; }

    const int Frame = 640; // 40 ms at 16000 Hz
    /// <summary>
    /// Filled by onSendVoice and cleared by Capture, so each capture sees only new sends.
    /// </summary>
    readonly List<Sent> sent = new List<Sent>();

    /// <summary>
    /// xUnit builds a new instance for every test, so this setup runs before each one and the sent
    /// list starts empty.
    /// </summary>
    public VoiceChatTests()
    {
        EngineLoop.Reset();
        EngineLoop.TimeStep = 0.02f;
        // Clearing the chosen device name leaves the voice to pick from Microphone.devices.
        NormerelMicrophone.MicrophoneDeviceName = null;
        Microphone.devices = new[] { "mic" };
    }

    // A voice object as a scene holds it; a local one captures the microphone filled with a 400 Hz tone.
    NormerelVoice Voice(bool local)
    {
        var go = new GameObject("voice");
        go.AddComponent<NormerelMicrophone>();
        go.AddComponent<AudioSource>();
        go.AddComponent<NormerelStreamingPlayer>();
        var v = go.AddComponent<NormerelVoice>();
        v.VoiceTarget = new Target { IsLocal = local, TargetPlayer = new NormerelPlayer { ID = 1 } };
        // Only the first size bytes of data are kept, because the buffer passed in may be longer
        // than the frame.
        v.onSendVoice = (t, to, ids, r, e, h, data, size) => sent.Add(new Sent { To = to, Ids = ids, Header = h, Data = data.Take(size).ToArray() });
        // One tick lets the components start, so the local voice has a recording clip before the
        // tone is written into it.
        EngineLoop.Tick();
        if (local) v.GetAudioClip().SetData(Tone(v.GetAudioClip().samples), 0);
        return v;
    }

    /// <summary>
    /// 0.5 amplitude at 400 Hz sampled at 16000 Hz gives 40 samples per cycle. Recomputing it
    /// yields the very same floats, which the raw-frame test relies on.
    /// </summary>
    static float[] Tone(int n) => Enumerable.Range(0, n).Select(i => 0.5f * Mathf.Sin(2 * Mathf.PI * 400 * i / 16000f)).ToArray();

    List<Sent> Capture(NormerelVoice v, int count)
    {
        sent.Clear();
        // Waits for at least count sends and returns a copy, because sent keeps growing while
        // frames run.
        Assert.True(EngineLoop.RunUntil(() => sent.Count >= count));
        return sent.ToList();
    }

    /// <summary>
    /// Counts sign changes between neighbouring samples. A sine changes sign twice per cycle, so
    /// crossings / 2 / seconds estimates its frequency.
    /// </summary>
    static int ZeroCrossings(float[] x) => Enumerable.Range(1, x.Length - 1).Count(i => (x[i - 1] < 0) != (x[i] < 0));

    static float[] PlayerClip(NormerelVoice v, int offset, int length)
    {
        var data = new float[length];
        // Reads from the clip the remote voice's AudioSource plays, starting at the given sample
        // offset.
        v.GetComponent<AudioSource>().clip.GetData(data, offset);
        return data;
    }

    [Fact]
    public void SendsOpusFramesWithHeader()
    {
        var frames = Capture(Voice(true), 3);
        // The first frame's header carries sequence 1 and the 16000 Hz rate among its values.
        Assert.Equal(new object[] { (ushort)4352, 1u, 16000, (byte)1 }, frames[0].Header);
        // The sequence number rises by one per frame.
        Assert.Equal(2u, frames[1].Header[1]);
        Assert.Equal(NormerelTargets.Others, frames[0].To);
        // Raw, one frame would be 640 floats, or 2560 bytes, so an encoded frame is expected to
        // stay well below that.
        Assert.InRange(frames[1].Data.Length, 20, 1000);
    }

    [Fact]
    public void SendsRawFloatsWithOpusDisabled()
    {
        var v = Voice(true);
        v.OpusEnabled = false;
        var f = Capture(v, 1)[0];
        // Each float takes 4 bytes, so the payload length divided by 4 gives the sample count.
        var pcm = new float[f.Data.Length / 4];
        Buffer.BlockCopy(f.Data, 0, pcm, 0, f.Data.Length);
        // Sequences start at 1, so frame n begins (n - 1) * 640 samples into the tone: sequence 3
        // starts at 1280.
        int offset = (int)((uint)f.Header[1] - 1) * Frame;
        Assert.Equal(Tone(offset + Frame).Skip(offset), pcm);
    }

    [Fact]
    public void ReceivedFramesAreDecodedAndStreamedKeepingTheTone()
    {
        var frames = Capture(Voice(true), 12);
        var rx = Voice(false);
        foreach (var f in frames) rx.OnRecievedVoice(f.Header, f.Data, f.Data.Length);
        // Twelve frames of 640 samples give 7680 samples waiting to play.
        Assert.Equal(12 * Frame, rx.RemainSamples);
        Assert.True(rx.StreamingPlayer.isPlaying);
        var played = PlayerClip(rx, Frame, 10 * Frame); // 0.4 s after the first frame
        // 0.4 s of a 400 Hz tone holds 160 cycles, or 320 crossings, and 320 / 2 / 0.4 = 400. The
        // 390 to 410 range allows for encoding.
        Assert.InRange(ZeroCrossings(played) / 2 / 0.4, 390, 410);
    }

    [Fact]
    public void MissingFramesAreFilledWithSilence()
    {
        var frames = Capture(Voice(true), 5);
        var rx = Voice(false);
        // With ReliableMode off, the receiver accepts frame 5 right after frame 1 and treats the
        // gap as lost.
        rx.ReliableMode = false;
        rx.OnRecievedVoice(frames[0].Header, frames[0].Data, frames[0].Data.Length);
        rx.OnRecievedVoice(frames[4].Header, frames[4].Data, frames[4].Data.Length);
        // The three skipped frames count as written, so the total is 5 * 640 = 3200 samples.
        Assert.Equal(5 * Frame, rx.TotalWriteSample);
        // Samples 640 to 2559, the three missing frames, are exactly zero, and the tone resumes at
        // sample 2560.
        Assert.All(PlayerClip(rx, Frame, 3 * Frame), s => Assert.Equal(0f, s));
        Assert.Contains(PlayerClip(rx, 4 * Frame, Frame), s => Math.Abs(s) > 0.1f);
        rx.OnRecievedVoice(frames[2].Header, frames[2].Data, frames[2].Data.Length); // late: dropped
        Assert.Equal(5 * Frame, rx.TotalWriteSample);
    }

    [Fact]
    public void WrongVersionIsDropped()
    {
        var f = Capture(Voice(true), 1)[0];
        var rx = Voice(false);
        // The header is cloned so the original stays valid for the second call.
        var header = (object[])f.Header.Clone();
        header[0] = (ushort)4351;
        rx.OnRecievedVoice(header, f.Data, f.Data.Length);
        // A header whose first value differs from the sent one writes nothing.
        Assert.Equal(0, rx.TotalWriteSample);
        rx.OnRecievedVoice(f.Header, f.Data, f.Data.Length);
        Assert.Equal(Frame, rx.TotalWriteSample);
    }

    [Fact]
    public void SendsToBroadcastAndMulticastTargets()
    {
        var v = Voice(true);
        v.Microphone.DebugModeProp = true;
        // In debug mode, a broadcast voice sends to All instead of Others.
        Assert.Equal(NormerelTargets.All, Capture(v, 1)[0].To);
        v.Microphone.DebugModeProp = false;
        v.SendStreamType = StreamType.MULTICAST;
        v.AddMulticastTarget(2);
        v.AddMulticastTarget(new NormerelPlayer { ID = 3 });
        // The second add of 2 doesn't duplicate it, and removing 3 leaves only 2.
        v.AddMulticastTarget(2);
        v.RemoveMulticastTarget(3);
        var f = Capture(v, 1)[0];
        Assert.Equal(NormerelTargets.LimitedPlayer, f.To);
        Assert.Equal(new[] { 2 }, f.Ids);
        v.Microphone.DebugModeProp = true; // debug mode sends to the target player too, on that send alone
        // The target player's own ID 1 is appended after the multicast list.
        Assert.Equal(new[] { 2, 1 }, Capture(v, 1)[0].Ids);
        v.Microphone.DebugModeProp = false;
        Assert.Equal(new[] { 2 }, Capture(v, 1)[0].Ids);
        // SetMulticastTarget replaces the list rather than adding to it.
        v.SetMulticastTarget(new[] { 4, 5 });
        Assert.Equal(new[] { 4, 5 }, Capture(v, 1)[0].Ids);
        v.ClearMulticastTarget();
        sent.Clear();
        // Thirty frames, 0.6 s, pass with an empty target list, and nothing is sent in that time.
        EngineLoop.RunFrames(30);
        Assert.Empty(sent);
        Assert.Empty(v.GetMulticastTarget());
    }

    [Fact]
    public void DeviceChangeRestartsCaptureAndUnpluggedDeviceReportsError()
    {
        Microphone.devices = new[] { "A", "B" };
        var v = Voice(true);
        bool restarted = false, failed = false;
        v.SetMicrophoneRestartHandler(() => restarted = true);
        v.SetMicrophoneErrorHandler(() => failed = true);
        // With no device chosen, capture starts on the first device listed.
        Assert.True(Microphone.IsRecording("A"));
        NormerelMicrophone.MicrophoneDeviceName = "B";
        // Setting the static device name switches capture at once, without waiting for a frame.
        Assert.False(Microphone.IsRecording("A"));
        Assert.True(Microphone.IsRecording("B"));
        Capture(v, 1);
        // Removing B from the device list makes the voice report an error and drop its clip.
        Microphone.devices = new[] { "A" };
        Assert.True(EngineLoop.RunUntil(() => failed));
        Assert.True(restarted);
        Assert.Null(v.GetAudioClip());
    }

    [Fact]
    public void PlaybackControlsAndLevel()
    {
        var frames = Capture(Voice(true), 12);
        var rx = Voice(false);
        foreach (var f in frames) rx.OnRecievedVoice(f.Header, f.Data, f.Data.Length);
        EngineLoop.RunFrames(3);
        // Three frames of playback have run, so this count is taken mid-stream.
        long remain = rx.RemainSamples;
        rx.PauseVoice();
        EngineLoop.RunFrames(3);
        Assert.False(rx.StreamingPlayer.isPlaying);
        // While paused, no samples are consumed across three frames.
        Assert.Equal(remain, rx.RemainSamples);
        rx.PlaybackVoice();
        Assert.True(rx.StreamingPlayer.isPlaying);
        rx.StopVoice();
        Assert.False(rx.StreamingPlayer.isPlaying);
        // StopVoice also discards what was written, bringing TotalWriteSample back to 0.
        Assert.Equal(0, rx.TotalWriteSample);

        float db = 1;
        Assert.True(rx.ConvertLinearToDb(Enumerable.Repeat(0.1f, 64).ToArray(), ref db));
        // A constant 0.1 level converts to 0 dB within three decimals.
        Assert.Equal(0f, db, 3);
        Assert.True(rx.ConvertLinearToDb(new float[64], ref db));
        // Silence converts to a floor of -160 dB rather than negative infinity.
        Assert.Equal(-160f, db);
        // An empty buffer gives no level and returns false.
        Assert.False(rx.ConvertLinearToDb(new float[0], ref db));
    }
}
