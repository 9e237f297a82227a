/*
 * Inspector-set component holding a byte id and the transforms whose rotations and positions are
 * exposed through read-only properties.
 */
using UnityEngine;

namespace Delta.Network.RealTime {
	public class SyncTransform : MonoBehaviour {
		[SerializeField]
		private byte m_id = 0; // objectID
		public byte Id { get { return m_id; } }

		[SerializeField]
		private Transform[] m_syncRotations = null;
		public Transform[] SyncRotations { get { return m_syncRotations; } }

		[SerializeField]
		private Transform[] m_syncPositions = null;
		public Transform[] SyncPositions { get { return m_syncPositions; } }
	}
}
