/*
 * Holds the SDK version numbers and the leading byte markers that tell the SDK's binary formats
 * apart, and builds and strips those headers. The Is… checks look only at a buffer's first bytes.
 * The Treat… methods either prepend headers for upload or split a downloaded buffer into header
 * fields and payload. Version strings are dot-joined hex parts that VersionCheck parses back,
 * comparing only the major part. GetBuildFlag reads IW_BuildFlags bits packed 32 to each int.
 */
using System;

//! バイナリ内共通データ
/*!
*! バンドル・VRM
*! アップロード・ダウンロード
*! SDK/Srv
*/

namespace IwSdk.Common.Constant
{
	public class IW_BinaryConstant
	{
		//! SDKバージョン番号_大
		public const int SDK_MAJOR = 0;
		//! SDKバージョン番号_中
		public const int SDK_MINOR = 3;
		//! SDKバージョン番号_小
		public const int SDK_REVISION = 1;

		//! SDKバージョン最小番号_大
		public const int SDK_MINIMUM_MAJOR = 0;
		//! SDKバージョン最小番号_中
		public const int SDK_MINIMUM_MINOR = 0;
		//! SDKバージョン最小番号_小
		public const int SDK_MINIMUM_REVISION = 1;

		//! バンドルヘッダのMBVT
		public static readonly byte[] IWBINARY_PREFIX = System.Text.Encoding.ASCII.GetBytes("MBVT");
		//! バンドルヘッダのCKLZ4
		public static readonly byte[] LZ4_PREFIX = System.Text.Encoding.ASCII.GetBytes("CKLZ4");
		//! 暗号VRMヘッダのVRMC
		public static readonly byte[] VRMC_PREFIX = System.Text.Encoding.ASCII.GetBytes("VRMC");
		//! UnityバンドルヘッダのUnityFS
		public static readonly byte[] UNITYFS_PREFIX = System.Text.Encoding.ASCII.GetBytes("UnityFS");
		//! WorldのStaticObject
		public static string IW_WORLD_STATIC_OBJECT = "IW_StaticObject";

		//! NearCastの範囲下限
		public const int NEARCAST_RANGE_MIN = 1;
		//! NearCastの範囲上限
		public const int NEARCAST_RANGE_MAX = 5;

		//! ギミックのバージョン
		public const int GIMMICK_VERSION = 1;
		//! トリガーのバージョン
		public const int TRIGGER_VERSION = 1;

		/*!
		* @~japanese
		* @brief アップロードの一時保存のフォルダ名
		*
		* Assets/UploadAssets
		* @~english
		* @brief Temporary storage folder name before the upload is complete
		*
		* Assets/UploadAssets
		* @~
		*/
		public const string UPLOAD_TEMP_ASSETFOLDER_NAME = "UploadAssets";

		//! バイナリがIwBundleかどうか
		public static bool IsIWBundle(byte[] origin)
		{
			// Null or too-short input reports no match rather than throwing, and only the leading
			// prefix bytes are compared. The three checks below work the same way, each with its
			// own prefix.
			if (origin == null || origin.Length < IWBINARY_PREFIX.Length)
				return false;

			for (int count = 0; count < IWBINARY_PREFIX.Length; count++)
			{
				if (IWBINARY_PREFIX[count] != origin[count]) return false;
			}

			return true;
		}

		//! バイナリがダウンロードした暗号VRMかどうか
		public static bool IsCryptedVRM(byte[] origin)
		{
			if (origin == null || origin.Length < VRMC_PREFIX.Length)
				return false;

			for (int count = 0; count < VRMC_PREFIX.Length; count++)
			{
				if (VRMC_PREFIX[count] != origin[count]) return false;
			}

			return true;
		}

		//! バイナリがUnityのAssetBundleかどうか
		public static bool IsUnityAssetBundle(byte[] origin)
		{
			if (origin == null || origin.Length < UNITYFS_PREFIX.Length)
				return false;

			for (int count = 0; count < UNITYFS_PREFIX.Length; count++)
			{
				if (UNITYFS_PREFIX[count] != origin[count]) return false;
			}

			return true;
		}

		//! バイナリがLZ4形式であるかどうか
		public static bool IsChnkedLZ4Bundle(byte[] origin)
		{
			if (origin == null || origin.Length < LZ4_PREFIX.Length)
				return false;

			for (int count = 0; count < LZ4_PREFIX.Length; count++)
			{
				if (LZ4_PREFIX[count] != origin[count]) return false;
			}

			return true;
		}


