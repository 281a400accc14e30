/*
 * Implements the Threefish tweakable block cipher for 256-, 512- and 1024-bit blocks of 64-bit
 * words, with a forward transform and an inverse transform for each size. The word-level methods
 * build an extended key with one extra parity word and an extended tweak with a third word. They
 * then alternate key injections with groups of four mixing rounds, driven by a rotation table for
 * each size. The byte-level methods pad a byte array, store its length in the last word, and run
 * every block through the word-level forward transform with the same key and tweak. Their inverses
 * decrypt block by block and trim the result to the stored length, while ROTL64, ROTR64 and
 * KEY_PARITY are helpers shared by all three sizes.
 */
using System;

namespace SkeinLib
{
    /// <summary>
    /// Holds no fields beyond the parity constant and the rotation enums, so every call works only
    /// on its arguments and on arrays it allocates itself.
    /// </summary>
    public static class ThreeFish
    {
        #region Constants

        /// <summary>
        /// Seed for the extra key word: KEY_PARITY starts from this value and XORs in every key
        /// word, producing the last entry of each extended key array (index 4, 8 or 16 depending on
        /// block size).
        /// </summary>
        private const UInt64 THREEFISH_PARITY = 0x1BD11BDAA9FC1A22;

        #endregion

        #region Rotation constants

        /// <summary>
        /// Rotation amounts for the 512-bit cipher, one per word pair per round. The digit is the
        /// round position 0 to 7 across two consecutive mixing groups, and the letter picks which
        /// of the four pairs in a MIX512 call uses it. Groups after even key injections use rows 0
        /// to 3, groups after odd ones use rows 4 to 7. Every value lies between 1 and 63, which
        /// ROTL64 and ROTR64 need.
        /// </summary>
        private enum RC512 : byte
        {
            /// <summary>
            /// Row 0 is used by the first MIX512 call after each even key injection; letters A to D
            /// go to the pairs in argument order, so R0A rotates the Y word of the first pair.
            /// </summary>
            R0A = 46,
            R0B = 36,
            R0C = 19,
            R0D = 37,
            R1A = 33,
            R1B = 27,
            R1C = 14,
            R1D = 42,
            R2A = 17,
            R2B = 49,
            R2C = 36,
            R2D = 39,
            R3A = 44,
            R3B = 9,
            R3C = 54,
            R3D = 56,
            /// <summary>
            /// Rows 4 to 7 take over after odd key injections, so the eight rows cover eight
            /// consecutive rounds before the pattern repeats.
            /// </summary>
            R4A = 39,
            R4B = 30,
            R4C = 34,
            R4D = 24,
            R5A = 13,
            R5B = 50,
            R5C = 10,
            R5D = 17,
            R6A = 25,
            R6B = 29,
            R6C = 39,
            R6D = 43,
            R7A = 8,
            R7B = 35,
            R7C = 56,
            R7D = 22
        }

        /// <summary>
        /// Rotation amounts for the 1024-bit cipher, laid out like RC512 but with letters A to H
        /// for the eight word pairs that each MIX1K call handles. Some values repeat (R0C and R0E
        /// are both 8); an enum only needs distinct names, and the members are only ever used by
        /// name.
        /// </summary>
        private enum RC1K : byte
        {
            /// <summary>
            /// Row 0 feeds the first MIX1K call after an even injection, whose pairs are (0,1),
            /// (2,3) up to (14,15); letter A goes to the first of those pairs.
            /// </summary>
            R0A = 24,
            R0B = 13,
            R0C = 8,
            R0D = 47,
            R0E = 8,
            R0F = 17,
            R0G = 22,
            R0H = 37,
            R1A = 38,
            R1B = 19,
            R1C = 10,
            R1D = 55,
            R1E = 49,
            R1F = 18,
            R1G = 23,
            R1H = 52,
            R2A = 33,
            R2B = 4,
            R2C = 51,
            R2D = 13,
            R2E = 34,
            R2F = 41,
            R2G = 59,
            R2H = 17,
            R3A = 5,
            R3B = 20,
            R3C = 48,
            R3D = 41,
            R3E = 47,
            R3F = 28,
            R3G = 16,
            R3H = 25,
            /// <summary>
            /// Rows 4 to 7 occupy the same call positions as rows 0 to 3 but are used in the groups
            /// that follow odd injections.
            /// </summary>
            R4A = 41,
            R4B = 9,
            R4C = 37,
            R4D = 31,
            R4E = 12,
            R4F = 47,
            R4G = 44,
            R4H = 30,
            R5A = 16,
            R5B = 34,
            R5C = 56,
            R5D = 51,
            R5E = 4,
            R5F = 53,
            R5G = 42,
            R5H = 41,
            R6A = 31,
            R6B = 44,
            R6C = 47,
            R6D = 46,
            R6E = 19,
            R6F = 42,
            R6G = 44,
            R6H = 25,
            R7A = 9,
            R7B = 48,
            R7C = 35,
            R7D = 52,
            R7E = 23,
            R7F = 31,
            R7G = 37,
            R7H = 20
        }

        /// <summary>
        /// Rotation amounts for the 256-bit cipher: each MIX256 call handles two pairs, so each row
        /// has only A and B. Rows 0 to 3 follow even key injections and rows 4 to 7 follow odd
        /// ones.
        /// </summary>
        private enum RC256 : byte
        {
            /// <summary>
            /// Row 0 rotates b[1] (A) and b[3] (B) in the first MIX256 call after each even
            /// injection.
            /// </summary>
            R0A = 14,
            R0B = 16,
            R1A = 52,
            R1B = 57,
            R2A = 23,
            R2B = 40,
            R3A = 5,
            R3B = 37,
            R4A = 25,
            R4B = 33,
            R5A = 46,
            R5B = 12,
            R6A = 58,
            R6B = 22,
            R7A = 32,
            R7B = 32
        }

        #endregion

        #region Additional Byte APIs

        /// <summary>
        /// Encrypts a byte array of any length with a 64-byte key and up to 16 bytes of tweak. It
        /// pads the data to whole 64-byte blocks, writes the original length into the final 8
        /// bytes, and runs each block through ThreeFish512Words without feed-forward. Blocks are
        /// handled independently with the same key and tweak and no chaining. The output is a
        /// multiple of 64 bytes and at least 8 bytes longer than the input; InvThreeFish512Bytes
        /// reverses it.
        /// </summary>
        public static byte[] ThreeFish512Bytes(byte[] data, byte[] key, byte[] tweak = null)
        {
            // Verify inputs are correct
            if (data == null || data.Length < 1)
                throw new ArgumentNullException("data", "ThreeFish512Bytes:  data MUST be at least length 1 and not null");
            // The key must be exactly 64 bytes (eight 8-byte words); any other length throws
            // rather than being padded or cut.
            if (key == null || key.Length != (sizeof(UInt64) * 8))
                throw new ArgumentException("ThreeFish512Bytes:  key MUST be length " + (sizeof(UInt64) * 8).ToString() + " and not null", "key");
            // A null tweak is allowed and yields two zero tweak words. A tweak of up to 16 bytes
            // is copied in, and any bytes it does not reach stay zero.
            if (tweak != null && tweak.Length > (sizeof(UInt64) * 2))
                throw new ArgumentException("ThreeFish512Bytes:  tweak MUST not exceed length " + (sizeof(UInt64) * 2).ToString(), "tweak");

            // Local vars
            // Determine our padding amount if data is not at a length multiple of 8 words (64 bytes) in length
            Int64 pad = (Int64)Math.Ceiling((double)data.Length / (sizeof(UInt64) * 8));
            // pad is the block count from the ceiling division; padAmt is the room left after the
            // data within a single 64-byte block. For 10 bytes: pad = 1, padAmt = 54. For 60
            // bytes: pad = 1, padAmt = 4. For 100 bytes: pad = 2, padAmt = -36.
            Int64 padAmt = (sizeof(UInt64) * 8) - data.Length;
            // When fewer than 8 bytes would remain, one more block is added so the length word
            // never overlaps the data. With the traces above, 10 bytes keeps one block, 60 bytes
            // becomes two and 100 bytes becomes three. Every input over 56 bytes takes this
            // branch, because padAmt is then below 8.
            if (padAmt < (sizeof(UInt64) * 1))
            {
                pad++;
                padAmt += (sizeof(UInt64) * 8);
            }
            
            // Set our data words
            UInt64[] words = new UInt64[pad * 8];
            // Buffer.BlockCopy copies raw bytes, so the data is packed into words in the machine's
            // native byte order, and every byte past data.Length stays zero.
            Buffer.BlockCopy(data, 0, words, 0, data.Length);
            // The original byte count goes into the very last word of the last block, and
            // InvThreeFish512Bytes reads it back after decryption. For 10 bytes, the 64-byte
            // buffer holds data in bytes 0 to 9, zeros in bytes 10 to 55 and the value 10 in bytes
            // 56 to 63.
            words[words.GetUpperBound(0)] = (UInt64)data.Length;

            // Set our key words
            UInt64[] keyWords = new UInt64[8];
            // All 64 key bytes fill the eight key words in native byte order; ThreeFish512Words
            // appends the parity word itself.
            Buffer.BlockCopy(key, 0, keyWords, 0, key.Length);

            // Set our tweak words
            UInt64[] tweakWords = new UInt64[2];
            // tweakWords starts as two zero words, so a null or short tweak leaves the unfilled
            // part zero.
            if (tweak != null)
                Buffer.BlockCopy(tweak, 0, tweakWords, 0, tweak.Length);

            // Set our result
            byte[] result = new byte[Buffer.ByteLength(words)];

            // Perform the ThreeFish3 transform on each 8 word group
            for (Int64 x = 0; x < pad; x++)
            {
                // Set our temp data
                UInt64[] tmp = new UInt64[8];
                // Block x starts at byte offset x * 64 of the word buffer. tmp is a fresh copy and
                // ThreeFish512Words returns a new array, so the transform leaves words untouched.
                Buffer.BlockCopy(words, (Int32)x * 64, tmp, 0, sizeof(UInt64) * 8);

                // Perform our ThreeFish3 transform
                UInt64[] tmpResult = ThreeFish512Words(tmp, keyWords, tweakWords, false);

                // Copy the result block to our result
                Buffer.BlockCopy(tmpResult, 0, result, (Int32)x * 64, sizeof(UInt64) * 8);

                // Clear our temp words
                SkeinCore.ClearWords(tmpResult);
                SkeinCore.ClearWords(tmp);
            }

            // Clear the words and return 
            SkeinCore.ClearWords(words);
            // The padded plaintext words, key words and tweak words are passed to
            // SkeinCore.ClearWords before returning; result is a separate byte array holding the
            // already copied cipher bytes.
            SkeinCore.ClearWords(keyWords);
            SkeinCore.ClearWords(tweakWords);
            // The result has pad * 64 bytes: 64 for a 10-byte input, 128 for 60 bytes, 192 for 100
            // bytes.
            return result;
        }

