/*
 * Holds a table of UTF-8 bytes split into 41 contiguous slices and hands each slice out as a
 * string on demand. The static constructor first creates the cache array and turns the stored
 * table into plain UTF-8 in place. After that, each GetStringN accessor decodes its own slice on
 * first use, stores the result in the cache, and returns the cached copy from then on. Any
 * GetStringN call triggers the static constructor before it reads the fields, so the table is
 * always prepared before any slice is read.
 */
using System.Runtime.InteropServices;
using System.Security;
namespace Private {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class PrivateClass {
		/// <summary>
		/// Filled in the static constructor and transformed in place there. Every GetStringN offset
		/// and length refers to byte positions in the array after that transform.
		/// </summary>
		internal static byte[] PrivateData;
		/// <summary>
		/// Cache with one slot per accessor, indices 0 to 40. A null slot means that slice has not
		/// been decoded yet.
		/// </summary>
		internal static string[] PrivateArray;
		/// <summary>
		/// Decodes `length` bytes from `start` and stores the result in slot `ni`. It returns the
		/// new string so a caller can use it straight from the `??` expression.
		/// </summary>
		static string PrivateGetter(int ni, int start, int length) {
			string item = System.Text.Encoding.UTF8.GetString(PrivateData, start, length);
			// The stored value is never null, so later calls for the same slot return it without
			// decoding again. Two threads arriving together may both decode the slot, but each
			// writes an equal string.
			PrivateArray[ni] = item;
			return item;
		}
		
