/*
 * Recognises DDS, KTX and ASTC texture data by its header and turns the payload into a Unity
 * Texture2D. Each format has a pair of methods. IsDDSHeader, IsKTXHeader or IsASTCHeader checks
 * the signature and reads the size, plus the format or block size where there is one. The matching
 * Make method strips the fixed-size header and uploads the remaining bytes with
 * LoadRawTextureData. The Is methods return 0 for null, too-short or unrecognised data. The Make
 * methods do no checks of their own, so they rely on the values and length that the Is method
 * accepted.
 */
using System;
using UnityEngine;

namespace Delta.Core.Utility
{
    public class TextureUtility
    {
        /// <summary>
        /// DDSヘッダサイズ
        /// </summary>
        private const int DDS_HEADER_SIZE = 128;
        /// <summary>
        /// KTXヘッダサイズ
        /// </summary>
        private const int KTX_HEADER_SIZE = 64;
        /// <summary>
        /// RGB
        /// </summary>
        private const int GL_RGB        = 0x1907;
        /// <summary>
        /// RGBA
        /// </summary>
        private const int GL_RGBA       = 0x1908;
        /// <summary>
        /// ASTCヘッダサイズ
        /// </summary>
        private const int ASTC_HEADER_SIZE = 16;

        /// <summary>
        /// ALZデータ展開前にDDS形式のデータであるかを判定
        /// </summary>
        /// <param name="result">判定対象データ配列</param>
        /// <param name="width">横幅</param>
        /// <param name="height">縦幅</param>
        /// <returns>リターンコードを返す</returns>
        public static int IsDDSHeader(byte[] result, out int width, out int height)
        {
            width = height = 0;
            // The length must exceed the header, so data holding only a header is rejected.
            if (result == null || result.Length <= DDS_HEADER_SIZE)
            {
                return 0;
            }
            // Offset 84 is the pixel-format FourCC in the DDS layout. Only DXT1 and DXT5 are
            // accepted; any other code, including other DXT variants, returns 0. Height is stored
            // before width, at offsets 12 and 16, and BitConverter reads both in native byte
            // order.
            if (result[84] == 'D' &&
                result[85] == 'X' &&
                result[86] == 'T')
            {
                if (result[87] == '1')
                {
                    height = BitConverter.ToInt32(result, 12);
                    width = BitConverter.ToInt32(result, 16);
                    return 1;
                }
                else if (result[87] == '5')
                {
                    height = BitConverter.ToInt32(result, 12);
                    width = BitConverter.ToInt32(result, 16);
                    return 5;
                }
            }
            return 0; 
        }

        /// <summary>
        /// テクスチャ作成
        /// </summary>
        /// <param name="result">画像バイト情報</param>
        /// <param name="width">画像横幅</param>
        /// <param name="height">画像縦幅</param>
        /// <param name="isDXT5">DDS DXT5圧縮の場合はtrue, DDS DXT1圧縮の場合はfalse</param>
        /// <returns></returns>
        public static Texture2D MakeDDSTexture(byte[] result, int width, int height ,bool isDXT5)
        {
            byte[] image = new byte[result.Length - DDS_HEADER_SIZE];

            System.Buffer.BlockCopy(result, DDS_HEADER_SIZE, image, 0, result.Length - DDS_HEADER_SIZE);

            Texture2D tex;
            // DXT compresses 4×4 blocks, so each side is padded up to the next multiple of four;
            // for example, 30×17 becomes 32×20. The raw data must then cover the padded size.
            if ((width % 4 != 0) || (height % 4 != 0))
            {
                // 4の倍数でない場合は拡張して取得.
                tex = new Texture2D(Mathf.CeilToInt((float)width / 4.0f) * 4, Mathf.CeilToInt((float)height / 4.0f) * 4, isDXT5 ? TextureFormat.DXT5 : TextureFormat.DXT1, false);
            }
            else
            {
                tex = new Texture2D(width, height, isDXT5 ? TextureFormat.DXT5 : TextureFormat.DXT1, false);
            }
            // The data is loaded as a single level with no mipmaps, and Apply uploads it.
            tex.LoadRawTextureData(image);
            tex.Apply();

            return tex;
        }

