/*
 * Builds a lookup from each realtime connection step to an array of Mrs connection types and
 * ports, filled by the static constructor and read through connectionPorts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Mrs;
using Delta.Core.Utility;

namespace Delta.Network.RealTime {
    public struct PortData
    {
        public MrsConnectionType type;
        public UInt16            port;

        public PortData(
            MrsConnectionType    type,
            UInt16               port)
        {
            this.type = type;
            this.port = port;
        }
    }

    public class ConnectionData {
        /// <summary>
        /// Public, writable and static, so any code can swap the table; it is filled before the
        /// class's statics are first used. Step1 mixes WS ports with one WSS entry on 443, while
        /// Step2 lists WS ports only.
        /// </summary>
        public static Dictionary<RealtimeConst.CONNECTION_TYPE, PortData[]> connectionPorts;

        static ConnectionData() {
            var ports = new Dictionary<RealtimeConst.CONNECTION_TYPE, PortData[]>();
            ports.Add(RealtimeConst.CONNECTION_TYPE.Step1, new PortData[] {
                new PortData(MrsConnectionType.WS,  80),
                new PortData(MrsConnectionType.WSS, 443),
                new PortData(MrsConnectionType.WS,  8080),
                new PortData(MrsConnectionType.WS,  8800),
            });
            ports.Add(RealtimeConst.CONNECTION_TYPE.Step2, new PortData[] {
                new PortData(MrsConnectionType.WS, 8801),// ゲームポート※これだけ接続時に細かくアドレスを付与しています
                new PortData(MrsConnectionType.WS, 8802),
                new PortData(MrsConnectionType.WS, 390),
                new PortData(MrsConnectionType.WS, 5091),
            });
            connectionPorts = ports;
        }
    }
}
