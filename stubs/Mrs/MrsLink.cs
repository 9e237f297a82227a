// Stands in for the connection layer of the native record library (Mrs): one TCP connection that
// carries records (options, payload type, sequence number, payload) with a plain 12-byte frame
// header of its own. Used by the Mrs binding on the client side and by the server stand-ins.
// Key exchange is ECDH P-256; records sent with option bit 1 are encrypted with AES-128-CBC
// (standing in for the library's SEED-128-CBC) under the exchanged key.
using System;
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;

public sealed class MrsLink
{
    public enum Kind { Connected, KeyExchanged, Record, Disconnected, Error }

    /// <summary>Called from the link's own threads: (link, kind, options, payload type, seqnum, payload).
    /// For Error, options holds the error code.</summary>
    public delegate void Handler(MrsLink link, Kind kind, ushort options, ushort payloadType, uint seqnum, byte[] payload);

    public const ushort OPTION_ENCRYPT = 1;
    public const ushort KEY_EXCHANGE_REQUEST = 0xFFF0, KEY_EXCHANGE_RESPONSE = 0xFFF1, KEEP_ALIVE = 0xFFF2;
    const int HEADER = 12;

    readonly Handler handler;
    readonly object sendLock = new object();
    Socket socket;
    uint seq;
    int closed;
    ECDiffieHellman ecdh;
    volatile byte[] key;

    public bool IsConnected { get { return socket != null && closed == 0; } }
    public bool HasCipher { get; set; }
    public uint ReadBufMax = uint.MaxValue;
    public long LastSendTicks;
    public object Tag;

    MrsLink(Handler handler) { this.handler = handler; }

    /// <summary>Starts connecting in the background; Connected or Error is raised later.</summary>
    public static MrsLink Connect(string host, int port, uint timeoutMsec, Handler handler)
    {
        var link = new MrsLink(handler);
        new Thread(() =>
        {
            var s = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                var connect = s.ConnectAsync(host, port);
                if (!connect.Wait(timeoutMsec == 0 ? Timeout.Infinite : (int)timeoutMsec))
                {
                    s.Dispose();
                    link.Fail((ushort)Mrs.MrsConnectionError.CONNECTION_TIMEOUT);
                    return;
                }
            }
            catch (Exception)
            {
                s.Dispose();
                link.Fail((ushort)Mrs.MrsConnectionError.CONNECT_ERROR);
                return;
            }
            if (link.closed != 0) { s.Dispose(); return; }
            link.socket = s;
            link.handler(link, Kind.Connected, 0, 0, 0, null);
            link.ReadLoop();
        }) { IsBackground = true, Name = "MrsLink" }.Start();
        return link;
    }

    /// <summary>Wraps an accepted socket and starts reading it.</summary>
    public static MrsLink Accept(Socket s, Handler handler)
    {
        s.NoDelay = true;
        var link = new MrsLink(handler) { socket = s };
        new Thread(link.ReadLoop) { IsBackground = true, Name = "MrsLink" }.Start();
        return link;
    }

    void Fail(ushort code)
    {
        if (Interlocked.Exchange(ref closed, 1) == 0) handler(this, Kind.Error, code, 0, 0, null);
    }

    public bool Write(ushort options, ushort payloadType, byte[] payload, int len)
    {
        if (!IsConnected || len < 0 || (len > 0 && (payload == null || payload.Length < len))) return false;
        if ((options & OPTION_ENCRYPT) != 0)
        {
            if (key == null) return false;
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                byte[] body = aes.EncryptCbc(new ReadOnlySpan<byte>(payload, 0, len), aes.IV);
                payload = new byte[16 + body.Length];
                aes.IV.CopyTo(payload, 0);
                body.CopyTo(payload, 16);
                len = payload.Length;
            }
        }
        var frame = new byte[HEADER + len];
        lock (sendLock)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(frame, (uint)len);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(4), options);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(6), payloadType);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(8), ++seq);
            if (len > 0) Buffer.BlockCopy(payload, 0, frame, HEADER, len);
            try
            {
                socket.Send(frame);
            }
            catch (Exception)
            {
                return false;
            }
            LastSendTicks = Environment.TickCount64;
        }
        return true;
    }

    /// <summary>Sends this side's public key; KeyExchanged is raised when the peer's answer arrives.</summary>
    public bool StartKeyExchange()
    {
        if (!HasCipher) return false;
        ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        byte[] pub = ecdh.ExportSubjectPublicKeyInfo();
        return Write(0, KEY_EXCHANGE_REQUEST, pub, pub.Length);
    }

    void DeriveKey(byte[] peerPublic)
    {
        using (var peer = ECDiffieHellman.Create())
        {
            peer.ImportSubjectPublicKeyInfo(peerPublic, out _);
            key = ecdh.DeriveKeyFromHash(peer.PublicKey, HashAlgorithmName.SHA256).AsSpan(0, 16).ToArray();
        }
    }

    public void Close()
    {
        if (Interlocked.Exchange(ref closed, 1) != 0) return;
        try { socket?.Shutdown(SocketShutdown.Both); } catch (Exception) { }
        socket?.Dispose();
    }

    bool ReadExactly(byte[] buf, int len)
    {
        int got = 0;
        while (got < len)
        {
            int n = socket.Receive(buf, got, len - got, SocketFlags.None);
            if (n <= 0) return false;
            got += n;
        }
        return true;
    }

    void ReadLoop()
    {
        var header = new byte[HEADER];
        try
        {
            while (closed == 0 && ReadExactly(header, HEADER))
            {
                uint len = BinaryPrimitives.ReadUInt32LittleEndian(header);
                ushort options = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(4));
                ushort type = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(6));
                uint seqnum = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8));
                if (len > ReadBufMax) break;
                var payload = new byte[len];
                if (!ReadExactly(payload, (int)len)) break;
                if ((options & OPTION_ENCRYPT) != 0)
                {
                    if (key == null || len < 16) break;
                    using (var aes = Aes.Create())
                    {
                        aes.Key = key;
                        payload = aes.DecryptCbc(new ReadOnlySpan<byte>(payload, 16, payload.Length - 16), payload.AsSpan(0, 16));
                    }
                }
                switch (type)
                {
                    case KEY_EXCHANGE_REQUEST:
                        // The answering side takes the cipher on itself and answers in the clear.
                        HasCipher = true;
                        ecdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
                        byte[] pub = ecdh.ExportSubjectPublicKeyInfo();
                        Write(0, KEY_EXCHANGE_RESPONSE, pub, pub.Length);
                        DeriveKey(payload);
                        break;
                    case KEY_EXCHANGE_RESPONSE:
                        if (ecdh == null) break;
                        DeriveKey(payload);
                        handler(this, Kind.KeyExchanged, 0, 0, 0, null);
                        break;
                    case KEEP_ALIVE:
                        break;
                    default:
                        handler(this, Kind.Record, options, type, seqnum, payload);
                        break;
                }
            }
        }
        catch (Exception)
        {
        }
        Close();
        handler(this, Kind.Disconnected, 0, 0, 0, null);
    }
}