        /// <summary>
        /// Decrypts output of ThreeFish512Bytes. Each 64-byte block goes through
        /// InvThreeFish512Words with the same key and tweak, then the last decrypted word is read
        /// as the original byte count and the result is trimmed to it. A null tweak and a tweak of
        /// zero bytes both produce zero tweak words, so either matches the other.
        /// </summary>
        public static byte[] InvThreeFish512Bytes(byte[] data, byte[] key, byte[] tweak = null)
        {
            // Verify inputs are correct
            if (data == null || data.Length % 64 != 0 || data.Length == 0)
                throw new ArgumentNullException("data", "InvThreeFish512Bytes:  data MUST be at a length which is a multiple of " + (sizeof(UInt64) * 8).ToString() + " and not null or empty");
            // Data must already be a non-empty multiple of 64 bytes, since no padding is added on
            // this side; the key must be exactly 64 bytes, as for encryption.
            if (key == null || key.Length != (sizeof(UInt64) * 8))
                throw new ArgumentException("InvThreeFish512Bytes:  key MUST be length " + (sizeof(UInt64) * 8).ToString() + " and not null", "key");
            if (tweak != null && tweak.Length > (sizeof(UInt64) * 2))
                throw new ArgumentException("InvThreeFish512Bytes:  tweak MUST not exceed length " + (sizeof(UInt64) * 2).ToString(), "tweak");

            // Local vars
            Int64 pad = data.Length / (sizeof(UInt64) * 8);

            // Set our data words
            UInt64[] words = new UInt64[pad * 8];
            // Here pad is the exact block count with no extra block; the copy fills every word,
            // including the final one that should carry the length.
            Buffer.BlockCopy(data, 0, words, 0, data.Length);

            // Set our key words
            UInt64[] keyWords = new UInt64[8];
            Buffer.BlockCopy(key, 0, keyWords, 0, key.Length);

            // Set our tweak words
            UInt64[] tweakWords = new UInt64[2];
            if (tweak != null)
                Buffer.BlockCopy(tweak, 0, tweakWords, 0, tweak.Length);

            // Set our result
            UInt64[] result = new UInt64[words.Length];

            // Perform ThreeFish3 transform on each 8 word group
            for (Int64 x = 0; x < pad; x++)
            {
                // Set our temp data
                UInt64[] tmp = new UInt64[8];
                // Each block is decrypted on its own, matching the independent per-block
                // encryption, and written to the same offset in result.
                Buffer.BlockCopy(words, (Int32)x * 64, tmp, 0, sizeof(UInt64) * 8);

                // Perform our ThreeFish3 transform
                UInt64[] tmpResult = InvThreeFish512Words(tmp, keyWords, tweakWords);

                // Copy the result block to our result
                Buffer.BlockCopy(tmpResult, 0, result, (Int32)x * 64, sizeof(UInt64) * 8);

                // Clear our temp words
                SkeinCore.ClearWords(tmpResult);
                SkeinCore.ClearWords(tmp);
            }

            SkeinCore.ClearWords(words);
            SkeinCore.ClearWords(keyWords);
            SkeinCore.ClearWords(tweakWords);

            // Chop the padding off our result if there is any
            UInt64 len = result[result.GetUpperBound(0)];
            // len is the last decrypted word. If it is no larger than the input length it is taken
            // as the byte count: a 64-byte ciphertext of 10 original bytes gives len = 10 and a
            // 10-byte result. A larger value, which a different key or tweak or foreign data can
            // give, falls back to returning every decrypted byte, the length word included.
            byte[] ret;
            if (len <= (UInt64)data.Length)
                ret = new byte[len];
            else
                ret = new byte[data.Length];
            // Copies the first ret.Length bytes of the decrypted words in the same native byte
            // order used for packing, so the bytes come back in their original sequence.
            Buffer.BlockCopy(result, 0, ret, 0, ret.Length);

            // Clear the words
            SkeinCore.ClearWords(result);
            // The returned array is new; result was passed to SkeinCore.ClearWords only after its
            // bytes were copied out.
            return ret;
        }

        /// <summary>
        /// Same scheme as ThreeFish512Bytes with 32-byte blocks and a 32-byte key, using
        /// ThreeFish256Words. The output is a multiple of 32 bytes and at least 8 bytes longer than
        /// the input.
        /// </summary>
        public static byte[] ThreeFish256Bytes(byte[] data, byte[] key, byte[] tweak = null)
        {
            // Verify inputs are correct
            if (data == null || data.Length < 1)
                throw new ArgumentNullException("data", "ThreeFish256Bytes:  data MUST be at least length 1 and not null");
            if (key == null || key.Length != (sizeof(UInt64) * 4))
                throw new ArgumentException("ThreeFish256Bytes:  key MUST be length " + (sizeof(UInt64) * 4).ToString() + " and not null", "key");
            if (tweak != null && tweak.Length > (sizeof(UInt64) * 2))
                throw new ArgumentException("ThreeFish256Bytes:  tweak MUST not exceed length " + (sizeof(UInt64) * 2).ToString(), "tweak");

            // Local vars
            // Determine our padding amount if data is not at a length multiple of 4 words (32 bytes) in length
            Int64 pad = (Int64)Math.Ceiling((double)data.Length / (sizeof(UInt64) * 4));
            Int64 padAmt = (sizeof(UInt64) * 4) - data.Length;
            // An extra block is added when fewer than 8 bytes remain for the length word. For 20
            // bytes: pad = 1, padAmt = 12, so one block. For 26 bytes: padAmt = 6, so pad becomes
            // 2 and the output is 64 bytes. Every input over 24 bytes takes this branch.
            if (padAmt < (sizeof(UInt64) * 1))
            {
                pad++;
                padAmt += (sizeof(UInt64) * 4);
            }

            // Set our data words
            UInt64[] words = new UInt64[pad * 4];
            Buffer.BlockCopy(data, 0, words, 0, data.Length);
            // Stores the original byte count in the last word, where InvThreeFish256Bytes looks
            // for it; for 20 bytes it occupies bytes 24 to 31 of the single block.
            words[words.GetUpperBound(0)] = (UInt64)data.Length;

            // Set our key words
            UInt64[] keyWords = new UInt64[4];
            Buffer.BlockCopy(key, 0, keyWords, 0, key.Length);

            // Set our tweak words
            UInt64[] tweakWords = new UInt64[2];
            if (tweak != null)
                Buffer.BlockCopy(tweak, 0, tweakWords, 0, tweak.Length);

            // Set our result
            byte[] result = new byte[Buffer.ByteLength(words)];

            // Perform the ThreeFish3 transform on each 4 word group
            for (Int64 x = 0; x < pad; x++)
            {
                // Set our temp data
                UInt64[] tmp = new UInt64[4];
                // Blocks are four words, so block x begins at byte x * 32.
                Buffer.BlockCopy(words, (Int32)x * 32, tmp, 0, sizeof(UInt64) * 4);

                // Perform our ThreeFish3 transform
                UInt64[] tmpResult = ThreeFish256Words(tmp, keyWords, tweakWords, false);

                // Copy the result block to our result
                Buffer.BlockCopy(tmpResult, 0, result, (Int32)x * 32, sizeof(UInt64) * 4);

                // Clear our temp words
                SkeinCore.ClearWords(tmpResult);
                SkeinCore.ClearWords(tmp);
            }

            // Clear the words and return 
            SkeinCore.ClearWords(words);
            SkeinCore.ClearWords(keyWords);
            SkeinCore.ClearWords(tweakWords);
            // Returns pad * 32 bytes: a 20-byte input gives 32 bytes, a 26-byte input gives 64.
            return result;
        }

