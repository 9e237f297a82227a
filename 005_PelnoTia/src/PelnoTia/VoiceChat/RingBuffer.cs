using System;

namespace PelnoTia.VoiceChat
{
	/// <summary>
	/// A fixed ring of equal arrays handed out in turn, so frame buffers are reused instead of
	/// allocated each frame.
	/// </summary>
	internal class RingBuffer<T> : IDisposable
	{
		private T[][] m_buffers;
		private int m_index;

		public RingBuffer(int size, int count)
		{
			m_buffers = new T[count][];
			for(int i = 0; i < count; i++){
				m_buffers[i] = new T[size];
			}
		}

		//! next array of the ring; it is handed out again after count calls
		public T[] WriteStart()
		{
			T[] buffer = m_buffers[m_index];
			m_index = (m_index + 1) % m_buffers.Length;
			return buffer;
		}

		public void Dispose()
		{
			m_buffers = null;
		}
	}
}