        /// <summary>
        /// ALZデータ展開前にKTX形式のデータであるかを判定
        /// </summary>
        /// <param name="result">判定対象データ配列</param>
        /// <param name="width">横幅</param>
        /// <param name="height">縦幅</param>
        /// <param name="format">画像フォーマット</param>
        /// <returns>リターンコードを返す</returns>
        public static int IsKTXHeader(byte[] result, out int width, out int height, out int format)
        {
            width = height = format = 0;
            if (result == null || result.Length <= KTX_HEADER_SIZE)
            {
                return 0;
            }
            // Only the first four bytes of the KTX identifier are compared. Offset 32 holds the
            // base internal format, which MakeKTXTexture later compares against GL_RGBA; offsets
            // 36 and 40 hold the pixel width and height.
            if (result[0] == 0xAB &&
                result[1] == 'K' &&
                result[2] == 'T' &&
                result[3] == 'X')
            {
                format = BitConverter.ToInt32(result, 32);
                width = BitConverter.ToInt32(result, 36);
                height = BitConverter.ToInt32(result, 40);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// テクスチャ作成
        /// </summary>
        /// <param name="result">画像バイト情報</param>
        /// <param name="width">画像横幅</param>
        /// <param name="height">画像縦幅</param>
        /// <param name="format">データフォーマット</param>
        /// <returns></returns>
        public static Texture2D MakeKTXTexture(byte[] result, int width, int height, int format)
        {
            // The pixel data is taken to start right after the 64-byte header and the four-byte
            // imageSize field, that is at offset 68.
            byte[] image = new byte[result.Length - KTX_HEADER_SIZE - 4];

            Buffer.BlockCopy(result, KTX_HEADER_SIZE + 4, image, 0, result.Length - KTX_HEADER_SIZE - 4);

            // Any format value other than GL_RGBA is loaded as ETC2 RGB.
            Texture2D tex = new Texture2D(width, height, format == GL_RGBA ? TextureFormat.ETC2_RGBA8 : TextureFormat.ETC2_RGB, false);

            tex.LoadRawTextureData(image);
            tex.Apply();

            return tex;
        }

        /// <summary>
        /// ALZデータ展開前にASTC形式のデータであるかを判定
        /// </summary>
        /// <param name="result">判定対象データ配列</param>
        /// <param name="width">横幅</param>
        /// <param name="height">縦幅</param>
        /// <param name="xblock">ブロック横数</param>
        /// <param name="yblock">ブロック縦数</param>
        /// <returns>リターンコードを返す</returns>
        public static int IsASTCHeader(byte[] result, out int width, out int height, out int xblock, out int yblock)
        {
            width = height = xblock = yblock = 0;
            if (result == null || result.Length <= ASTC_HEADER_SIZE)
            {
                return 0;
            }
            if (result[0] == 0x13 &&
                result[1] == 0xab &&
                result[2] == 0xa1 &&
                result[3] == 0x5c/* ?.ASTC_Data magic word */)
            {
                // Bytes 4 and 5 give the block width and height. Width and height then follow as
                // three-byte little-endian values; for example, bytes 7 to 9 reading 00 04 00 give
                // 1024.
                xblock = result[4]; // blockdim_x
                yblock = result[5]; // blockdim_y

                width = result[7] + (result[8] << 8) + (result[9] << 16);
                height = result[10] + (result[11] << 8) + (result[12] << 16);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// テクスチャ作成
        /// </summary>
        /// <param name="result">画像バイト情報</param>
        /// <param name="width">画像横幅</param>
        /// <param name="height">画像縦幅</param>
        /// <param name="xblock">ブロック横数</param>
        /// <param name="yblock">ブロック縦数</param>
        /// <returns></returns>
        /// ※ちなみに、元のバイナリデータを取得してからデコードする処理にすると、ファイル容量が160KB → 92KBに削減できた 104KBはDDS_DXT1なのでジャケット容量は体感40%カットといったところか
        public static Texture2D MakeASTCTexture(byte[] result, int width, int height, int xblock, int yblock)
        {
            // Only square blocks of 4, 5, 6, 8 or 12 map to a TextureFormat; any other size
            // returns null, so callers must handle a null texture.
            if (xblock != yblock)
            {
                return null;
            }
                      
            byte[] image = new byte[result.Length - ASTC_HEADER_SIZE];

            System.Buffer.BlockCopy(result, ASTC_HEADER_SIZE, image, 0, result.Length - ASTC_HEADER_SIZE);

            TextureFormat texFormat = TextureFormat.RGB24;

            switch ((int)xblock)
            {
                case 4:
                    texFormat = TextureFormat.ASTC_4x4;
                    break;
                case 5:
                    texFormat = TextureFormat.ASTC_5x5;
                    break;
                case 6:
                    texFormat = TextureFormat.ASTC_6x6;
                    break;
                case 8:
                    texFormat = TextureFormat.ASTC_8x8;
                    break;
                case 12:
                    texFormat = TextureFormat.ASTC_12x12;
                    break;
                default:
                    return null; // ブロック数が指定外
            }


            Texture2D tex;
            if (texFormat == TextureFormat.RGB24)
            {
                return null;
            }
            else
            {
                tex = new Texture2D(width, height, texFormat, false);
            }

            tex.LoadRawTextureData(image);
            tex.Apply();

            return tex;
        }
    }
}
