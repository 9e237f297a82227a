/*
 * Owns one native connection handle to the room server and forwards connect, leave, kick and
 * record sends to SessionToRoomServer. Initialize stores the event receiver that Connect registers
 * with each new connection.
 */
using System;
using UnityEngine;
using mrs;
using mrs_core;

namespace Theater.Networking.Internal
{
	public class MrsRoomSession {
		/* data */
		private nint m_connection = IntPtr.Zero;
		private IMrsSessionEventer m_eventer;

		/* methods */
		public MrsRoomSession()
		{
		}

		/// <summary>
		/// Initialize
		/// </summary>
		public bool Initialize(IMrsSessionEventer eventer)
		{
			m_eventer = eventer;
			return true;
		}

		/// <summary>
		/// Connect to the room server
		/// </summary>
		public virtual bool Connect(Mrs.MrsConnectionType type, string host, ushort port, uint timeoutMsec)
		{
			// Closes and unregisters any previous connection first, so reconnecting never leaves
			// an earlier handle registered. A zero handle from the native connect call means
			// failure.
			Disconnect();

			m_connection = SessionToRoomServer.Connect(type, host, port, timeoutMsec, m_eventer);
			if (m_connection == IntPtr.Zero)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Disconnect to the room server
		/// </summary>
		public virtual void Disconnect()
		{
			SessionToRoomServer.Disconnect(ref m_connection);
		}

		/// <summary>
		/// Leave
		/// </summary>
		public virtual void SendLeaveRoom()
		{
			SessionToRoomServer.SendLeaveRoom(m_connection);
		}

		public virtual void SendKick(ulong roomId, uint playerId)
		{
			SessionToRoomServer.SendKick(m_connection, roomId, playerId);
		}

		/// <summary>
		/// Send message
		/// </summary>
		public virtual bool SendRecord(ushort payload, ushort options, ref mrs.Buffer data)
		{
			return SessionToRoomServer.SendRecord(m_connection, payload, options, ref data);
		}
	}
}