		/// <summary>
		/// Slices are laid end to end. This one covers bytes 0 to 18, and GetString1 starts at 19 =
		/// 0 + 19. Each later start is the previous start plus the previous length, and the last
		/// slice ends at 1054 + 25 = 1079, the table's full size. Changing one slice's length
		/// therefore shifts every start after it.
		/// </summary>
		public static string GetString0() { return PrivateArray[0] ?? PrivateGetter(0,0,19); }
		public static string GetString1() { return PrivateArray[1] ?? PrivateGetter(1,19,38); }
		public static string GetString2() { return PrivateArray[2] ?? PrivateGetter(2,57,36); }
		public static string GetString3() { return PrivateArray[3] ?? PrivateGetter(3,93,43); }
		public static string GetString4() { return PrivateArray[4] ?? PrivateGetter(4,136,31); }
		public static string GetString5() { return PrivateArray[5] ?? PrivateGetter(5,167,33); }
		public static string GetString6() { return PrivateArray[6] ?? PrivateGetter(6,200,20); }
		public static string GetString7() { return PrivateArray[7] ?? PrivateGetter(7,220,19); }
		public static string GetString8() { return PrivateArray[8] ?? PrivateGetter(8,239,29); }
		public static string GetString9() { return PrivateArray[9] ?? PrivateGetter(9,268,38); }
		public static string GetString10() { return PrivateArray[10] ?? PrivateGetter(10,306,27); }
		public static string GetString11() { return PrivateArray[11] ?? PrivateGetter(11,333,38); }
		public static string GetString12() { return PrivateArray[12] ?? PrivateGetter(12,371,47); }
		public static string GetString13() { return PrivateArray[13] ?? PrivateGetter(13,418,47); }
		public static string GetString14() { return PrivateArray[14] ?? PrivateGetter(14,465,35); }
		public static string GetString15() { return PrivateArray[15] ?? PrivateGetter(15,500,19); }
		public static string GetString16() { return PrivateArray[16] ?? PrivateGetter(16,519,15); }
		public static string GetString17() { return PrivateArray[17] ?? PrivateGetter(17,534,14); }
		public static string GetString18() { return PrivateArray[18] ?? PrivateGetter(18,548,13); }
		public static string GetString19() { return PrivateArray[19] ?? PrivateGetter(19,561,13); }
		public static string GetString20() { return PrivateArray[20] ?? PrivateGetter(20,574,27); }
		public static string GetString21() { return PrivateArray[21] ?? PrivateGetter(21,601,20); }
		public static string GetString22() { return PrivateArray[22] ?? PrivateGetter(22,621,14); }
		public static string GetString23() { return PrivateArray[23] ?? PrivateGetter(23,635,17); }
		public static string GetString24() { return PrivateArray[24] ?? PrivateGetter(24,652,31); }
		public static string GetString25() { return PrivateArray[25] ?? PrivateGetter(25,683,30); }
		public static string GetString26() { return PrivateArray[26] ?? PrivateGetter(26,713,35); }
		public static string GetString27() { return PrivateArray[27] ?? PrivateGetter(27,748,33); }
		public static string GetString28() { return PrivateArray[28] ?? PrivateGetter(28,781,32); }
		public static string GetString29() { return PrivateArray[29] ?? PrivateGetter(29,813,14); }
		public static string GetString30() { return PrivateArray[30] ?? PrivateGetter(30,827,27); }
		public static string GetString31() { return PrivateArray[31] ?? PrivateGetter(31,854,24); }
		public static string GetString32() { return PrivateArray[32] ?? PrivateGetter(32,878,35); }
		public static string GetString33() { return PrivateArray[33] ?? PrivateGetter(33,913,31); }
		public static string GetString34() { return PrivateArray[34] ?? PrivateGetter(34,944,11); }
		public static string GetString35() { return PrivateArray[35] ?? PrivateGetter(35,955,36); }
		public static string GetString36() { return PrivateArray[36] ?? PrivateGetter(36,991,17); }
		/// <summary>
		/// A one-byte slice. UTF-8 decodes it to a one-character string, provided that byte is
		/// below 128 after the transform.
		/// </summary>
		public static string GetString37() { return PrivateArray[37] ?? PrivateGetter(37,1008,1); }
		public static string GetString38() { return PrivateArray[38] ?? PrivateGetter(38,1009,38); }
		public static string GetString39() { return PrivateArray[39] ?? PrivateGetter(39,1047,7); }
		public static string GetString40() { return PrivateArray[40] ?? PrivateGetter(40,1054,25); }
		/// <summary>
		/// Runs once, before the first access to either static field. Any change here also changes
		/// what every accessor returns.
		/// </summary>
		static PrivateClass() {
			// Sized to match the 41 accessors. An accessor with an index of 41 or higher would
			// throw IndexOutOfRangeException.
			PrivateArray = new string[41];
			// The declared size must equal the number of listed values, or the code does not
			// compile. The values here are the stored form; readable UTF-8 exists only after the
			// loop below has run.
			PrivateData = new byte[1079] {229,219,221,218,253,219,222,200,195,206,201,207,193,247,200,196,195,222,202,252,204,205,211,207,136,147,214,208,223,219,209,209,170,255,231,169,239,227,224,226,225,226,244,228,166,200,244,240,233,222,246,250,241,251,249,239,188,214,226,227,249,229,174,181,140,138,129,133,139,139,204,153,141,195,137,143,143,147,141,132,150,146,130,156,222,154,146,158,157,151,149,131,216,178,134,135,165,185,242,233,168,174,165,161,167,167,224,181,169,231,165,169,182,180,187,184,170,186,252,144,189,189,191,179,191,163,149,160,
78,66,71,106,66,70,92,3,107,77,70,78,28,7,71,77,91,85,95,80,80,88,28,89,87,80,95,85,83,23,87,93,107,101,102,108,98,124,34,72,112,113,111,115,60,39,98,100,115,119,125,125,62,107,115,61,97,103,113,99,98,55,102,112,9,4,26,13,7,1,11,67,43,13,6,14,92,71,23,17,27,9,12,89,29,30,12,9,7,1,21,95,63,25,18,26,112,107,59,61,33,63,108,46,35,51,52,52,52,34,106,0,40,41,55,43,100,127,58,60,59,63,53,53,118,35,59,
117,238,196,248,219,193,204,201,222,209,198,196,143,227,213,214,202,200,129,152,223,223,214,208,216,214,147,196,222,150,214,216,217,229,232,233,253,235,175,195,253,247,240,196,228,229,232,224,224,232,181,221,235,236,240,238,167,178,245,241,248,250,242,240,181,158,132,200,160,128,134,152,132,131,143,137,155,131,162,150,151,149,137,194,217,152,158,149,145,151,151,208,133,153,215,149,153,166,164,171,168,186,170,236,191,171,173,167,225,164,178,162,163,191,169,247,156,172,173,179,175,232,243,182,176,191,187,177,177,
10,95,71,9,99,64,66,66,64,74,84,96,83,67,77,74,121,87,81,73,16,124,78,88,83,71,85,114,90,94,68,29,35,37,77,123,124,96,126,55,34,101,97,104,106,98,96,37,110,116,56,117,113,126,120,61,113,124,125,97,121,121,113,123,30,75,7,15,78,46,25,9,11,12,51,14,19,21,7,0,84,91,40,21,31,6,92,31,7,21,22,20,4,87,7,29,37,57,60,40,41,42,98,109,18,47,33,56,21,38,41,53,54,62,43,100,126,11,51,41,51,63,7,35,63,35,49,6,
203,198,216,197,203,220,145,141,240,198,205,192,207,201,247,196,215,203,212,220,205,130,156,251,192,210,221,212,229,214,217,197,230,238,251,180,174,205,249,235,228,230,242,194,233,242,234,241,167,187,219,245,247,239,207,252,255,227,252,244,229,170,180,197,134,138,145,201,138,138,128,140,155,134,132,207,198,183,136,132,131,168,153,148,142,147,153,142,207,211,177,157,154,152,131,144,174,155,164,168,183,156,173,160,178,175,165,178,251,231,128,160,182,186,161,138,191,178,172,177,183,160,237,241,151,187,184,186,
93,103,73,78,125,78,65,93,78,70,83,28,99,85,86,74,72,1,24,95,95,86,80,88,86,19,68,94,22,83,81,86,101,111,109,41,108,122,106,107,103,113,46,86,103,117,109,107,115,117,127,35,62,73,115,116,113,118,68,112,100,112,113,97,74,2,27,73,0,26,0,1,76,38,18,19,9,21,94,69,28,26,17,21,27,27,92,9,29,83,20,20,21,24,16,16,106,61,39,32,45,42,108,
41,35,55,33,111,3,53,54,42,40,97,120,63,63,54,48,56,54,115,36,62,118,39,56,52,211,139,222,198,199,204,201,141,198,194,212,192,136,135,246,192,201,222,204,153,210,208,207,201,146,197,223,216,213,210,148,197,235,232,227,236,250,161,172,196,236,231,229,249,187,167,201,228,226,215,247,234,234,214,242,249,247,235,173,177,210,242,248,244,147,142,140,187,139,140,131,155,135,145,153,178,143,139,129,139,142,175,145,148,155,194,185,143,128,156,130,203,214,184,
132,128,185,235,137,153,135,239,165,190,226,173,181,173,170,233,129,183,168,180,170,227,254,177,179,253,181,182,164,241,187,190,183,167,69,91,64,70,64,74,12,78,77,78,80,78,72,66,74,81,20,126,74,75,81,77,6,29,92,92,16,86,83,67,20,69,102,106,113,108,124,47,111,98,111,115,111,111,99,105,112,43,74,105,125,106,123,107,38,61,105,35,109,84,100,101,123,103,80,75,14,8,7,3,9,9,66,23,15,65,15,9,13,17,19,26,20,16,4,26,92,25,23,16,31,21,19,5,90,48,56,57,39,
59,116,111,3,61,55,48,5,51,52,40,54,109,115,30,42,43,49,45,102,125,52,50,57,61,51,51,116,33,197,139,201,197,194,192,207,204,214,198,128,211,207,201,195,133,216,206,222,223,219,205,146,248,224,225,255,227,140,151,221,219,252,234,228,224,234,175,226,248,239,225,229,243,166,232,226,165,249,243,249,247,240,250,240};
			// Must run exactly once. The same XOR applied a second time would restore the stored
			// form, because x ^ k ^ k == x.
			for(int i = 0; i < PrivateData.Length; ++i) {
				// The key depends on position: index ^ 170, cut to its low 8 bits by the byte
				// cast. For example, at index 300 the key is 300 ^ 170 = 390, and the cast keeps
				// 390 − 256 = 134. As a result, the same stored value decodes differently at
				// different positions.
				PrivateData[i] = (byte)(PrivateData[i] ^ i ^ 170);
			}
			
		}
	}

}