        /// <summary>
        /// Inverse of ThreeFish256Bytes: decrypts each 32-byte block with InvThreeFish256Words and
        /// trims the result to the byte count found in the last decrypted word.
        /// </summary>
        public static byte[] InvThreeFish256Bytes(byte[] data, byte[] key, byte[] tweak = null)
        {
            // Verify inputs are correct
            if (data == null || data.Length % 32 != 0 || data.Length == 0)
                throw new ArgumentNullException("data", "InvThreeFish256Bytes:  data MUST be at a length which is a multiple of " + (sizeof(UInt64) * 4).ToString() + " and not null or empty");
            // Input must be a non-empty multiple of 32 bytes and the key exactly 32 bytes.
            if (key == null || key.Length != (sizeof(UInt64) * 4))
                throw new ArgumentException("InvThreeFish256Bytes:  key MUST be length " + (sizeof(UInt64) * 4).ToString() + " and not null", "key");
            if (tweak != null && tweak.Length > (sizeof(UInt64) * 2))
                throw new ArgumentException("InvThreeFish256Bytes:  tweak MUST not exceed length " + (sizeof(UInt64) * 2).ToString(), "tweak");

            // Local vars
            Int64 pad = data.Length / (sizeof(UInt64) * 4);

            // Set our data words
            UInt64[] words = new UInt64[pad * 4];
            // The ciphertext length alone fixes the block count; the whole input, length word
            // included, is loaded for decryption.
            Buffer.BlockCopy(data, 0, words, 0, data.Length);

            // Set our key words
            UInt64[] keyWords = new UInt64[4];
            Buffer.BlockCopy(key, 0, keyWords, 0, key.Length);

            // Set our tweak words
            UInt64[] tweakWords = new UInt64[2];
            if (tweak != null)
                Buffer.BlockCopy(tweak, 0, tweakWords, 0, tweak.Length);

            // Set our result
            UInt64[] result = new UInt64[words.Length];

            // Perform ThreeFish3 transform on each 4 word group
            for (Int64 x = 0; x < pad; x++)
            {
                // Set our temp data
                UInt64[] tmp = new UInt64[4];
                Buffer.BlockCopy(words, (Int32)x * 32, tmp, 0, sizeof(UInt64) * 4);

                // Perform our ThreeFish3 transform
                UInt64[] tmpResult = InvThreeFish256Words(tmp, keyWords, tweakWords);

                // Copy the result block to our result
                Buffer.BlockCopy(tmpResult, 0, result, (Int32)x * 32, sizeof(UInt64) * 4);

                // Clear our temp words
                SkeinCore.ClearWords(tmpResult);
                SkeinCore.ClearWords(tmp);
            }

            SkeinCore.ClearWords(words);
            SkeinCore.ClearWords(keyWords);
            SkeinCore.ClearWords(tweakWords);

            // Chop the padding off our result if there is any
            UInt64 len = result[result.GetUpperBound(0)];
            byte[] ret;
            // The stored count is used only when it does not exceed the ciphertext length. A
            // 32-byte ciphertext of 20 original bytes returns 20 bytes, while a larger stored
            // value returns all 32 decrypted bytes.
            if (len <= (UInt64)data.Length)
                ret = new byte[len];
            else
                ret = new byte[data.Length];
            Buffer.BlockCopy(result, 0, ret, 0, ret.Length);

            // Clear the words
            SkeinCore.ClearWords(result);
            return ret;
        }

        /// <summary>
        /// Same scheme as ThreeFish512Bytes with 128-byte blocks and a 128-byte key, using
        /// ThreeFish1024Words.
        /// </summary>
        public static byte[] ThreeFish1024Bytes(byte[] data, byte[] key, byte[] tweak = null)
        {
            // Verify inputs are correct
            if (data == null || data.Length < 1)
                throw new ArgumentNullException("data", "ThreeFish1024Bytes:  data MUST be at least length 1 and not null");
            if (key == null || key.Length != (sizeof(UInt64) * 16))
                throw new ArgumentException("ThreeFish1024Bytes:  key MUST be length " + (sizeof(UInt64) * 16).ToString() + " and not null", "key");
            if (tweak != null && tweak.Length > (sizeof(UInt64) * 2))
                throw new ArgumentException("ThreeFish1024Bytes:  tweak MUST not exceed length " + (sizeof(UInt64) * 2).ToString(), "tweak");

            // Local vars
            // Determine our padding amount if data is not at a length multiple of 16 words (128 bytes) in length
            Int64 pad = (Int64)Math.Ceiling((double)data.Length / (sizeof(UInt64) * 16));
            Int64 padAmt = (sizeof(UInt64) * 16) - data.Length;
            // An extra block is added when fewer than 8 bytes remain. For 120 bytes: padAmt = 8,
            // so one 128-byte block holds the data in bytes 0 to 119 and the length in bytes 120
            // to 127. For 121 bytes: padAmt = 7, so two blocks (256 bytes) are produced.
            if (padAmt < (sizeof(UInt64) * 1))
            {
                pad++;
                padAmt += (sizeof(UInt64) * 16);
            }

            // Set our data words
            UInt64[] words = new UInt64[pad * 16];
            Buffer.BlockCopy(data, 0, words, 0, data.Length);
            // The length word goes in the final word of the final block, as in the other sizes.
            words[words.GetUpperBound(0)] = (UInt64)data.Length;

            // Set our key words
            UInt64[] keyWords = new UInt64[16];
            Buffer.BlockCopy(key, 0, keyWords, 0, key.Length);

            // Set our tweak words
            UInt64[] tweakWords = new UInt64[2];
            if (tweak != null)
                Buffer.BlockCopy(tweak, 0, tweakWords, 0, tweak.Length);

            // Set our result
            byte[] result = new byte[Buffer.ByteLength(words)];

            // Perform the ThreeFish3 transform on each 16 word group
            for (Int64 x = 0; x < pad; x++)
            {
                // Set our temp data
                UInt64[] tmp = new UInt64[16];
                // Each 16-word block begins at byte x * 128 of the word buffer.
                Buffer.BlockCopy(words, (Int32)x * 128, tmp, 0, sizeof(UInt64) * 16);

                // Perform our ThreeFish3 transform
                UInt64[] tmpResult = ThreeFish1024Words(tmp, keyWords, tweakWords, false);

                // Copy the result block to our result
                Buffer.BlockCopy(tmpResult, 0, result, (Int32)x * 128, sizeof(UInt64) * 16);

                // Clear our temp words
                SkeinCore.ClearWords(tmpResult);
                SkeinCore.ClearWords(tmp);
            }

            // Clear the words and return 
            SkeinCore.ClearWords(words);
            SkeinCore.ClearWords(keyWords);
            SkeinCore.ClearWords(tweakWords);
            // Returns pad * 128 bytes.
            return result;
        }

