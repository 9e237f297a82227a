/*
 * A fixed-capacity audio sample queue whose valid samples always sit at data[0..used). PushSamples
 * appends at the tail, and ShiftSamples removes from the head and moves the rest down. syncDatas
 * keeps one (seqnum, count) entry per push, and shifts consume those counts in order.
 * ShiftSamplesWithJitter holds output back until jitterLen samples are queued, pads underruns with
 * silence, and re-arms the hold after enough silence. Peak, decibel and spectrum helpers read from
 * index 0.
 */
using System;
using UnityEngine;

public class SampleBuffer {
	public float[] data;
	/// <summary>
	/// Count of valid samples from index 0; free space is data.Length - used.
	/// </summary>
	private int used;
	public int jitterLen;
	public bool needToFillJitter;
	private int freq;
	public float lastPushPeak;
	public float currentPeak;
	public UInt64 totalPushed;
	public UInt64 totalShifted;
	public UInt64 speakerUserId;
	public UInt32 speakerAppIntId;
	public float timedMax;
	public float lastPushSampleAt;
	public float[] jitterHistory = new float[32];
	public UInt64 totalSilencePushed;
	public float monauralVolume = 1.0f;
	public float[] stereoVolumes = new float[2] { 1.0f, 1.0f };
	public const float PersistenceTimeMin = 0.1f;
	public const float PersistenceTimeDef = 2.0f;
	public float persistenceTime = PersistenceTimeDef;
	public float persistenceTimer;
	public bool isPersistence {
		get { return persistenceTimer > 0f; }
	}

	/// <summary>
	/// Recorded once per push; num drops as shifts consume that block's samples, and the entry is
	/// removed once fully consumed.
	/// </summary>
	public class SyncData {
		public UInt16 seqnum;
		public int num;   // remaining

		public SyncData(UInt16 seqnum, int num) {
			this.seqnum = seqnum;
			this.num = num;
		}
	}
	public bool syncChecked;
	public ThreadSafeList<SyncData> syncDatas = new ThreadSafeList<SyncData>();

	public float[] spectrum = new float[256];

	public SampleBuffer( int maxlen, int frequency, int jitter = 0 ) {
		data = new float[maxlen];
		used = 0;
		jitterLen = jitter;
		freq = frequency;

		lastPushPeak = 0f;
		totalPushed = 0;
		totalShifted = 0;
		lastPushSampleAt = 0f;
		totalSilencePushed = 0;
		needToFillJitter = true;
	}
	/// <summary>
	/// A negative num or a push that would overflow capacity drops the whole block with no partial
	/// write. The peak is measured before the multiplier is applied. currentPeak decays by 0.995
	/// per push, then is raised to the new peak: 0.5 followed by a push peaking at 0.2 gives
	/// 0.4975.
	/// </summary>
	public void PushSamples( float[] to_push, int srcOfs, int num, float multiplier = 1f, UInt16 seqnum = 0 ) {
		if ( num < 0 ) {
			return;
		}
		float peak = 0f;
		if ( used + num > data.Length ) {
			return;
		}
		for ( int i = 0 ; i < num ; i++ ) {
			float v = to_push[srcOfs + i];
			if ( Math.Abs( v ) > peak ) {
				peak = Math.Abs( v );
			}
			data[used + i] = v * multiplier;
		}
		used += num;
		totalPushed += (uint)num;

		lastPushPeak = peak;
		currentPeak *= .995f;
		if ( lastPushPeak > currentPeak ) {
			currentPeak = lastPushPeak;
		}

		syncDatas.Add( new SyncData( seqnum, num ) );
	}
	/// <summary>
	/// Moves the 32-entry history one slot toward the end, dropping the oldest, and stores the gap
	/// since the previous call at index 0; the first call measures from 0.
	/// </summary>
	public void PushJitterHistory( float elt ) {
		for ( int i = jitterHistory.Length - 1 ; i >= 1 ; i-- ) {
			jitterHistory[i] = jitterHistory[i - 1];
		}
		float diff = elt - this.lastPushSampleAt;
		this.jitterHistory[0] = diff;

		lastPushSampleAt = elt;
	}
	public int GetUsed() {
		return used;
	}
	public int GetSpace() {
		return data.Length - used;
	}
	public void GetBytes( byte[] outary, int ofs, int num, float multiply ) {
		Util.FloatToBytes( outary, data, ofs, num, multiply );
	}
	public void GetS16Array( short[] outary, int origofs, int num, float multiply ) {
		Util.FloatToS16( outary, data, 0, origofs, num, multiply );
	}
	/// <summary>
	/// The loop overwrites the span written above, indexing data and outary by the same i. The last
	/// sample gets start + (num-1)*step, not end: start 0, end 1, num 4 give 0, .25, .5, .75.
	/// </summary>
	public void GetS16ArrayLinearSlope( short[] outary, int origofs, int num, float multiply_start, float multiply_end ) {
		Util.FloatToS16( outary, data, 0, origofs, num, 1f );
		float multiply_now = multiply_start;
		float multiply_step = ( multiply_end - multiply_start ) / num;
		for ( int i = origofs ; i < origofs + num ; i++ ) {
			outary[i] = Util.FloatToS16( data[i] * multiply_now );
			multiply_now += multiply_step;
		}
	}
	public void SetS16Array( short[] ary, int destofs, int num, float multiply ) {
		Util.S16ToFloat( data, ary, destofs, 0, num, multiply );
	}
	public float GetSample( int ind ) {
		return data[ind];
	}

