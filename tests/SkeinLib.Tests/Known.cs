/*
 * Shared fixtures: expected outputs as lowercase hex, and small inputs. Each input property builds
 * a new array on every read, so a test that changes one cannot affect another.
 */
using System;
using System.Text;

namespace SkeinLib.Tests
{
    /// <summary>
    /// Skein 1.3 known answers (lowercase hex) and the inputs they belong to.
    /// </summary>
    internal static class Known
    {
        /// <summary>
        /// Each hex string has two digits per byte: 64, 128 and 256 digits for 256-, 512- and
        /// 1024-bit outputs, and 40 for the 160-bit one.
        /// </summary>
        public const string Skein256FF = "0b98dcd198ea0e50a7a244c444e25c23da30c10fc9a1f270a6637f1f34e67ed2";
        public const string Skein512FF = "71b7bce6fe6452227b9ced6014249e5bf9a9754c3ad618ccc4e0aae16b316cc8ca698d864307ed3e80b6ef1570812ac5272dc409b5a012df2a579102f340617a";
        public const string Skein1024FF = "e62c05802ea0152407cdd8787fda9e35703de862a4fbc119cff8590afe79250bccc8b3faf1bd2422ab5c0d263fb2f8afb3f796f048000381531b6f00d85161bc0fff4bef2486b1ebcd3773fabf50ad4ad5639af9040e3f29c6c931301bf79832e9da09857e831e82ef8b4691c235656515d437d2bda33bcec001c67ffde15ba8";
        public const string Skein512Abc = "8f5dd9ec798152668e35129496b029a960c9a9b88662f7f9482f110b31f9f93893ecfb25c009baad9e46737197d5630379816a886aa05526d3a70df272d96e75";
        public const string Skein512_160Abc = "a603e7cd34c4338c4cb8ce6074020c78ad005b19";
        public const string Keyed256Abc = "96f119652dd463cd73fab96a5885ff8560f93c0bc59e21942d3a2c947345cad3";
        public const string Keyed512Abc = "0f666d8f38844cebf0a7c3835e06e5a2944944955180948eb4d6775caab04beb2d8f2d0e16b6ac74369f64028f5840a6b3f4ad0eee9473d09db9059ba1cf6131";
        public const string Keyed1024Abc = "3323fef7a0239ff0af17c645afaaead169528d904efce7162723318c2d3f92a85d04362cb729d81ba88758ad2b162776c6b694e28b49cd8ab7bf0e87f284aab694d0955d261a5ebc4ec0f041973f6ff2d08cffd31a8a48103fd6fd73826f893c991992a6df70207ae9b506c94f4b3b4bbb54490417eea28365460cf3f653c87e";
        public const string DerivedEnc256 = "3ac306513ae0cd8e35ccb2b9cf619207a71ac2d5857ed1428af97444f87680f1";

        public static byte[] FF => new byte[] { 0xFF };
        /// <summary>
        /// ASCII gives the three bytes 61 62 63.
        /// </summary>
        public static byte[] Abc => Encoding.ASCII.GetBytes("abc");
        /// <summary>00 01 02 ... 1F</summary>
        public static byte[] Key => Counting(32, 0x00);
        /// <summary>A0 A1 ... A7</summary>
        public static byte[] Salt => Counting(8, 0xA0);

        /// <summary>
        /// Byte i is first + i cut to a byte, so values wrap: Counting(3, 0xFE) is FE FF 00, and
        /// Counting(1100, 0) repeats 00..FF.
        /// </summary>
        public static byte[] Counting(int count, int first)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
                bytes[i] = (byte)(first + i);
            return bytes;
        }

        /// <summary>
        /// Convert.ToHexString writes uppercase, so lowering it lets results be compared with the
        /// lowercase constants.
        /// </summary>
        public static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