        /// <summary>
        /// Inverse of ThreeFish1024Bytes: decrypts each 128-byte block with InvThreeFish1024Words
        /// and trims the result to the stored count.
        /// </summary>
        public static byte[] InvThreeFish1024Bytes(byte[] data, byte[] key, byte[] tweak = null)
        {
            // Verify inputs are correct
            if (data == null || data.Length % 128 != 0 || data.Length == 0)
                throw new ArgumentNullException("data", "InvThreeFish1024Bytes:  data MUST be at a length which is a multiple of " + (sizeof(UInt64) * 16).ToString() + " and not null or empty");
            // Input must be a non-empty multiple of 128 bytes, and the key exactly 128 bytes.
            if (key == null || key.Length != (sizeof(UInt64) * 16))
                throw new ArgumentException("InvThreeFish1024Bytes:  key MUST be length " + (sizeof(UInt64) * 16).ToString() + " and not null", "key");
            if (tweak != null && tweak.Length > (sizeof(UInt64) * 2))
                throw new ArgumentException("InvThreeFish1024Bytes:  tweak MUST not exceed length " + (sizeof(UInt64) * 2).ToString(), "tweak");

            // Local vars
            Int64 pad = data.Length / (sizeof(UInt64) * 16);

            // Set our data words
            UInt64[] words = new UInt64[pad * 16];
            Buffer.BlockCopy(data, 0, words, 0, data.Length);

            // Set our key words
            UInt64[] keyWords = new UInt64[16];
            Buffer.BlockCopy(key, 0, keyWords, 0, key.Length);

            // Set our tweak words
            UInt64[] tweakWords = new UInt64[2];
            if (tweak != null)
                Buffer.BlockCopy(tweak, 0, tweakWords, 0, tweak.Length);

            // Set our result
            UInt64[] result = new UInt64[words.Length];

            // Perform ThreeFish3 transform on each 16 word group
            for (Int64 x = 0; x < pad; x++)
            {
                // Set our temp data
                UInt64[] tmp = new UInt64[16];
                Buffer.BlockCopy(words, (Int32)x * 128, tmp, 0, sizeof(UInt64) * 16);

                // Perform our ThreeFish3 transform
                UInt64[] tmpResult = InvThreeFish1024Words(tmp, keyWords, tweakWords);

                // Copy the result block to our result
                Buffer.BlockCopy(tmpResult, 0, result, (Int32)x * 128, sizeof(UInt64) * 16);

                // Clear our temp words
                SkeinCore.ClearWords(tmpResult);
                SkeinCore.ClearWords(tmp);
            }

            SkeinCore.ClearWords(words);
            SkeinCore.ClearWords(keyWords);
            SkeinCore.ClearWords(tweakWords);

            // Chop the padding off our result if there is any
            UInt64 len = result[result.GetUpperBound(0)];
            byte[] ret;
            // The stored count is used only if it is at most the ciphertext length; otherwise
            // every decrypted byte is returned.
            if (len <= (UInt64)data.Length)
                ret = new byte[len];
            else
                ret = new byte[data.Length];
            Buffer.BlockCopy(result, 0, ret, 0, ret.Length);

            // Clear the words
            SkeinCore.ClearWords(result);
            return ret;
        }

        #endregion

        #region 512-bit KeyIs

        /// <summary>
        /// Applies one 512-bit mixing round to four word pairs in place. For each pair, X becomes X
        /// + Y (wrapping modulo 2^64), then Y is rotated left by its constant and XORed with the
        /// new X. The pairs passed by every caller share no word, so the order of the four steps
        /// does not matter. Which words the caller pairs up acts as the word permutation between
        /// rounds.
        /// </summary>
        private static void MIX512(ref UInt64 X1, ref UInt64 Y1, RC512 N1,
                                   ref UInt64 X2, ref UInt64 Y2, RC512 N2,
                                   ref UInt64 X3, ref UInt64 Y3, RC512 N3,
                                   ref UInt64 X4, ref UInt64 Y4, RC512 N4)
        {
            // With an illustrative rotation of 1: X = 5, Y = 3 gives X = 8, Y rotated to 6, then Y
            // = 6 ^ 8 = 14. INVMIX512 turns (8, 14) back into (5, 3).
            X1 = X1 + Y1;
            ROTL64(ref Y1, (byte)N1);
            // Y is XORed with the updated X, not the original, and INVMIX512 relies on this to
            // recover Y before X.
            Y1 = Y1 ^ X1;
            X2 = X2 + Y2;
            ROTL64(ref Y2, (byte)N2);
            Y2 = Y2 ^ X2;
            X3 = X3 + Y3;
            ROTL64(ref Y3, (byte)N3);
            Y3 = Y3 ^ X3;
            X4 = X4 + Y4;
            ROTL64(ref Y4, (byte)N4);
            Y4 = Y4 ^ X4;
        }

        /// <summary>
        /// Undoes MIX512 for the same four pairs and constants. It XORs Y with X to get the rotated
        /// Y back, rotates right to restore Y, then subtracts Y from X. The steps within a pair
        /// must stay in this order, and callers must pass the pairs and constants of the forward
        /// round being undone.
        /// </summary>
        private static void INVMIX512(ref UInt64 X1, ref UInt64 Y1, RC512 N1,
                                      ref UInt64 X2, ref UInt64 Y2, RC512 N2,
                                      ref UInt64 X3, ref UInt64 Y3, RC512 N3,
                                      ref UInt64 X4, ref UInt64 Y4, RC512 N4)
        {
            // X still holds its mixed value here, so this XOR cancels the XOR from MIX512 and
            // leaves the rotated original Y.
            Y1 = Y1 ^ X1;
            ROTR64(ref Y1, (byte)N1);
            // Subtraction wraps modulo 2^64 in C#'s default unchecked context, exactly cancelling
            // the wrapping addition in MIX512.
            X1 = X1 - Y1;
            Y2 = Y2 ^ X2;
            ROTR64(ref Y2, (byte)N2);
            X2 = X2 - Y2;
            Y3 = Y3 ^ X3;
            ROTR64(ref Y3, (byte)N3);
            X3 = X3 - Y3;
            Y4 = Y4 ^ X4;
            ROTR64(ref Y4, (byte)N4);
            X4 = X4 - Y4;
        }

        /// <summary>
        /// Adds subkey number round to the eight block words. Word i gets extended key word (round
        /// + i) mod 9, words 5 and 6 also get tweak words round mod 3 and (round + 1) mod 3, and
        /// word 7 also gets the round number. k must hold 9 words and t 3 words. For round 5: b0 to
        /// b3 get k5 to k8, b4 gets k0, b5 gets k1 + t2, b6 gets k2 + t0 and b7 gets k3 + 5.
        /// </summary>
        private static void KEYI512(UInt64[] k, UInt64[] t, byte round, UInt64[] b)
        {
            b[0] += k[round % 9];
            b[1] += k[(round + 1) % 9];
            b[2] += k[(round + 2) % 9];
            b[3] += k[(round + 3) % 9];
            b[4] += k[(round + 4) % 9];
            // The tweak entries step through t: round 0 uses t0 and t1, round 1 uses t1 and t2,
            // round 2 uses t2 and t0, then the cycle repeats.
            b[5] += k[(round + 5) % 9] + t[round % 3];
            b[6] += k[(round + 6) % 9] + t[(round + 1) % 3];
            // The byte round is widened and added on top of the key word, so subkey 18 adds 18 to
            // b[7] in addition to k7.
            b[7] += k[(round + 7) % 9] + round;
        }

        /// <summary>
        /// Subtracts exactly what KEYI512 adds for the same round, k and t, so it restores b. The
        /// inverse cipher calls it with rounds 18 down to 0.
        /// </summary>
        private static void INVKEYI512(UInt64[] k, UInt64[] t, byte round, UInt64[] b)
        {
            b[0] -= k[round % 9];
            b[1] -= k[(round + 1) % 9];
            b[2] -= k[(round + 2) % 9];
            b[3] -= k[(round + 3) % 9];
            b[4] -= k[(round + 4) % 9];
            b[5] -= k[(round + 5) % 9] + t[round % 3];
            b[6] -= k[(round + 6) % 9] + t[(round + 1) % 3];
            b[7] -= k[(round + 7) % 9] + round;
        }

