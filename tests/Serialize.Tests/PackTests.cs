/*
 * Round-trips values through MrsPacketFactory.Pack and Unpack and checks that they come back
 * equal. The values span primitives, strings, dates, collections, enums, Unity vectors and
 * quaternions, object arrays, streams and buffers written at an offset. Further tests register a
 * custom IMrsBinaryFactory with the shared provider and feed truncated or mistyped bytes to see
 * Unpack throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MrsFoundationLibrary.Serialize;
using UnityEngine;
using Xunit;

public class PackTests
{
    /// <summary>
    /// These enums use a signed 16-bit base with a negative member and a ulong base at its maximum,
    /// so both the sign and the full width of the underlying type must survive.
    /// </summary>
    public enum Mood : short { Calm = 3, Angry = -7 }
    public enum Big : ulong { Huge = ulong.MaxValue }

    /// <summary>
    /// Packs to a byte array and reads it back as the same static T.
    /// </summary>
    static T RoundTrip<T>(T value) => MrsPacketFactory.Unpack<T>(MrsPacketFactory.Pack(value));

    [Fact]
    public void PrimitivesAndStrings()
    {
        Assert.Equal(int.MinValue, RoundTrip(int.MinValue));
        Assert.Equal(0, RoundTrip(0));
        Assert.Equal(ulong.MaxValue, RoundTrip(ulong.MaxValue));
        Assert.Equal(-1234567890123L, RoundTrip(-1234567890123L));
        Assert.True(RoundTrip(true));
        Assert.Equal('漢', RoundTrip('漢'));
        Assert.Equal(3.25f, RoundTrip(3.25f));
        Assert.Equal(Math.PI, RoundTrip(Math.PI));
        Assert.Equal((byte)200, RoundTrip((byte)200));
        Assert.Equal((sbyte)-100, RoundTrip((sbyte)-100));
        Assert.Equal("", RoundTrip(""));
        Assert.Null(RoundTrip<string>(null));
        Assert.Equal("こんにちは world", RoundTrip("こんにちは world"));
        // 70000 characters is more than an unsigned 16-bit count can hold.
        var longText = new string('x', 70000);
        Assert.Equal(longText, RoundTrip(longText));
    }

    [Fact]
    public void DatesKeepTheirValueAndOffset()
    {
        var dt = new DateTime(2023, 4, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        Assert.Equal(dt, RoundTrip(dt));
        var dto = new DateTimeOffset(2023, 4, 5, 6, 7, 8, TimeSpan.FromHours(9));
        var back = RoundTrip(dto);
        Assert.Equal(dto, back);
        // DateTimeOffset equality compares only the UTC instant, so the offset is checked
        // separately.
        Assert.Equal(dto.Offset, back.Offset);
    }

    [Fact]
    public void ArraysAndLists()
    {
        Assert.Equal(new[] { 1, -2, 300000 }, RoundTrip(new[] { 1, -2, 300000 }));
        // A null element inside an array comes back as null, and a null array further down comes
        // back as null too.
        Assert.Equal(new[] { "a", null, "c" }, RoundTrip(new[] { "a", null, "c" }));
        Assert.Equal(new byte[] { 0, 255, 7 }, RoundTrip(new byte[] { 0, 255, 7 }));
        var many = new double[300];
        for (int i = 0; i < many.Length; i++) many[i] = i * 0.5;
        Assert.Equal(many, RoundTrip(many));
        Assert.Equal(new List<long> { 1, long.MaxValue }, RoundTrip(new List<long> { 1, long.MaxValue }));
        Assert.Null(RoundTrip<int[]>(null));
    }

    [Fact]
    public void Dictionaries()
    {
        var d = new Dictionary<string, int> { ["one"] = 1, ["two"] = 2 };
        Assert.Equal(d, RoundTrip(d));
        // Keys of two types (string and int) map to values of two types.
        var h = new Hashtable { ["k"] = 5, [7] = "seven" };
        var back = RoundTrip(h);
        Assert.Equal(5, back["k"]);
        Assert.Equal("seven", back[7]);

        // Read as object, entries of differing types still come back.
        var mixed = Assert.IsAssignableFrom<IDictionary>(RoundTrip<object>(new Hashtable { ["k"] = 5, [7] = "seven", ["n"] = null }));
        Assert.Equal(5, mixed["k"]);
        Assert.Equal("seven", mixed[7]);
        // A null value read back as object becomes the Null.Self marker rather than null.
        Assert.Equal(Null.Self, mixed["n"]);
        // Read as object, a typed dictionary still comes back as Dictionary<string, int>.
        Assert.Equal(d, Assert.IsType<Dictionary<string, int>>(RoundTrip<object>(d)));
    }

    [Fact]
    public void SetsQueuesStacks()
    {
        Assert.Equal(new HashSet<int> { 4, 5 }, RoundTrip(new HashSet<int> { 4, 5 }));
        // Queue and stack are compared through ToArray, which lists a stack from its top, so equal
        // arrays mean 2 is still on top after the round trip.
        Assert.Equal(new[] { "a", "b" }, RoundTrip(new Queue<string>(new[] { "a", "b" })).ToArray());
        var s = new Stack<int>(); s.Push(1); s.Push(2);
        Assert.Equal(s.ToArray(), RoundTrip(s).ToArray());
    }

    [Fact]
    public void IsNullableTellsNullableValueTypes()
    {
        // IsNullable is true for an int? whether it holds 5 or nothing and for a string typed
        // null, and false for a plain int and for a non-null list.
        Assert.True(MrsPacketFactory.IsNullable<int?>(5));
        Assert.True(MrsPacketFactory.IsNullable<int?>(null));
        Assert.True(MrsPacketFactory.IsNullable<string>(null));
        Assert.False(MrsPacketFactory.IsNullable(5));
        Assert.False(MrsPacketFactory.IsNullable(new List<int> { 1 }));
    }

    [Fact]
    public void Enums()
    {
        Assert.Equal(Mood.Angry, RoundTrip(Mood.Angry));
        Assert.Equal(Big.Huge, RoundTrip(Big.Huge));
        // 42 is not a named Mood value, yet it still round-trips.
        Assert.Equal((Mood)42, RoundTrip((Mood)42));
    }

    [Fact]
    public void UnityVectors()
    {
        Assert.Equal(new Vector2(1, -2), RoundTrip(new Vector2(1, -2)));
        Assert.Equal(new Vector3(1, 2, 3), RoundTrip(new Vector3(1, 2, 3)));
        Assert.Equal(new Vector4(1, 2, 3, 4), RoundTrip(new Vector4(1, 2, 3, 4)));
        var q = Quaternion.Euler(10, 20, 30);
        Assert.True(q.Equals(RoundTrip(q)));
        Assert.Equal(new[] { Vector3.up, Vector3.zero }, RoundTrip(new[] { Vector3.up, Vector3.zero }));
        Assert.Equal(new[] { Vector2.one }, RoundTrip(new[] { Vector2.one }));
        Assert.Equal(new[] { new Vector4(0, 1, 2, 3) }, RoundTrip(new[] { new Vector4(0, 1, 2, 3) }));
        Assert.Equal(new[] { Quaternion.identity }, RoundTrip(new[] { Quaternion.identity }));
    }

    [Fact]
    public void ObjectsAndObjectArrays()
    {
        // Packs takes its arguments as one sequence. Read back as object, that sequence gives an
        // object[] whose items keep their types: int, string, double and int[].
        var packed = MrsPacketFactory.Packs(1, "two", 3.5, new[] { 4, 5 });
        var arr = Assert.IsType<object[]>(MrsPacketFactory.Unpack<object>(packed));
        Assert.Equal(1, arr[0]);
        Assert.Equal("two", arr[1]);
        Assert.Equal(3.5, arr[2]);
        Assert.Equal(new[] { 4, 5 }, arr[3]);
        // The same bytes read as object[] give an equal array.
        var typed = MrsPacketFactory.Unpack<object[]>(packed);
        Assert.Equal(arr, typed);
        Assert.Equal("solo", RoundTrip<object>("solo"));

        // A voice payload as MrsClient.SendVoice packs it, { parameters, voice }, with no parameters.
        var voice = MrsPacketFactory.Unpack<object[]>(MrsPacketFactory.Packs(new object[0], new byte[] { 9 }));
        // The empty parameters come back as an empty object[], and the voice bytes as byte[].
        Assert.Empty(Assert.IsType<object[]>(voice[0]));
        Assert.Equal(new byte[] { 9 }, voice[1]);
    }

    [Fact]
    public void IntoStreamAndBufferWithOffset()
    {
        // ms starts null and holds a stream after Pack, which Unpack then reads.
        MemoryStream ms = null;
        Assert.True(MrsPacketFactory.Pack("streamed", ref ms));
        Assert.Equal("streamed", MrsPacketFactory.Unpack<string>(ms));

        var buffer = new byte[64];
        // Packing at offset 10 of a 64-byte buffer leaves its size unchanged, and Unpack from
        // offset 10 reports as many bytes read as Pack wrote.
        Assert.True(MrsPacketFactory.Pack(new Vector3(7, 8, 9), ref buffer, 10, out int written));
        Assert.Equal(64, buffer.Length);
        Assert.Equal(new Vector3(7, 8, 9), MrsPacketFactory.Unpack<Vector3>(MrsPacketFactory.DefaultProvider, buffer, 10, out int read));
        Assert.Equal(written, read);
    }

    public class Point { public int X; }
    /// <summary>
    /// Packs a Point as just its X, passing the provider, buffer and offset through, and reports
    /// the int's size as the Point's size.
    /// </summary>
    class PointFactory : IMrsBinaryFactory<Point>
    {
        public int Serialize(IMrsTypeProvider p, ref byte[] buffer, int offset, Point v) => MrsPacketFactory.Pack(p, ref buffer, offset, v.X);
        public Point Deserialize(IMrsTypeProvider p, byte[] buffer, int offset, out int size) => new Point { X = MrsPacketFactory.Unpack<int>(p, buffer, offset, out size) };
    }

    [Fact]
    public void RegistryServesAnAddedFactory()
    {
        // The round trip of a Point shows that the plain Pack and Unpack calls find a factory
        // added to ProviderInstance. Adding a second factory for a type that already has one
        // throws ArgumentException.
        var provider = (MrsTypeFactoryProvider)MrsTypeFactoryProvider.ProviderInstance;
        var factory = new PointFactory();
        provider.AddFactory<Point>(factory);
        Assert.Same(factory, provider.GetFactory<Point>());
        Assert.Equal(41, RoundTrip(new Point { X = 41 }).X);
        Assert.Throws<ArgumentException>(() => provider.AddFactory<Point>(factory));
    }

    [Fact]
    public void WrongTypeCodeIsRefused()
    {
        // Bytes packed from a Vector2 and read as a Vector3 are refused with
        // InvalidOperationException.
        var v2 = MrsPacketFactory.Pack(new Vector2(1, 2));
        Assert.Throws<InvalidOperationException>(() => MrsPacketFactory.Unpack<Vector3>(v2));
    }

    [Fact]
    public void ArrayLengthBeyondBufferIsRefused()
    {
        var bytes = MrsPacketFactory.Pack(new[] { 1, 2, 3 });
        // bytes[..2] keeps only the first two bytes, so the declared length runs past the data.
        // For int[] any exception passes, but for an object array it must be
        // InvalidProgramException.
        Assert.ThrowsAny<Exception>(() => MrsPacketFactory.Unpack<int[]>(bytes[..2]));
        var objs = MrsPacketFactory.Packs(1, "b", 3);
        Assert.Throws<InvalidProgramException>(() => MrsPacketFactory.Unpack<object[]>(objs[..2]));
    }

    [Fact]
    public void BufferWithoutRoomAtOffsetGrows()
    {
        // An 8-byte buffer cannot hold the text at offset 4, so Pack grows it through ref. Byte 0
        // keeps its value, and Pack reports the written size that Unpack reads back.
        var buffer = new byte[8];
        buffer[0] = 42;
        Assert.True(MrsPacketFactory.Pack("a longer text", ref buffer, 4, out int written));
        Assert.Equal(42, buffer[0]);
        Assert.Equal("a longer text", MrsPacketFactory.Unpack<string>(MrsPacketFactory.DefaultProvider, buffer, 4, out int read));
        Assert.Equal(written, read);
    }
}