	/// <summary>
	/// Counts the discarded samples into totalShifted, as ShiftSamples does.
	/// </summary>
	public void clear() {
		totalShifted += (UInt64)used;
		used = 0;
		speakerUserId = 0;
		speakerAppIntId = 0;

		persistenceTimer = 0f;
		syncChecked = false;
		syncDatas.Clear();
	}
	/// <summary>
	/// Returns null and changes nothing when num &gt; used. For syncDatas entries of 100 and 100,
	/// shifting 150 removes the first and leaves the second at 50; an entry exactly used up is
	/// removed.
	/// </summary>
	public float[] ShiftSamples( int num, bool resetWhenFinished = true ) {
		if ( num > used ) {
			return null;
		}
		var res = new float[num];
		for ( int i = 0 ; i < num ; i++ ) {
			res[i] = data[i];
		}

		int new_used = used - num;
		for ( int i = 0 ; i < new_used ; i++ ) {
			data[i] = data[num + i];
		}
		used -= num;
		totalShifted += (UInt64)num;

		if ( used == 0 && resetWhenFinished ) {
			speakerUserId = 0;
			speakerAppIntId = 0;
		}

		while ( syncDatas.Count > 0 ) {
			if ( syncDatas[0].num > num ) {
				syncDatas[0].num -= num;
				break;
			} else {
				num -= syncDatas[0].num;
				syncDatas.RemoveAt( 0 );
			}
		}

		return res;
	}

	/// <summary>
	/// Counts requested samples that were not served. Above 12000 while playing, it forces the
	/// jitter hold again and restarts the count.
	/// </summary>
	private void accumTotalSilencePushed( int num ) {
		totalSilencePushed += (UInt64)( num );
		if ( totalSilencePushed > 12000UL && !needToFillJitter ) {
			needToFillJitter = true;
			totalSilencePushed = 0;
		}
	}
	public float[] ShiftSamplesWithJitter( int num, bool resetWhenFinished = true ) {
		if ( needToFillJitter ) {
			if ( used >= jitterLen ) {
				needToFillJitter = false;
			} else {
				accumTotalSilencePushed( num );
				return null;
			}
		}

		if ( used == 0 ) {
			accumTotalSilencePushed( num );
			return null;
		}
		// On underrun, zeros are written from used up to jitterLen and counted as silence. used is
		// then set to num so the shift below succeeds. Example: used 300, jitterLen 1024, num 512
		// zeros 300..1023 (pushLen 724), and used becomes 512.
		if ( used < num ) {
			int pushLen = ( jitterLen - used );
			if ( pushLen < 0 ) {
				pushLen = 0;
			}
			for ( int i = used ; i < used + pushLen ; i++ ) {
				data[i] = 0f;
			}
			used = num;
			accumTotalSilencePushed( pushLen );
		}

		return ShiftSamples( num, resetWhenFinished );
	}
	/// <summary>
	/// Copies without removing; returns null when fewer than num samples lie between ofs and used.
	/// </summary>
	public float[] GetSamples( int ofs, int num ) {
		if ( num > ( used - ofs ) ) {
			return null;
		}
		var res = new float[num];
		for ( int i = 0 ; i < num ; i++ ) {
			res[i] = data[ofs + i];
		}
		return res;
	}
	public void CopySamples( float[] outary, int ofs, int num ) {
		for ( int i = 0 ; i < num ; i++ ) {
			outary[i] = data[ofs + i];
		}
	}
	public void AddSamplesTo( float[] outary, int ofs, int num ) {
		for ( int i = 0 ; i < num ; i++ ) {
			outary[i] += data[ofs + i];
		}
	}
	public void AddSamplesFrom( float[] inary, int ofs, int num ) {
		for ( int i = 0 ; i < num ; i++ ) {
			data[ofs + i] = inary[i];
		}
	}