        /// <summary>
        /// Encrypts one 8-word block under an 8-word key and a 2-word tweak in 72 rounds: 18 groups
        /// of four MIX512 calls, with key injections 0 to 17 before the groups and injection 18
        /// after the last. The input array is copied, not changed, and a new 8-word array is
        /// returned. With feed set, the result is XORed with the original input before return;
        /// ThreeFish512Bytes always passes false.
        /// </summary>
        public static UInt64[] ThreeFish512Words(UInt64[] input, UInt64[] key, UInt64[] tweak, bool feed)
        {
            // Verify inputs are correct
            if (input == null)
                throw new ArgumentNullException("input", "ThreeFish512Words: input cannot be null!");
            if (key == null)
                throw new ArgumentNullException("key", "ThreeFish512Words: key cannot be null!");
            if (tweak == null)
                throw new ArgumentNullException("tweak", "ThreeFish512Words: tweak cannot be null!");

            // Verify inputs are oflength
            if (input.Length != 8)
                throw new ArgumentException("ThreeFish512Words: Incorrect length for input word array (length != 8).", "input");
            // The arrays must be exactly the sizes the round functions index (8 input words, 8 key
            // words, 2 tweak words); anything else throws before any work is done.
            if (key.Length != 8)
                throw new ArgumentException("ThreeFish512Words: Incorrect length for key word array (length != 8).", "key");
            if (tweak.Length != 2)
                throw new ArgumentException("ThreeFish512Words: Incorrect length for tweak word array (length != 2).", "tweak");

            // Local vars
            UInt64[] b = new UInt64[] { input[0], input[1], input[2], input[3], input[4], input[5], input[6], input[7] };
            // The extended key appends KEY_PARITY(key) as a ninth word, which is why KEYI512
            // indexes modulo 9.
            UInt64[] keyI = new UInt64[] { key[0], key[1], key[2], key[3], key[4], key[5], key[6], key[7], KEY_PARITY(key) };
            // The extended tweak appends t0 ^ t1 as a third entry, matching the modulo 3 indexing
            // in KEYI512.
            UInt64[] tweakI = new UInt64[] { tweak[0], tweak[1], (tweak[0] ^ tweak[1]) };
            // cipher stays null unless feed is set, and it is read only under that same condition
            // at the end.
            UInt64[] cipher = null;

            // If feed forward was requested, save the cipher
            if (feed)
                cipher = new UInt64[] { input[0], input[1], input[2], input[3], input[4], input[5], input[6], input[7] };

            // Subkey 0 is added before any mixing, so together with subkey 18 at the end every
            // MIX512 group sits between two key injections.
            KEYI512(keyI, tweakI, 0, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            // The four calls of a group pair the words differently and apply rows 0 to 3 of RC512;
            // the changing pairings move each word to new partners without a separate permutation
            // step.
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            // After odd subkeys the same four pair layouts are used with rows 4 to 7 of RC512.
            KEYI512(keyI, tweakI, 1, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            // From here the pattern repeats until subkey 18: each even subkey is followed by rows
            // 0 to 3, each odd subkey by rows 4 to 7.
            KEYI512(keyI, tweakI, 2, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 3, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            KEYI512(keyI, tweakI, 4, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 5, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            KEYI512(keyI, tweakI, 6, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 7, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            // Subkey 8 wraps around the extended key: b0 gets the parity word k8 and b1 gets k0.
            KEYI512(keyI, tweakI, 8, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 9, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            // Subkey 10: b0 gets k1 (10 mod 9), and the tweak entries used are t1 and t2.
            KEYI512(keyI, tweakI, 10, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 11, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            KEYI512(keyI, tweakI, 12, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 13, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            KEYI512(keyI, tweakI, 14, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 15, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            KEYI512(keyI, tweakI, 16, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);
            MIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            MIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            MIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);

            KEYI512(keyI, tweakI, 17, b);

            // Mix the 8 words (each into a separate word)
            MIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);
            MIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            MIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            MIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);

            // Subkey 18 is the last injection: b0 gets k0 (18 mod 9), b5 gets k5 + t0, b6 gets k6
            // + t1 and b7 gets k7 + 18.
            KEYI512(keyI, tweakI, 18, b);

            // Perform our feed forward if requested
            if (feed)
            {
                // Feed-forward XORs each output word with the saved copy of the input; cipher was
                // filled under the same feed condition, so it is non-null here.
                for (Byte i = 0; i <= b.GetUpperBound(0); i++)
                    b[i] ^= cipher[i];
            }

            // Return our result
            return b;
        }

        /// <summary>
        /// Decrypts one 8-word block by running ThreeFish512Words backwards without feed-forward.
        /// Subkeys are removed from 18 down to 0, and each group of four INVMIX512 calls undoes the
        /// matching forward group in reverse call order. With the same key and tweak, decrypting
        /// ThreeFish512Words(p, k, t, false) returns p. Output made with feed set is not reversed
        /// here, since the XOR with the input is not undone.
        /// </summary>
        public static UInt64[] InvThreeFish512Words(UInt64[] input, UInt64[] key, UInt64[] tweak)
        {
            // Verify inputs are correct
            if (input == null)
                throw new ArgumentNullException("input", "InvThreeFish512Words: input cannot be null!");
            if (key == null)
                throw new ArgumentNullException("key", "InvThreeFish512Words: key cannot be null!");
            if (tweak == null)
                throw new ArgumentNullException("tweak", "InvThreeFish512Words: tweak cannot be null!");

            // Verify inputs are oflength
            if (input.Length != 8)
                throw new ArgumentException("InvThreeFish512Words: Incorrect length for input word array (length != 8).", "input");
            if (key.Length != 8)
                throw new ArgumentException("InvThreeFish512Words: Incorrect length for key word array (length != 8).", "key");
            if (tweak.Length != 2)
                throw new ArgumentException("InvThreeFish512Words: Incorrect length for tweak word array (length != 2).", "tweak");

            // Local vars
            UInt64[] b = new UInt64[] { input[0], input[1], input[2], input[3], input[4], input[5], input[6], input[7] };
            // Builds the same 9-word extended key and 3-word tweak as the forward transform, so
            // each subtraction matches the addition it cancels.
            UInt64[] keyI = new UInt64[] { key[0], key[1], key[2], key[3], key[4], key[5], key[6], key[7], KEY_PARITY(key) };
            UInt64[] tweakI = new UInt64[] { tweak[0], tweak[1], (tweak[0] ^ tweak[1]) };

            // Subkey 18 was added last, so it is removed first. The next group undoes the forward
            // group that followed subkey 17, starting from its last MIX512 call, which used row 7.
            INVKEYI512(keyI, tweakI, 18, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            // With subkey 17 removed, the group to undo is the one that followed subkey 16, an
            // even injection, so rows 3 down to 0 are used.
            INVKEYI512(keyI, tweakI, 17, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            INVKEYI512(keyI, tweakI, 16, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 15, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            INVKEYI512(keyI, tweakI, 14, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 13, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            INVKEYI512(keyI, tweakI, 12, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 11, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            INVKEYI512(keyI, tweakI, 10, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 9, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            // Subkey 8: b0 loses the parity word k8, b5 loses k4 + t2 and b7 loses k6 + 8.
            INVKEYI512(keyI, tweakI, 8, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 7, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            INVKEYI512(keyI, tweakI, 6, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 5, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            INVKEYI512(keyI, tweakI, 4, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 3, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            INVKEYI512(keyI, tweakI, 2, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R7A, ref b[0], ref b[7], RC512.R7B, ref b[2], ref b[5], RC512.R7C, ref b[4], ref b[3], RC512.R7D);
            INVMIX512(ref b[4], ref b[1], RC512.R6A, ref b[6], ref b[3], RC512.R6B, ref b[0], ref b[5], RC512.R6C, ref b[2], ref b[7], RC512.R6D);
            INVMIX512(ref b[2], ref b[1], RC512.R5A, ref b[4], ref b[7], RC512.R5B, ref b[6], ref b[5], RC512.R5C, ref b[0], ref b[3], RC512.R5D);
            INVMIX512(ref b[0], ref b[1], RC512.R4A, ref b[2], ref b[3], RC512.R4B, ref b[4], ref b[5], RC512.R4C, ref b[6], ref b[7], RC512.R4D);

            INVKEYI512(keyI, tweakI, 1, b);

            // InvMix and permuate the 8 words
            INVMIX512(ref b[6], ref b[1], RC512.R3A, ref b[0], ref b[7], RC512.R3B, ref b[2], ref b[5], RC512.R3C, ref b[4], ref b[3], RC512.R3D);
            INVMIX512(ref b[4], ref b[1], RC512.R2A, ref b[6], ref b[3], RC512.R2B, ref b[0], ref b[5], RC512.R2C, ref b[2], ref b[7], RC512.R2D);
            INVMIX512(ref b[2], ref b[1], RC512.R1A, ref b[4], ref b[7], RC512.R1B, ref b[6], ref b[5], RC512.R1C, ref b[0], ref b[3], RC512.R1D);
            INVMIX512(ref b[0], ref b[1], RC512.R0A, ref b[2], ref b[3], RC512.R0B, ref b[4], ref b[5], RC512.R0C, ref b[6], ref b[7], RC512.R0D);

            // Removing subkey 0 undoes the very first injection and leaves the original plaintext
            // words in b.
            INVKEYI512(keyI, tweakI, 0, b);

            // Return our result
            return b;
        }

        #endregion

        #region 1024-bit KeyIs

        /// <summary>
        /// Mixes eight word pairs of buf in place, naming the words by index rather than by ref as
        /// MIX512 does. Each pair does X += Y, rotates Y left by its constant and XORs it with the
        /// new X. Every caller passes eight disjoint pairs that together cover all 16 words, so the
        /// order of the eight steps does not affect the result.
        /// </summary>
        private static void MIX1K(UInt64[] buf, byte X1, byte Y1, RC1K N1,
                                                byte X2, byte Y2, RC1K N2,
                                                byte X3, byte Y3, RC1K N3,
                                                byte X4, byte Y4, RC1K N4,
                                                byte X5, byte Y5, RC1K N5,
                                                byte X6, byte Y6, RC1K N6,
                                                byte X7, byte Y7, RC1K N7,
                                                byte X8, byte Y8, RC1K N8)
        {
            // Indices are bytes and must lie in 0 to 15, since buf is the 16-word block being
            // transformed in place.
            buf[X1] += buf[Y1];
            ROTL64(ref buf[Y1], (byte)N1);
            buf[Y1] ^= buf[X1];
            buf[X2] += buf[Y2];
            ROTL64(ref buf[Y2], (byte)N2);
            buf[Y2] ^= buf[X2];
            buf[X3] += buf[Y3];
            ROTL64(ref buf[Y3], (byte)N3);
            buf[Y3] ^= buf[X3];
            buf[X4] += buf[Y4];
            ROTL64(ref buf[Y4], (byte)N4);
            buf[Y4] ^= buf[X4];
            buf[X5] += buf[Y5];
            ROTL64(ref buf[Y5], (byte)N5);
            buf[Y5] ^= buf[X5];
            buf[X6] += buf[Y6];
            ROTL64(ref buf[Y6], (byte)N6);
            buf[Y6] ^= buf[X6];
            buf[X7] += buf[Y7];
            ROTL64(ref buf[Y7], (byte)N7);
            buf[Y7] ^= buf[X7];
            buf[X8] += buf[Y8];
            ROTL64(ref buf[Y8], (byte)N8);
            buf[Y8] ^= buf[X8];
        }

        /// <summary>
        /// Undoes MIX1K for the same index pairs and constants by applying XOR, right rotation and
        /// subtraction, in that order, to each pair.
        /// </summary>
        private static void INVMIX1K(UInt64[] buf, byte X1, byte Y1, RC1K N1,
                                                   byte X2, byte Y2, RC1K N2,
                                                   byte X3, byte Y3, RC1K N3,
                                                   byte X4, byte Y4, RC1K N4,
                                                   byte X5, byte Y5, RC1K N5,
                                                   byte X6, byte Y6, RC1K N6,
                                                   byte X7, byte Y7, RC1K N7,
                                                   byte X8, byte Y8, RC1K N8)
        {
            // buf[Y1] holds rotl(Y) ^ X and X is still the mixed value, so this XOR leaves
            // rotl(Y).
            buf[Y1] ^= buf[X1];
            ROTR64(ref buf[Y1], (byte)N1);
            buf[X1] -= buf[Y1];
            buf[Y2] ^= buf[X2];
            ROTR64(ref buf[Y2], (byte)N2);
            buf[X2] -= buf[Y2];
            buf[Y3] ^= buf[X3];
            ROTR64(ref buf[Y3], (byte)N3);
            buf[X3] -= buf[Y3];
            buf[Y4] ^= buf[X4];
            ROTR64(ref buf[Y4], (byte)N4);
            buf[X4] -= buf[Y4];
            buf[Y5] ^= buf[X5];
            ROTR64(ref buf[Y5], (byte)N5);
            buf[X5] -= buf[Y5];
            buf[Y6] ^= buf[X6];
            ROTR64(ref buf[Y6], (byte)N6);
            buf[X6] -= buf[Y6];
            buf[Y7] ^= buf[X7];
            ROTR64(ref buf[Y7], (byte)N7);
            buf[X7] -= buf[Y7];
            buf[Y8] ^= buf[X8];
            ROTR64(ref buf[Y8], (byte)N8);
            buf[X8] -= buf[Y8];
        }

        /// <summary>
        /// Adds subkey number round to all 16 words. Word i gets extended key word (round + i) mod
        /// 17, words 13 and 14 also get tweak entries round mod 3 and (round + 1) mod 3, and word
        /// 15 also gets the round number. k needs 17 words (16 plus parity) and t needs 3.
        /// </summary>
        private static void KEYI1K(UInt64[] k, UInt64[] t, byte round, UInt64[] b)
        {
            b[0] += k[round % 17];
            b[1] += k[(round + 1) % 17];
            b[2] += k[(round + 2) % 17];
            b[3] += k[(round + 3) % 17];
            b[4] += k[(round + 4) % 17];
            b[5] += k[(round + 5) % 17];
            b[6] += k[(round + 6) % 17];
            b[7] += k[(round + 7) % 17];
            b[8] += k[(round + 8) % 17];
            b[9] += k[(round + 9) % 17];
            b[10] += k[(round + 10) % 17];
            b[11] += k[(round + 11) % 17];
            b[12] += k[(round + 12) % 17];
            // For round 20: b13 gets k16 (33 mod 17) plus t2, b14 gets k0 plus t0, and b15 gets k1
            // plus 20, while b0 starts at k3.
            b[13] += k[(round + 13) % 17] + t[round % 3];
            b[14] += k[(round + 14) % 17] + t[(round + 1) % 3];
            b[15] += k[(round + 15) % 17] + round;
        }

        /// <summary>
        /// Subtracts exactly the amounts KEYI1K adds for the same round, k and t, restoring b.
        /// </summary>
        private static void INVKEYI1K(UInt64[] k, UInt64[] t, byte round, UInt64[] b)
        {
            b[0] -= k[round % 17];
            b[1] -= k[(round + 1) % 17];
            b[2] -= k[(round + 2) % 17];
            b[3] -= k[(round + 3) % 17];
            b[4] -= k[(round + 4) % 17];
            b[5] -= k[(round + 5) % 17];
            b[6] -= k[(round + 6) % 17];
            b[7] -= k[(round + 7) % 17];
            b[8] -= k[(round + 8) % 17];
            b[9] -= k[(round + 9) % 17];
            b[10] -= k[(round + 10) % 17];
            b[11] -= k[(round + 11) % 17];
            b[12] -= k[(round + 12) % 17];
            b[13] -= k[(round + 13) % 17] + t[round % 3];
            b[14] -= k[(round + 14) % 17] + t[(round + 1) % 3];
            b[15] -= k[(round + 15) % 17] + round;
        }

        /// <summary>
        /// Encrypts one 16-word block under a 16-word key and a 2-word tweak in 80 rounds: 20
        /// groups of four MIX1K calls between 21 key injections (subkeys 0 to 20). The input is
        /// copied into b and left unchanged, and the returned array is new. With feed set, the
        /// output is XORed with the original input.
        /// </summary>
        public static UInt64[] ThreeFish1024Words(UInt64[] input, UInt64[] key, UInt64[] tweak, bool feed)
        {
            // Verify inputs are correct
            if (input == null)
                throw new ArgumentNullException("input", "ThreeFish1024Words: input cannot be null!");
            if (key == null)
                throw new ArgumentNullException("key", "ThreeFish1024Words: key cannot be null!");
            if (tweak == null)
                throw new ArgumentNullException("tweak", "ThreeFish1024Words: tweak cannot be null!");

            // Verify inputs are oflength
            if (input.Length != 16)
                throw new ArgumentException("ThreeFish1024Words: Incorrect length for input word array (length != 16).", "input");
            if (key.Length != 16)
                throw new ArgumentException("ThreeFish1024Words: Incorrect length for key word array (length != 16).", "key");
            if (tweak.Length != 2)
                throw new ArgumentException("ThreeFish1024Words: Incorrect length for tweak word array (length != 2).", "tweak");

            // Local vars
            UInt64[] b = new UInt64[] { input[0], input[1], input[2], input[3], input[4], input[5], input[6], input[7],
                                        input[8], input[9], input[10], input[11], input[12], input[13], input[14], input[15]};
            // A 17-word extended key with the parity word last, matching the modulo 17 indexing in
            // KEYI1K.
            UInt64[] keyI = new UInt64[] { key[0], key[1], key[2], key[3], key[4], key[5], key[6], key[7], 
                                           key[8], key[9], key[10], key[11], key[12], key[13], key[14], key[15], KEY_PARITY(key) };
            UInt64[] tweakI = new UInt64[] { tweak[0], tweak[1], (tweak[0] ^ tweak[1]) };
            // cipher stays null unless feed is set, and it is read only under that same condition.
            UInt64[] cipher = null;

            // If feed forward was requested, save the cipher
            if (feed)
                cipher = new UInt64[] { input[0], input[1], input[2], input[3], input[4], input[5], input[6], input[7],
                                        input[8], input[9], input[10], input[11], input[12], input[13], input[14], input[15]};

            // Subkey 0 precedes the first mix group.
            KEYI1K(keyI, tweakI, 0, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            // Each of the four calls in a group pairs the 16 words differently, and these index
            // lists are the word permutation between rounds. InvThreeFish1024Words repeats them
            // exactly, so changing one index here requires the same change there.
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            // Odd groups reuse the same four pair layouts with rows 4 to 7 of RC1K.
            KEYI1K(keyI, tweakI, 1, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            KEYI1K(keyI, tweakI, 2, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 3, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            KEYI1K(keyI, tweakI, 4, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 5, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            KEYI1K(keyI, tweakI, 6, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 7, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            KEYI1K(keyI, tweakI, 8, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 9, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            // Subkey 10: b0 gets k10, b13 gets k6 + t1, b14 gets k7 + t2 and b15 gets k8 + 10.
            KEYI1K(keyI, tweakI, 10, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 11, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            KEYI1K(keyI, tweakI, 12, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 13, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            KEYI1K(keyI, tweakI, 14, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 15, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            KEYI1K(keyI, tweakI, 16, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 17, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            // Unlike the 512-bit and 256-bit versions, subkey 18 is not the last here: two more
            // groups follow, ending with subkey 20.
            KEYI1K(keyI, tweakI, 18, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);
            MIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            MIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            MIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);

            KEYI1K(keyI, tweakI, 19, b);

            // Mix the 16 words (each into a separate word)
            MIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);
            MIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            MIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            MIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);

            // Final injection, subkey 20; since 20 mod 17 = 3, b0 gets k3.
            KEYI1K(keyI, tweakI, 20, b);

            // Perform our feed forward if requested
            if (feed)
            {
                // XORs the saved input words into the output, bounded by the 16 words of b.
                for (Byte i = 0; i <= b.GetUpperBound(0); i++)
                    b[i] ^= cipher[i];
            }

            // Return our result
            return b;
        }

        /// <summary>
        /// Decrypts one 16-word block by removing subkeys 20 down to 0 and undoing each group of
        /// MIX1K calls in reverse call order with INVMIX1K, using the same index pairs and
        /// constants. It reverses only ThreeFish1024Words output produced without feed-forward.
        /// </summary>
        public static UInt64[] InvThreeFish1024Words(UInt64[] input, UInt64[] key, UInt64[] tweak)
        {
            // Verify inputs are correct
            if (input == null)
                throw new ArgumentNullException("input", "InvThreeFish1024Words: input cannot be null!");
            if (key == null)
                throw new ArgumentNullException("key", "InvThreeFish1024Words: key cannot be null!");
            if (tweak == null)
                throw new ArgumentNullException("tweak", "InvThreeFish1024Words: tweak cannot be null!");

            // Verify inputs are oflength
            if (input.Length != 16)
                throw new ArgumentException("InvThreeFish1024Words: Incorrect length for input word array (length != 16).", "input");
            if (key.Length != 16)
                throw new ArgumentException("InvThreeFish1024Words: Incorrect length for key word array (length != 16).", "key");
            if (tweak.Length != 2)
                throw new ArgumentException("InvThreeFish1024Words: Incorrect length for tweak word array (length != 2).", "tweak");

            // Local vars
            UInt64[] b = new UInt64[] { input[0], input[1], input[2], input[3], input[4], input[5], input[6], input[7],
                                        input[8], input[9], input[10], input[11], input[12], input[13], input[14], input[15]};
            UInt64[] keyI = new UInt64[] { key[0], key[1], key[2], key[3], key[4], key[5], key[6], key[7], key[8], key[9], key[10],
                                           key[11], key[12], key[13], key[14], key[15], KEY_PARITY(key) };
            UInt64[] tweakI = new UInt64[] { tweak[0], tweak[1], (tweak[0] ^ tweak[1]) };

            // Subkey 20 was added last, so it is removed first. The group that follows here undoes
            // the odd group that used rows 4 to 7, starting from row 7.
            INVKEYI1K(keyI, tweakI, 20, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            // Removing subkey 19 exposes the even group that followed subkey 18, so rows 3 down to
            // 0 are undone next.
            INVKEYI1K(keyI, tweakI, 19, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 18, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 17, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 16, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 15, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 14, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 13, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 12, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 11, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 10, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 9, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            // Subkey 8 of the 1024-bit schedule: b0 loses k8, b13 loses k4 + t2, b14 loses k5 + t0
            // and b15 loses k6 + 8.
            INVKEYI1K(keyI, tweakI, 8, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 7, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 6, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 5, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 4, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 3, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            INVKEYI1K(keyI, tweakI, 2, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R7A, 2, 11, RC1K.R7B, 6, 13, RC1K.R7C, 4, 9, RC1K.R7D, 14, 1, RC1K.R7E, 8, 5, RC1K.R7F, 10, 3, RC1K.R7G, 12, 7, RC1K.R7H);
            INVMIX1K(b, 0, 7, RC1K.R6A, 2, 5, RC1K.R6B, 4, 3, RC1K.R6C, 6, 1, RC1K.R6D, 12, 15, RC1K.R6E, 14, 13, RC1K.R6F, 8, 11, RC1K.R6G, 10, 9, RC1K.R6H);
            INVMIX1K(b, 0, 9, RC1K.R5A, 2, 13, RC1K.R5B, 6, 11, RC1K.R5C, 4, 15, RC1K.R5D, 10, 7, RC1K.R5E, 12, 3, RC1K.R5F, 14, 5, RC1K.R5G, 8, 1, RC1K.R5H);
            INVMIX1K(b, 0, 1, RC1K.R4A, 2, 3, RC1K.R4B, 4, 5, RC1K.R4C, 6, 7, RC1K.R4D, 8, 9, RC1K.R4E, 10, 11, RC1K.R4F, 12, 13, RC1K.R4G, 14, 15, RC1K.R4H);

            INVKEYI1K(keyI, tweakI, 1, b);

            // InvMix and permuate the 16 words
            INVMIX1K(b, 0, 15, RC1K.R3A, 2, 11, RC1K.R3B, 6, 13, RC1K.R3C, 4, 9, RC1K.R3D, 14, 1, RC1K.R3E, 8, 5, RC1K.R3F, 10, 3, RC1K.R3G, 12, 7, RC1K.R3H);
            INVMIX1K(b, 0, 7, RC1K.R2A, 2, 5, RC1K.R2B, 4, 3, RC1K.R2C, 6, 1, RC1K.R2D, 12, 15, RC1K.R2E, 14, 13, RC1K.R2F, 8, 11, RC1K.R2G, 10, 9, RC1K.R2H);
            INVMIX1K(b, 0, 9, RC1K.R1A, 2, 13, RC1K.R1B, 6, 11, RC1K.R1C, 4, 15, RC1K.R1D, 10, 7, RC1K.R1E, 12, 3, RC1K.R1F, 14, 5, RC1K.R1G, 8, 1, RC1K.R1H);
            INVMIX1K(b, 0, 1, RC1K.R0A, 2, 3, RC1K.R0B, 4, 5, RC1K.R0C, 6, 7, RC1K.R0D, 8, 9, RC1K.R0E, 10, 11, RC1K.R0F, 12, 13, RC1K.R0G, 14, 15, RC1K.R0H);

            // The last step removes subkey 0, which returns the plaintext words.
            INVKEYI1K(keyI, tweakI, 0, b);

            // Return our result
            return b;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Rotates a 64-bit word left in place. The two shifted parts occupy disjoint bits, so
        /// adding them gives the same result as ORing them. inRot must be between 1 and 63, and
        /// every value in the rotation tables is.
        /// </summary>
        private static void ROTL64(ref UInt64 inWd, byte inRot)
        {
            // With inRot = 8, 0xFF00000000000000 becomes 0x00000000000000FF: the byte pushed out
            // on the left comes back through the right shift by 56.
            inWd = (inWd << inRot) + (inWd >> (64 - inRot));
        }

        /// <summary>
        /// Rotates right in place, the exact inverse of ROTL64 for the same count; the INVMIX
        /// functions use it to undo the forward rotation.
        /// </summary>
        private static void ROTR64(ref UInt64 inWd, byte inRot)
        {
            // With inRot = 8, 0x00000000000000FF becomes 0xFF00000000000000.
            inWd = (inWd >> inRot) + (inWd << (64 - inRot));
        }

        /// <summary>
        /// Computes the extra key word as THREEFISH_PARITY XORed with every word of k; a null k
        /// returns the constant alone. Every caller in this class passes the whole key array.
        /// </summary>
        private static UInt64 KEY_PARITY(params UInt64[] k)
        {
            // The parity always starts with THREEFISH_PARITY
            UInt64 p = THREEFISH_PARITY;
            // XOR it with the next bytes
            if (k != null)
            {
                // XOR does not depend on order, so the parity depends only on the key word values.
                foreach (UInt64 b in k)
                    p ^= b;
            }
            return p;
        }

        /// <summary>
        /// Clears the UInt64 array in secure fashion by filling the words of the array with a constant value and xor'ing it back on itself
        /// </summary>
        /// <param name="inBytes">Word array to clear</param>
        public static void ClearBytes(UInt64[] inBytes)
        {
            // Walks from the lower bound to the upper bound, so an empty array is left as is, and
            // a null array throws when its bounds are read.
            for (Int32 x = inBytes.GetLowerBound(0); x <= inBytes.GetUpperBound(0); x++)
            {
                // Setting 0xFF and then XORing a word with itself always yields 0, so each word
                // ends as zero.
                inBytes[x] = 0xFF;
                inBytes[x] ^= inBytes[x];
            }
        }

        #endregion

        #region 256-bit KeyIs

        /// <summary>
        /// Two-pair version of MIX512 using RC256 constants: X += Y, then Y is rotated left and
        /// XORed with the new X. The two pairs never share a word.
        /// </summary>
        private static void MIX256(ref UInt64 X1, ref UInt64 Y1, RC256 N1,
                                         ref UInt64 X2, ref UInt64 Y2, RC256 N2)
        {
            X1 = X1 + Y1;
            ROTL64(ref Y1, (byte)N1);
            Y1 = Y1 ^ X1;
            X2 = X2 + Y2;
            ROTL64(ref Y2, (byte)N2);
            Y2 = Y2 ^ X2;
        }

        /// <summary>
        /// Undoes MIX256 for the same pairs and constants, pair by pair: XOR, rotate right,
        /// subtract.
        /// </summary>
        private static void INVMIX256(ref UInt64 X1, ref UInt64 Y1, RC256 N1,
                                             ref UInt64 X2, ref UInt64 Y2, RC256 N2)
        {
            Y1 = Y1 ^ X1;
            ROTR64(ref Y1, (byte)N1);
            X1 = X1 - Y1;
            Y2 = Y2 ^ X2;
            ROTR64(ref Y2, (byte)N2);
            X2 = X2 - Y2;
        }

        /// <summary>
        /// Adds subkey number round to the four words. Word i gets extended key word (round + i)
        /// mod 5, words 1 and 2 also get tweak entries round mod 3 and (round + 1) mod 3, and word
        /// 3 gets the round number. For round 18: b0 gets k3, b1 gets k4 + t0, b2 gets k0 + t1 and
        /// b3 gets k1 + 18.
        /// </summary>
        private static void KEYI256(UInt64[] k, UInt64[] t, byte round, UInt64[] b)
        {
            b[0] += k[round % 5];
            // Round 0 adds t0 to b1 and t1 to b2; round 1 moves on to t1 and t2, and round 2 to t2
            // and t0.
            b[1] += k[(round + 1) % 5] + t[round % 3];
            b[2] += k[(round + 2) % 5] + t[(round + 1) % 3];
            b[3] += k[(round + 3) % 5] + round;
        }

        /// <summary>
        /// Exact inverse of KEYI256 for the same round, k and t.
        /// </summary>
        private static void INVKEYI256(UInt64[] k, UInt64[] t, byte round, UInt64[] b)
        {
            b[0] -= k[round % 5];
            b[1] -= k[(round + 1) % 5] + t[round % 3];
            b[2] -= k[(round + 2) % 5] + t[(round + 1) % 3];
            b[3] -= k[(round + 3) % 5] + round;
        }

        /// <summary>
        /// Encrypts one 4-word block under a 4-word key and a 2-word tweak in 72 rounds: 18 groups
        /// of four MIX256 calls between subkeys 0 to 18. The input is copied, and with feed set the
        /// output is XORed with the original input.
        /// </summary>
        public static UInt64[] ThreeFish256Words(UInt64[] input, UInt64[] key, UInt64[] tweak, bool feed)
        {
            // Verify inputs are correct
            if (input == null)
                throw new ArgumentNullException("input", "ThreeFish256Words: input cannot be null!");
            if (key == null)
                throw new ArgumentNullException("key", "ThreeFish256Words: key cannot be null!");
            if (tweak == null)
                throw new ArgumentNullException("tweak", "ThreeFish256Words: tweak cannot be null!");

            // Verify inputs are oflength
            if (input.Length != 4)
                throw new ArgumentException("ThreeFish256Words: Incorrect length for input word array (length != 4).", "input");
            if (key.Length != 4)
                throw new ArgumentException("ThreeFish256Words: Incorrect length for key word array (length != 4).", "key");
            if (tweak.Length != 2)
                throw new ArgumentException("ThreeFish256Words: Incorrect length for tweak word array (length != 2).", "tweak");

            // Local vars
            UInt64[] b = new UInt64[] { input[0], input[1], input[2], input[3] };
            // A five-word extended key with the parity word last, for the modulo 5 indexing in
            // KEYI256.
            UInt64[] keyI = new UInt64[] { key[0], key[1], key[2], key[3], KEY_PARITY(key) };
            UInt64[] tweakI = new UInt64[] { tweak[0], tweak[1], tweak[0] ^ tweak[1] };
            // cipher stays null unless feed is set, and it is only read when feed is set.
            UInt64[] cipher = null;

            // If feed forward was requested, save the cipher
            if (feed)
                cipher = new UInt64[] { input[0], input[1], input[2], input[3] };

            // Subkey 0 comes before the first group.
            KEYI256(keyI, tweakI, 0, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            // The pairing alternates between (0,1),(2,3) and (0,3),(2,1); this swap of partners is
            // the whole word permutation of the 256-bit version.
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 1, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            KEYI256(keyI, tweakI, 2, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 3, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            KEYI256(keyI, tweakI, 4, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 5, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            KEYI256(keyI, tweakI, 6, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 7, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            KEYI256(keyI, tweakI, 8, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 9, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            // Subkey 10: since 10 mod 5 = 0, the key words line up with their own positions, b1
            // also gets t1, b2 gets t2 and b3 gets 10.
            KEYI256(keyI, tweakI, 10, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 11, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            KEYI256(keyI, tweakI, 12, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 13, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            KEYI256(keyI, tweakI, 14, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 15, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            KEYI256(keyI, tweakI, 16, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);
            MIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            MIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            MIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);

            KEYI256(keyI, tweakI, 17, b);

            // Mix the 4 words
            MIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);
            MIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            MIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            MIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);

            // Final injection, subkey 18.
            KEYI256(keyI, tweakI, 18, b);

            // Perform our feed forward if requested
            if (feed)
            {
                // Feed-forward over the four output words.
                for (Byte i = 0; i <= b.GetUpperBound(0); i++)
                    b[i] ^= cipher[i];
            }

            // Return our result
            return b;
        }

        /// <summary>
        /// Decrypts one 4-word block by removing subkeys 18 down to 0 and undoing each group of
        /// MIX256 calls with INVMIX256 in reverse order. It reverses only ThreeFish256Words output
        /// produced without feed-forward.
        /// </summary>
        public static UInt64[] InvThreeFish256Words(UInt64[] input, UInt64[] key, UInt64[] tweak)
        {
            // Verify inputs are correct
            if (input == null)
                throw new ArgumentNullException("input", "InvThreeFish256Words: input cannot be null!");
            if (key == null)
                throw new ArgumentNullException("key", "InvThreeFish256Words: key cannot be null!");
            if (tweak == null)
                throw new ArgumentNullException("tweak", "InvThreeFish256Words: tweak cannot be null!");

            // Verify inputs are oflength
            if (input.Length != 4)
                throw new ArgumentException("InvThreeFish256Words: Incorrect length for input word array (length != 4).", "input");
            if (key.Length != 4)
                throw new ArgumentException("InvThreeFish256Words: Incorrect length for key word array (length != 4).", "key");
            if (tweak.Length != 2)
                throw new ArgumentException("InvThreeFish256Words: Incorrect length for tweak word array (length != 2).", "tweak");

            // Local vars
            UInt64[] b = new UInt64[] { input[0], input[1], input[2], input[3] };
            UInt64[] keyI = new UInt64[] { key[0], key[1], key[2], key[3], KEY_PARITY(key) };
            UInt64[] tweakI = new UInt64[] { tweak[0], tweak[1], tweak[0] ^ tweak[1] };

            // Subkey 18 is removed first. The following group undoes the odd group, whose last
            // call used the (0,3),(2,1) pairing with row 7.
            INVKEYI256(keyI, tweakI, 18, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            // With subkey 17 removed, the rows 3 to 0 of the group that followed even subkey 16
            // are undone.
            INVKEYI256(keyI, tweakI, 17, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            INVKEYI256(keyI, tweakI, 16, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 15, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            INVKEYI256(keyI, tweakI, 14, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 13, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            INVKEYI256(keyI, tweakI, 12, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 11, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            INVKEYI256(keyI, tweakI, 10, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 9, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            // Subkey 8: b0 loses k3 (8 mod 5), b1 loses k4 + t2, b2 loses k0 + t0 and b3 loses k1
            // + 8.
            INVKEYI256(keyI, tweakI, 8, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 7, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            INVKEYI256(keyI, tweakI, 6, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 5, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            INVKEYI256(keyI, tweakI, 4, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 3, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            INVKEYI256(keyI, tweakI, 2, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R7A, ref b[2], ref b[1], RC256.R7B);
            INVMIX256(ref b[0], ref b[1], RC256.R6A, ref b[2], ref b[3], RC256.R6B);
            INVMIX256(ref b[0], ref b[3], RC256.R5A, ref b[2], ref b[1], RC256.R5B);
            INVMIX256(ref b[0], ref b[1], RC256.R4A, ref b[2], ref b[3], RC256.R4B);

            INVKEYI256(keyI, tweakI, 1, b);

            // Mix and permuate the 4 words
            INVMIX256(ref b[0], ref b[3], RC256.R3A, ref b[2], ref b[1], RC256.R3B);
            INVMIX256(ref b[0], ref b[1], RC256.R2A, ref b[2], ref b[3], RC256.R2B);
            INVMIX256(ref b[0], ref b[3], RC256.R1A, ref b[2], ref b[1], RC256.R1B);
            INVMIX256(ref b[0], ref b[1], RC256.R0A, ref b[2], ref b[3], RC256.R0B);

            // Removing subkey 0 restores the plaintext words.
            INVKEYI256(keyI, tweakI, 0, b);

            // Return our result
            return b;
        }

        #endregion
    }
}