		//! バンドルにIwBundleヘッダとイニシャルベクトルをつける
		/*!
		* @param 圧縮されたバンドル
		* @param イニシャルベクトル
		* @return IwBundleのバイナリ
		*/
		public static byte[] TreatUploadByte(byte[] origin, byte[] iv)
		{
			// Layout is prefix, then the 4-byte iv length in machine byte order, then iv, then
			// origin. A 16-byte iv and a 100-byte origin give 4 + 4 + 16 + 100 = 124 bytes, with
			// the payload at offset 24.
			var length = IWBINARY_PREFIX.Length + origin.Length + iv.Length + 4;

			var vecData = BitConverter.GetBytes(iv.Length);

			var ret = new byte[length];
			System.Array.Copy(IWBINARY_PREFIX, ret, IWBINARY_PREFIX.Length);
			System.Array.Copy(vecData, 0, ret, IWBINARY_PREFIX.Length, 4);
			System.Array.Copy(iv, 0, ret, IWBINARY_PREFIX.Length + 4, iv.Length);
			System.Array.Copy(origin, 0, ret, IWBINARY_PREFIX.Length + 4 + iv.Length, origin.Length);

			return ret;
		}

		//! ダウンロードしたIwBundleからヘッダを省く
		/*!
		* @param ダウンロードしたIwBundleバイナリ
		* @param 省かれたイニシャルベクトルのサイズ
		* @param 省かれたイニシャルベクトル
		* @return ヘッダを除いたバイナリ
		*/
		public static byte[] TreatVtBundleDownloadByte(byte[] origin, out int ivSize, out byte[] ivArray)
		{
			// When the input is too short for the prefix and length field, it is returned
			// unchanged with no iv. The prefix bytes themselves are not compared here.
			if (origin.Length < (IWBINARY_PREFIX.Length + 4))
			{
				ivSize = 0;
				ivArray = null;
				return origin;
			}

			byte[] vecData = new byte[4];
			System.Array.Copy(origin, IWBINARY_PREFIX.Length, vecData, 0, 4);
			ivSize = BitConverter.ToInt32(vecData, 0);
			// A negative length, or one that runs past the end, also returns the input unchanged,
			// which keeps both copies in range. Example: 124 bytes with length 16 give iv bytes
			// 8..23 and 100 payload bytes from offset 24.
			if (ivSize < 0 || ivSize > origin.Length - (IWBINARY_PREFIX.Length + 4))
			{
				ivSize = 0;
				ivArray = null;
				return origin;
			}
			ivArray = new byte[ivSize];
			System.Array.Copy(origin, IWBINARY_PREFIX.Length + 4, ivArray, 0, ivSize);

			var size = origin.Length - (IWBINARY_PREFIX.Length + 4 + ivSize);
			var ret = new byte[size];

			System.Array.Copy(origin, IWBINARY_PREFIX.Length + 4 + ivSize, ret, 0, size);

			return ret;
		}

		//! ダウンロードした暗号完備VRMバイナリからヘッダを省く
		/*!
		* @param ダウンロードしたVRMバイナリ
		* @param 復号VRMのサイズ
		* @param 省かれたハッシュ
		* @param 省かれたアバターのジェンダー
		* @return 暗号VRMバイナリ
		*/
		public static byte[] TreatVtVRMDownloadByte(byte[] origin, ref uint fileSize, ref string hash, ref byte gender)
		{
			// The header is 4 + 4 + 4 + 64 + 1 = 77 bytes, with Str_UserID_Max at 64, so the
			// payload starts at byte 77.
			int checkSize = 0;
			//! VRMバイナリのヘッダ
			checkSize += VRMC_PREFIX.Length;
			//! 復号したファイルサイズ
			checkSize += sizeof(uint);
			//! ハッシュがいるかどうか
			checkSize += sizeof(uint);
			//! アバターのハッシュ
			checkSize += IW_ConstValue.Str_UserID_Max;
			//! アバターのジェンダー
			checkSize += sizeof(byte);

			// The outputs are reset first, so input under 77 bytes comes back unchanged with
			// fileSize 0, an empty hash and gender 0.
			fileSize = 0;
			hash = "";
			gender = 0;

			if (origin.Length < checkSize)
			{
				return origin;
			}

			int offset = 0;
			//! VRMバイナリのヘッダ
			offset += VRMC_PREFIX.Length;
			// Bytes 4..7 are skipped unread, and fileSize is read from bytes 8..11.
			offset += sizeof(uint);
			//! 復号したファイルサイズの取得
			fileSize = BitConverter.ToUInt32(origin, offset);
			offset += sizeof(uint);
			//! アバターのハッシュ
			byte[] hashArr = new byte[IW_ConstValue.Str_UserID_Max];
			System.Array.Copy(origin, offset, hashArr, 0, IW_ConstValue.Str_UserID_Max);
			// All 64 bytes are decoded as ASCII with no trimming, so any padding stays in the
			// string; gender is then the byte at offset 76.
			hash = System.Text.Encoding.ASCII.GetString(hashArr);
			offset += IW_ConstValue.Str_UserID_Max;
			//! アバターのジェンダー |0:unsetting|1:male|2:female|
			gender = origin[offset];
			offset += sizeof(byte);

			//! 復号対象の取得
			var size = origin.Length - checkSize;
			var ret = new byte[size];
			System.Array.Copy(origin, checkSize, ret, 0, size);

			return ret;
		}

