/*
 * Checks Threefish at 256, 512 and 1024 bits. The word-array calls are matched against fixed
 * vectors for an all-zero block, key and tweak, and must invert back to zeros. The byte-array
 * calls are checked by round trip and by argument checks.
 */
using System;
using Xunit;

namespace SkeinLib.Tests
{
    public class ThreeFishTests
    {
        /// <summary>
        /// BlockCopy keeps the host byte order, which on little-endian machines is the order of the
        /// expected hex.
        /// </summary>
        private static string Hex(ulong[] words)
        {
            byte[] bytes = new byte[words.Length * 8];
            Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            return Known.Hex(bytes);
        }

        [Fact]
        public void ThreeFishWordsMatchTheZeroKeyVectorsAndInvert()
        {
            ulong[] tweak = new ulong[2];
            ulong[] c256 = ThreeFish.ThreeFish256Words(new ulong[4], new ulong[4], tweak, false);
            ulong[] c512 = ThreeFish.ThreeFish512Words(new ulong[8], new ulong[8], tweak, false);
            ulong[] c1024 = ThreeFish.ThreeFish1024Words(new ulong[16], new ulong[16], tweak, false);

            Assert.Equal("84da2a1f8beaee947066ae3e3103f1ad536db1f4a1192495116b9f3ce6133fd8", Hex(c256));
            Assert.Equal("b1a2bbc6ef6025bc40eb3822161f36e375d1bb0aee3186fbd19e47c5d479947b7bc2f8586e35f0cff7e7f03084b0b7b1f1ab3961a580a3e97eb41ea14a6d7bbe", Hex(c512));
            Assert.Equal("f05c3d0a3d05b304f785ddc7d1e036015c8aa76e2f217b06c6e1544c0bc1a90df0accb9473c24e0fd54fea68057f43329cb454761d6df5cf7b2e9b3614fbd5a20b2e4760b40603540d82eabc5482c171c832afbe68406bc39500367a592943fa9a5b4a43286ca3c4cf46104b443143d560a4b230488311df4feef7e1dfe8391e", Hex(c1024));
            // Decrypting each result with the same zero key and tweak must give back the all-zero
            // block.
            Assert.Equal(new ulong[4], ThreeFish.InvThreeFish256Words(c256, new ulong[4], tweak));
            Assert.Equal(new ulong[8], ThreeFish.InvThreeFish512Words(c512, new ulong[8], tweak));
            Assert.Equal(new ulong[16], ThreeFish.InvThreeFish1024Words(c1024, new ulong[16], tweak));
        }

        [Theory]
        [InlineData(32)]
        [InlineData(64)]
        [InlineData(128)]
        public void ThreeFishBytesDecryptWhatTheyEncrypt(int keyLength)
        {
            // Key lengths 32, 64 and 128 bytes choose the 256-, 512- and 1024-bit functions.
            Func<byte[], byte[], byte[], byte[]> encrypt = keyLength == 32 ? ThreeFish.ThreeFish256Bytes : keyLength == 64 ? ThreeFish.ThreeFish512Bytes : ThreeFish.ThreeFish1024Bytes;
            Func<byte[], byte[], byte[], byte[]> decrypt = keyLength == 32 ? ThreeFish.InvThreeFish256Bytes : keyLength == 64 ? ThreeFish.InvThreeFish512Bytes : ThreeFish.InvThreeFish1024Bytes;
            byte[] key = Known.Counting(keyLength, 7);
            byte[] tweak = Known.Counting(16, 200);
            // 300 is not a multiple of 32, 64 or 128, so the last block is partial; encrypt
            // returns at least 300 bytes, and decrypt must give back exactly these 300.
            byte[] data = Known.Counting(300, 1);

            byte[] encrypted = encrypt(data, key, tweak);
            Assert.NotEqual(data, encrypted[..300]);
            Assert.Equal(data, decrypt(encrypted, key, tweak));
            // A null tweak is accepted but does not undo encryption made with a non-zero tweak.
            Assert.NotEqual(data, decrypt(encrypted, key, null));
        }

        [Fact]
        public void ThreeFishBytesRefuseBadArguments()
        {
            // Empty data, a 32-byte key for the 512-bit cipher, a 17-byte tweak, 100 bytes to the
            // 1024-bit inverse, and a 64-byte key for the 256-bit inverse are each refused.
            Assert.Throws<ArgumentNullException>(() => ThreeFish.ThreeFish512Bytes(new byte[0], new byte[64]));
            Assert.Throws<ArgumentException>(() => ThreeFish.ThreeFish512Bytes(Known.Abc, new byte[32]));
            Assert.Throws<ArgumentException>(() => ThreeFish.ThreeFish256Bytes(Known.Abc, new byte[32], new byte[17]));
            Assert.Throws<ArgumentNullException>(() => ThreeFish.InvThreeFish1024Bytes(new byte[100], new byte[128]));
            Assert.Throws<ArgumentException>(() => ThreeFish.InvThreeFish256Bytes(new byte[32], new byte[64]));
        }
    }
}