	/// <summary>
	/// Mean square is doubled before the square root, so a full-scale sine (mean square 0.5) gives
	/// rms 1, i.e. 0 dB. Empty or all-zero input floors at -100.
	/// </summary>
	public double CalcDecibel() {
		if ( used == 0 ) {
			return -100;
		}
		double sum = 0;
		for ( int i = 0 ; i < used ; i++ ) {
			sum += ( data[i] * data[i] );
		}
		double rms = Math.Sqrt( sum / (double)used * 2 );
		if ( rms == 0 ) {
			return -100;
		}

		return 20 * Math.Log10( rms );
	}
	public static double CalcDecibel( float[] samples ) {
		if ( samples.Length == 0 ) {
			return -100;
		}
		double sum = 0;
		for ( int i = 0 ; i < samples.Length ; i++ ) {
			sum += ( samples[i] * samples[i] );
		}
		double rms = Math.Sqrt( sum / (double)samples.Length * 2 );
		if ( rms == 0 ) {
			return -100;
		}

		return 20 * Math.Log10( rms );
	}

	/// <summary>
	/// Takes magnitudes of bins 0..255 of a 512-point FFT over the first 512 samples. spectrum
	/// keeps its old values when fewer are queued.
	/// </summary>
	public void UpdateSpectrum() {
		// 先頭から使われている前提で、512個以上ないとスペクトラムを出せない
		if ( used < 512 ) {
			return;
		}

		var a = new Complex[512];
		for ( int i = 0 ; i < 512 ; i++ ) {
			a[i] = new Complex( data[i], 0 );
		}

		FFT.CalculateFFT( a, false );

		for ( int i = 0 ; i < 256 ; i++ ) {
			spectrum[i] = (float)( a[i].magnitude );
		}
	}
	/// <summary>
	/// Sum of squared bin differences; 0 means identical spectra.
	/// </summary>
	public double CompareSpectrum( SampleBuffer b ) {
		double res = 0;
		for ( int i = 0 ; i < 256 ; i++ ) {
			float diff = spectrum[i] - b.spectrum[i];
			res += ( diff * diff );
		}
		return res;
	}
	/// <summary>
	/// si is inclusive and ei exclusive.
	/// </summary>
	public double SumSpectrum( int si, int ei ) {
		double res = 0;
		for ( int i = si ; i < ei ; i++ ) {
			res += spectrum[i];
		}
		return res;
	}

	/// <summary>
	/// Hold-and-decay meter: timedMax 0 with lastPushPeak 0.5 becomes 0.45. Clearing lastPushPeak
	/// means a push is counted by one call only.
	/// </summary>
	public void UpdateTimed() {
		if ( lastPushPeak > timedMax ) {
			timedMax = lastPushPeak;
		}
		timedMax *= .9f;
		if ( timedMax < .000001f ) {
			timedMax = 0;
		}

		lastPushPeak = 0f;
	}

	/// <summary>
	/// ofs~ofs+num のサンプルにフェードインを適用
	/// ofs+numから後はそのままで、間はリニアに上がっていく
	/// </summary>
	public void FadeIn( int ofs, int num ) {
		// The multiplier runs from 0 up to (num-1)/num. The bound compares i, not ofs+i, against
		// used.
		for ( int i = 0 ; i < num ; i++ ) {
			if ( i >= used ) {
				break;
			}
			float multi = (float)i / num;
			data[ofs + i] *= multi;
		}
	}

	/// <summary>
	/// Largest absolute value among the first min(n, used) samples.
	/// </summary>
	public float CalcPeak( int n ) {
		float res = 0;
		for ( int i = 0 ; i < used ; i++ ) {
			if ( i >= n ) {
				break;
			}
			float v = Mathf.Abs( data[i] );
			if ( v > res ) {
				res = v;
			}
		}
		return res;
	}
}