		//! ファイル先頭にプレフィックスをつける
		/*!
		* @param 圧縮されたバンドル
		* @return IwBundleのバイナリ
		*/
		public static byte[] TreatUploadPrefixByte(byte[] origin, byte[] prefix)
		{
			var length = prefix.Length + origin.Length;
			var ret = new byte[length];
			System.Array.Copy(prefix, ret, prefix.Length);
			System.Array.Copy(origin, 0, ret, prefix.Length, origin.Length);

			return ret;
		}

		//! Chunkedバンドル用のプレフィックスのサイズを返す
		/*!
		* @param サイズ
		*/
		public static int GetChunkedPrefixSize()
		{
			return LZ4_PREFIX.Length;
		}

		//! 現在のBundleバージョン取得
		/*!
		* @return 現在のBundleバージョンのバイナリ
		* @sa
		* @date 2021/02/08 初版
		*/
		public static string MakeCurrentVersion()
		{
			// Each part is written in lowercase hex, so 0, 3, 1 gives "0.3.1" and a part of 10
			// would give "a".
			return SDK_MAJOR.ToString("x") + "." + SDK_MINOR.ToString("x") + "." + SDK_REVISION.ToString("x");
		}

		//! CPのメジャーバージョン取得
		/*!
		* @param フォーマットID
		* @return 運用に必要なメジャーバージョンのバイナリ
		* @sa
		* @date 2021/07/19 初版
		*/
		public static string MakeMinimumVersion(CategoryId type)
		{
			// The type argument does not affect the result, which is currently "0.0.1".
			return SDK_MINIMUM_MAJOR.ToString("x") + "." + SDK_MINIMUM_MINOR.ToString("x") + "." + SDK_MINIMUM_REVISION.ToString("x");
		}

		//! バージョンチェック
		/*!
		* @param チェック対象
		* @param 分解したメジャー番号
		* @param 分解したマイナー番号
		* @param 分解したリビジョン番号
		* @return 0:メジャー番号が一致|1:対象が新しい|-1:対象が古いかフォーマットが不正
		* @sa
		* @date 2021/07/19 初版
		*/
		public static int VersionCheck(string version, ref int rMajor, ref int rMinor, ref int rRevision)
		{
			// The outputs are zeroed first, so a -1 for a bad format leaves them at 0. A null
			// version throws from Split, which is outside the try.
			rMajor = rMinor = rRevision = 0;

			// プレハブのメジャー番号、マイナー番号を分解、比較して戻り値を決定する
			var prefabVersion = version.Split('.');
			if (prefabVersion.Length != 3)
			{
				return -1;
			}

			try
			{
				// AllowHexSpecifier accepts the hex written by MakeCurrentVersion but not a "0x"
				// prefix. Any parse failure falls into the catch and returns -1.
				var major = int.Parse(prefabVersion[0], System.Globalization.NumberStyles.AllowHexSpecifier);
				var minor = int.Parse(prefabVersion[1], System.Globalization.NumberStyles.AllowHexSpecifier);
				var revision = int.Parse(prefabVersion[2], System.Globalization.NumberStyles.AllowHexSpecifier);
				// Only the major part decides the result: with SDK_MAJOR 0, "0.9.0" returns 0 and
				// "1.0.0" returns 1. Minor and revision only come back through the refs.
				int result;
				//! 一致
				if (major == SDK_MAJOR)
				{
					result = 0;
				}
				//! 古い
				else if (major < SDK_MAJOR)
				{
					result = -1;
				}
				//! 新しい
				else
				{
					result = 1;
				}
				rMajor = major;
				rMinor = minor;
				rRevision = revision;
				return result;
			}
			catch{}
			return -1;
		}

		/// <summary>
		/// flag / 32 picks the int and flag % 32 picks the bit, so ChairIsGimmick (1) is bit 1 of
		/// val[0] and a flag of 33 would be bit 1 of val[1]. An array too short for that index
		/// returns false.
		/// </summary>
		public static bool GetBuildFlag(IW_BuildFlags flag, int[] val)
		{
			//! 配列サイズの判定
			int size = (int)flag / 32;
			if (val.Length <= size)
			{
				return false;
			}
			//! フラグの取り出し
			int value = val[size];
			int index = (int)flag % 32;
			return (value & (1 << index)) != 0;
		}
	}
}
