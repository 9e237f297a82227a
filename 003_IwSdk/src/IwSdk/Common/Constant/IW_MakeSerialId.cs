/*
 * Puts the SerialIdUpper value in the upper 16 bits and assign below it.
 */
using UnityEngine;
using System;

//! シリアルIDの作成
/*!
*! 物体認識
*!
*/

namespace IwSdk.Common.Constant
{
	public class IW_MakeSerialId
	{
		public static uint MakeSerialId(SerialIdUpper tp, UInt16 assign)
		{
			return ((uint)tp << 16) + assign;
		}
	}
}
