/*
 * Rate-limits network sends for synchronized values, each registered under a ushort offset.
 * AddFactor picks a FactorUnit subclass by reflection from the value type. UpdateValue then adds
 * the size of each change, measured by that subclass's Compute, to an accumulated factor and
 * stores the new value. SendRequest returns true and resets the factor when the factor plus a time
 * bonus exceeds the unit's Threshold and its minimum interval has passed, or when forced. The
 * caller then takes GetSendBuffer to serialize the current value, in the same byte layouts the
 * static Unpack methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IWPriorityFactor
{
	/// <summary>
	///  セットする座標に対しての比較閾値。
	/// </summary>
	public const float POS_THRESHOLD = 0.1f;	
	
	public const float ROT_THRESHOLD = 0.1f;

	public const float TRANSFORM_THRESHOLD = 0.1f;
	
	public const float TRANSFORM_VELOCITY_THRESHOLD = 0.1f;
	
	
	public const float ANGULAR_VELOCITY_THRESHOLD = 0.1f;
	public const float MAX_ANGULAR_VELOCITY_THRESHOLD = 0.1f;
	
	public const float VOICE_THRESHOLD = 0.1f;

	public const float TIME_WEIGHT = 0.1f;

	/// <summary>
	/// Byte sizes of each serialized form: TRANSFORM_LEN is six floats plus one int (6×4+4 = 28),
	/// and PARENT_INFO_LEN adds an 8-byte id and a 1-byte bool (28+8+1 = 37).
	/// </summary>
	public const int BOOLEAN_LEN = 1;
	public const int INT_LEN = 4;
	public const int FLOAT_LEN = 4;
	public const int VECTOR3_LEN = 12;
	public const int TRANSFORM_LEN = 28;
	public const int TRANSFORM_VELOCITY_LEN = 28;
	public const int PARENT_INFO_LEN = 37;
	
	public enum MoveType
	{
		GlobalWalk,
		GlobalRun,
		LocalWalk,
		LocalRun,
		// 以降、テレポート
		GlobalTeleport,
		LocalTeleport
	}

	public static bool IsTeleport(MoveType moveType)
	{
		return moveType is MoveType.GlobalTeleport or MoveType.LocalTeleport;
	}
	
	public static bool IsLocal(MoveType moveType)
	{
		return moveType is MoveType.LocalWalk or MoveType.LocalRun or MoveType.LocalTeleport;
	}

	/// <summary>
	/// Defined as not IsLocal, so GlobalTeleport counts as global, and so does any int cast to
	/// MoveType that matches no named value.
	/// </summary>
	public static bool IsGlobal(MoveType moveType)
	{
		return !IsLocal(moveType);
	}

	private Dictionary<ushort, FactorCheck> factors = new Dictionary<ushort, FactorCheck>();
	private float lastCheckTime;

	/// <summary>
	/// Inside IWPriorityFactor this struct hides UnityEngine.Transform, so a plain Transform in
	/// this class means this struct.
	/// </summary>
	public struct Transform
	{
		public Vector3 Pos;
		public Vector3 Rot;
		public int moveType;
	}

	public struct TransformParent
	{
		public Vector3 Pos;
		public Vector3 Rot;
		public int moveType;
		public ulong SyncObjId;
		public bool isAttach;
	}
	
	public struct TransformVelocity
	{
		public Vector3 Velocity;
		public Vector3 AngularVelocity;
		public float MaxAngularVelocity;
	}

	/// <summary>
	/// Reads three 4-byte floats at offsets 0, 4 and 8, the VECTOR3_LEN layout that
	/// Vector3Factor.SendBuffer writes.
	/// </summary>
	public static void Unpack(ref Vector3 v, byte[] data)
	{
		v.x = MrsGen.get_f32(data, 0);
		v.y = MrsGen.get_f32(data, 4);
		v.z = MrsGen.get_f32(data, 8);
	}
	
	public static void Unpack(ref Transform t, byte[] data)
	{
		t.Pos.x = MrsGen.get_f32(data, 0);
		t.Pos.y = MrsGen.get_f32(data, 4);
		t.Pos.z = MrsGen.get_f32(data, 8);
		t.Rot.x = MrsGen.get_f32(data, 12);
		t.Rot.y = MrsGen.get_f32(data, 16);
		t.Rot.z = MrsGen.get_f32(data, 20);
		t.moveType = MrsGen.get_i32(data, 24);
	}

	public static void Unpack(ref TransformVelocity t, byte[] data)
	{
		t.Velocity.x = MrsGen.get_f32(data, 0);
		t.Velocity.y = MrsGen.get_f32(data, 4);
		t.Velocity.z = MrsGen.get_f32(data, 8);
		t.AngularVelocity.x = MrsGen.get_f32(data, 12);
		t.AngularVelocity.y = MrsGen.get_f32(data, 16);
		t.AngularVelocity.z = MrsGen.get_f32(data, 20);
		t.MaxAngularVelocity = MrsGen.get_f32(data, 24);
	}
	
	/// <summary>
	/// Same first 28 bytes as the Transform layout, then SyncObjId as 8 bytes at 28 and isAttach as
	/// 1 byte at 36, matching TransformParentFactor.SendBuffer.
	/// </summary>
	public static void Unpack(ref TransformParent t, byte[] data)
	{
		t.Pos.x = MrsGen.get_f32(data, 0);
		t.Pos.y = MrsGen.get_f32(data, 4);
		t.Pos.z = MrsGen.get_f32(data, 8);
		t.Rot.x = MrsGen.get_f32(data, 12);
		t.Rot.y = MrsGen.get_f32(data, 16);
		t.Rot.z = MrsGen.get_f32(data, 20);
		t.moveType = MrsGen.get_i32(data, 24);
        t.SyncObjId = MrsGen.get_u64(data, 28);
        t.isAttach = MrsGen.get_bool(data, 36);
    }

	/// <summary>
	/// データを送信する必要があるかどうか
	/// </summary>
	/// <returns></returns>
	public bool SendRequest(ushort offset, ref float pf, bool force = false)
	{
		// An offset that was never registered returns false and leaves pf unchanged.
		if (factors.ContainsKey(offset))
		{
			float now = Time.realtimeSinceStartup;
			// lastCheckTime is shared by all offsets of this instance and moves only on a
			// successful send. The time bonus therefore grows from the last send of any offset,
			// counted from application start at first.
			float timeFactor = now - lastCheckTime;
			bool req = factors[offset].SendRequest(ref pf, now, timeFactor, force);
			if (req)
			{
				lastCheckTime = now;
			}
			return req;
		}
		return false;
	}

	public void AddFactor<T>(ushort offset, float threshold)
	{
		// A repeated offset is ignored, keeping the first factor and its threshold.
		if (!factors.ContainsKey(offset))
		{
			// Example: T = Vector3 looks up IWPriorityFactor+Vector3Factor. T = float looks up
			// SingleFactor and int looks up Int32Factor, because typeof(T).Name gives the CLR
			// names Single and Int32. A T with no matching nested class only logs an error.
			string className = GetType().Name + "+" + typeof(T).Name + "Factor";
			Type factorType = Type.GetType(className);
			if (factorType != null)
			{
				FactorUnit<T> factor = Activator.CreateInstance(factorType) as FactorUnit<T>;
				factor.Threshold = threshold ;
				factors.Add(offset, factor);
			}
			else
			{
				Debug.LogError("AddFactor Fail. No this type: " + className);
			}
		}
	}

	public void UpdateValue<T>(ushort offset, T value)
	{
		if (factors.ContainsKey(offset))
		{
			// The as-cast yields null when T differs from the type given to AddFactor, so such a
			// call does nothing, and GetValue likewise returns default(T).
			FactorUnit<T> factor = factors[offset] as FactorUnit<T>;
			if (factor != null)
			{
				factor.UpdateValue(value);
			}
		}
	}

	public void AddValueFactor(ushort offset, float f)
	{
		if (factors.ContainsKey(offset))
		{
			FactorCheck factor = factors[offset];
			if (factor != null)
			{
				// Adds straight to the accumulated factor, bypassing Compute and leaving Value
				// unchanged.
				factor.AddValueFactor(f);
			}
		}
	}

	public void SetValueFactor(ushort offset, float f)
	{
		if (factors.ContainsKey(offset))
		{
			FactorCheck factor = factors[offset];
			if (factor != null)
			{
				factor.SetValueFactor(f);
			}
		}
	}

	public float GetValueFactor(ushort offset)
	{
		if (factors.ContainsKey(offset))
		{
			FactorCheck factor = factors[offset];
			if (factor != null)
			{
				return factor.GetValueFactor();
			}
		}
		return 0.0f;
	}

	public T GetValue<T>(ushort offset)
	{
		if (factors.ContainsKey(offset))
		{
			FactorUnit<T> factor = factors[offset] as FactorUnit<T>;
			if (factor != null)
			{
				return factor.Value;
			}
		}
		return default;
	}

	public byte[] GetSendBuffer(ushort offset)
	{
		if (factors.ContainsKey(offset))
		{
			return factors[offset].SendBuffer();
		}
		return null;
	}

	public double GetSendTimeThreshold(ushort offset)
	{
		if (factors.ContainsKey(offset))
		{
			return factors[offset].sendTimeThreshold;
		}
		return 0.0;
	}

	public void SetSendTimeThreshold(ushort offset, double sendTimeThreshold)
	{
		if (factors.ContainsKey(offset))
		{
			// sendTimeThreshold is this offset's minimum gap in seconds between sends, 0.5 by
			// default; 0 lets the interval test pass whenever any time has passed since the last
			// send.
			factors[offset].sendTimeThreshold = sendTimeThreshold;
		}
	}

	/// <summary>
	/// Base holding the accumulated factor, the threshold and the time of the last send. Its
	/// SendBuffer returns null, so GetSendBuffer yields null for a class that does not override it.
	/// </summary>
	private class FactorCheck
	{
		public const double SEND_TIME_THRESHOLD = 0.5;

		private double sendTimeThreshold_ = SEND_TIME_THRESHOLD;

		public double sendTimeThreshold {
			get { return sendTimeThreshold_; }
			set { sendTimeThreshold_ = value; }
		}
		
		public double lastSend;
		public float factor;
		public float Threshold;
		
		public virtual byte[] SendBuffer()
		{
			// Undefined
			return null;
		}

		public void AddValueFactor(float f)
		{
			factor += f;
		}
    
		public void SetValueFactor(float f)
		{
			factor = f;
		}
		
		public float GetValueFactor()
		{
			return factor;
		}
	
		/// <summary>
		/// Example: Threshold 0.1, factor 0.05 and 0.6 s since the last check give 0.05 + 0.6×0.1 =
		/// 0.11 &gt; 0.1. If more than sendTimeThreshold has also passed since this offset's
		/// lastSend, it sends. pf receives the factor before the reset, and force skips both tests.
		/// </summary>
		public bool SendRequest(ref float pf, float now, float timeFactor, bool force = false)
		{
			pf = factor;
			bool isZoa = (factor + timeFactor * TIME_WEIGHT) > Threshold;
			bool isZat = (now - lastSend) > sendTimeThreshold_;
			if (force || (isZoa && isZat))
			{
				factor = 0.0f;
				lastSend = now;
				return true;
			}
			return false;
		}
	}

	private class FactorUnit<T> : FactorCheck
	{
		public T Value;

		public virtual float Compute(T newValue)
		{
			// Dummy
			return 0;
		}
	
		public void UpdateValue(T newValue)
		{
			float f = Compute(newValue);
			// 差分が小さすぎる場合は無視
			if (f > 0 && f < 0.0001f) f = 0;
			// The factor grows across updates until a send resets it, so small moves add up: ten
			// updates of 0.02 reach 0.2 and pass a 0.1 threshold.
			factor += f;
			Value = newValue;
		}
    
	}

	private class Vector3Factor : FactorUnit<Vector3>
	{
		public override float Compute(Vector3 newValue)
		{
			return Vector3.Distance(Value, newValue);
		}
		
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[VECTOR3_LEN];
			MrsGen.set_f32(buf, 0, Value.x);
			MrsGen.set_f32(buf, 4, Value.y);
			MrsGen.set_f32(buf, 8, Value.z);
			return buf;
		}
		
	}
	
	private class QuaternionFactor : FactorUnit<Quaternion>
	{
		public override float Compute(Quaternion newValue)
		{
			// The angle comes back in degrees and is converted to radians, so a 90° turn adds
			// about 1.571 to the factor.
			return Quaternion.Angle(newValue, this.Value) * Mathf.Deg2Rad;
		}
		
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[VECTOR3_LEN];
			// Sent as three Euler angles in degrees, which Unity reports in the range 0 to 360,
			// not as the four quaternion components.
			MrsGen.set_f32(buf, 0, Value.eulerAngles.x);
			MrsGen.set_f32(buf, 4, Value.eulerAngles.y);
			MrsGen.set_f32(buf, 8, Value.eulerAngles.z);
			return buf;
		}
	}

	private class SingleFactor : FactorUnit<float>
	{
		public override float Compute(float newValue)
		{
			return Mathf.Abs(newValue - Value);
		}
    
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[FLOAT_LEN];
			MrsGen.set_f32(buf, 0, Value);
			return buf;
		}
	}
    
	private class BooleanFactor : FactorUnit<bool>
	{
		public override float Compute(bool newValue)
		{
			// Any change returns float.MaxValue, which exceeds every finite threshold. A second
			// change before a send overflows the sum to positive infinity, which still compares
			// greater. Int32Factor follows the same rule.
			if (newValue != Value)
			{
				return float.MaxValue;
			}
			else return 0;
		}
    
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[BOOLEAN_LEN];
			MrsGen.set_bool(buf, 0, Value);
			return buf;
		}
	}
    
	private class Int32Factor : FactorUnit<int>
	{
		public override float Compute(int newValue)
		{
			if (newValue != Value)
			{
				return float.MaxValue;
			}
			else return 0;
		}
    
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[INT_LEN];
			MrsGen.set_i32(buf, 0, Value);
			return buf;
		}
	}

	private class TransformFactor : FactorUnit<Transform>
	{
		public override float Compute(Transform newValue)
		{
			// Example: a 0.05 move plus a 3° turn gives 0.05 + 0.0524 ≈ 0.102, enough for a 0.1
			// threshold. moveType adds nothing, so a change in it alone goes out only when
			// movement, elapsed time or force triggers a send.
			float len = Vector3.Distance(Value.Pos, newValue.Pos);
			float rot = Quaternion.Angle(Quaternion.Euler(this.Value.Rot), Quaternion.Euler(newValue.Rot));
			return len + rot * Mathf.Deg2Rad;
		}
		
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[TRANSFORM_LEN];
			MrsGen.set_f32(buf, 0, Value.Pos.x);
			MrsGen.set_f32(buf, 4, Value.Pos.y); 
			MrsGen.set_f32(buf, 8, Value.Pos.z);
			MrsGen.set_f32(buf, 12, Value.Rot.x);
			MrsGen.set_f32(buf, 16, Value.Rot.y);
			MrsGen.set_f32(buf, 20, Value.Rot.z);
			MrsGen.set_i32(buf, 24, Value.moveType);
			return buf;
		}
	}

	private class TransformVelocityFactor : FactorUnit<TransformVelocity>
	{
		public override float Compute(TransformVelocity newValue)
		{
			float len = Vector3.Distance(Value.Velocity, newValue.Velocity);
			// The angular velocity difference is scaled by Deg2Rad like a rotation, while the
			// linear velocity and MaxAngularVelocity differences are added unscaled.
			float rot = Vector3.Distance(Value.AngularVelocity, newValue.AngularVelocity);
			float maxRot = Mathf.Abs(Value.MaxAngularVelocity - newValue.MaxAngularVelocity);
			return len + rot * Mathf.Deg2Rad + maxRot;
		}
		
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[TRANSFORM_VELOCITY_LEN];
			MrsGen.set_f32(buf, 0, Value.Velocity.x);
			MrsGen.set_f32(buf, 4, Value.Velocity.y); 
			MrsGen.set_f32(buf, 8, Value.Velocity.z);
			MrsGen.set_f32(buf, 12, Value.AngularVelocity.x); 
			MrsGen.set_f32(buf, 16, Value.AngularVelocity.y);
			MrsGen.set_f32(buf, 20, Value.AngularVelocity.z);
			MrsGen.set_f32(buf, 24, Value.MaxAngularVelocity);
			return buf;
		}
	}
	
	private class TransformParentFactor : FactorUnit<TransformParent>
	{
		public override float Compute(TransformParent newValue)
		{
			// Only Pos and Rot are measured, so changes to SyncObjId, isAttach or moveType add
			// nothing to the factor.
			float len = Vector3.Distance(Value.Pos, newValue.Pos);
			float rot = Quaternion.Angle(Quaternion.Euler(this.Value.Rot), Quaternion.Euler(newValue.Rot));
			return len + rot * Mathf.Deg2Rad;
		}
		
		public override byte[] SendBuffer()
		{
			byte[] buf = new byte[PARENT_INFO_LEN];
			MrsGen.set_f32(buf, 0, Value.Pos.x);
			MrsGen.set_f32(buf, 4, Value.Pos.y); 
			MrsGen.set_f32(buf, 8, Value.Pos.z);
			MrsGen.set_f32(buf, 12, Value.Rot.x);
			MrsGen.set_f32(buf, 16, Value.Rot.y);
			MrsGen.set_f32(buf, 20, Value.Rot.z);
			MrsGen.set_i32(buf, 24, Value.moveType);
			MrsGen.set_u64(buf, 28, Value.SyncObjId);
            MrsGen.set_bool(buf, 36, Value.isAttach);
			return buf;
		}
	}
}
