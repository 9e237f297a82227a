/*
 * A base for audio codecs that holds the channel count, sample rate, complexity and bitrate, with
 * virtual hooks that subclasses override. By default a codec reports itself inactive, and every
 * Encode or Decode call fails with zero bytes written.
 */
namespace Audio{
	public class CodecBase{
		int m_nChannels; /* チャンネル数 */
		int m_nSampleRate; /* サンプリングレート */
		int m_nComplexity; /* 複雑度 */
		int m_nBitrate; /* ビットレート */

		public CodecBase()
		{
		}

		public int Channels
		{
			get
			{
				return m_nChannels;
			}
			// The setters are protected internal, so only subclasses or code in the same assembly
			// can change these values; outside callers can only read them.
			protected internal set
			{
				m_nChannels = value;
			}
		}
		
		public int SampleRate
		{
			get
			{
				return m_nSampleRate;
			}
			protected internal set
			{
				m_nSampleRate = value;
			}
		}

		public int Complexity
		{
			get
			{
				return m_nComplexity;
			}
			protected internal set
			{
				m_nComplexity = value;
			}
		}

		public int Bitrate
		{
			get
			{
				return m_nBitrate;
			}
			protected internal set
			{
				m_nBitrate = value;
			}
		}

		public virtual bool IsActive()
		{
			return false;
		}

		public virtual void Reset()
		{
		}

		public virtual bool Encode(float [] input, int inputLength, byte [] output, int outputLength, out int writtenLength)
		{
			// writtenLength is assigned before returning false, as an out parameter requires, so a
			// caller can read it even when the call fails.
			writtenLength = 0;
			return false;
		}

		public virtual bool Decode(byte [] input, uint inputLength, byte [] output, int outputLength, out int writtenLength)
		{
			writtenLength = 0;
			return false;
		}
	}
}
