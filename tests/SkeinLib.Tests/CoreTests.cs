/*
 * Drives the low-level SkeinCore API directly, with no wrapper classes. It covers the
 * random-generator calls and the UBI sequence: Initialize, then optional key-id, nonce, public-key
 * or personalization blocks, then ProcessMessage, then ProcessStandardOutput. State is a ulong
 * array passed by ref, so each call acts on the caller's array. Tests clone it to compare two
 * paths that start from one point. Expected values come from Known.
 */
using System;
using Xunit;

namespace SkeinLib.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SystemRngStartsFreshAndUpdateMovesItOn()
        {
            ulong[] rng = SkeinCore.InitializeRng(8);
            // Two states made the same way must still give different output, so InitializeRng does
            // not start from a fixed value; the clone pins the later comparisons to rng's exact
            // start.
            ulong[] other = SkeinCore.InitializeRng(8);
            ulong[] copy = (ulong[])rng.Clone();

            byte[] bytes = SkeinCore.ProcessRngOutput(ref rng, 100);
            Assert.NotEqual(bytes, SkeinCore.ProcessRngOutput(ref other, 100));
            // Output is deterministic per state: copy began equal to rng and yields the same 100
            // bytes.
            Assert.Equal(bytes, SkeinCore.ProcessRngOutput(ref copy, 100));

            SkeinCore.UpdateRng(ref rng, Known.Abc);
            // rng and copy have each given 100 bytes from the same state, so the update with "abc"
            // is the only difference left between them.
            Assert.NotEqual(SkeinCore.ProcessRngOutput(ref rng, 100), SkeinCore.ProcessRngOutput(ref copy, 100));

            // 5 is not one of the word counts 4, 8 and 16 that these tests use.
            Assert.Throws<ArgumentException>(() => SkeinCore.InitializeRng(5));
            Assert.Throws<ArgumentOutOfRangeException>(() => SkeinCore.ProcessRngOutput(ref rng, 0));
            Assert.Throws<ArgumentException>(() => SkeinCore.UpdateRng(ref rng, new byte[0]));
        }

        [Fact]
        public void UbiCallsComposeIntoTheKnownHash()
        {
            // 8 words is the 512-bit state, while the configured output length is 1024 bits.
            ulong[] state = SkeinCore.Initialize(8, 1024);
            SkeinCore.ProcessMessage(ref state, Known.Abc);
            ulong[] copy = (ulong[])state.Clone();
            // 1024 bits from a 512-bit state takes two 64-byte output blocks; the first equals a
            // 512-bit read of the clone, and the second differs from it, so each block is produced
            // separately rather than repeated.
            byte[] twoBlocks = SkeinCore.ProcessStandardOutput(ref state, 1024);
            Assert.Equal(SkeinCore.ProcessStandardOutput(ref copy, 512), twoBlocks[..64]);
            Assert.NotEqual(twoBlocks[..64], twoBlocks[64..]);

            // With 512 set as the output length, the same steps give the known Skein-512-512
            // answer for "abc".
            state = SkeinCore.Initialize(8, 512);
            SkeinCore.ProcessMessage(ref state, Known.Abc);
            Assert.Equal(Known.Skein512Abc, Known.Hex(SkeinCore.ProcessStandardOutput(ref state, 512)));
        }

        [Fact]
        public void NonceAndPublicKeyBlocksEachChangeTheHash()
        {
            // Both states start keyed alike and differ only in whether Salt enters as a nonce
            // block or a public-key block, so unequal hashes show that the block type is mixed in,
            // not just the bytes.
            ulong[] withNonce = SkeinCore.Initialize(8, 512, Known.Key);
            SkeinCore.ProcessNonce(ref withNonce, Known.Salt);
            ulong[] withPublicKey = SkeinCore.Initialize(8, 512, Known.Key);
            SkeinCore.ProcessPublicKey(ref withPublicKey, Known.Salt);
            SkeinCore.ProcessMessage(ref withNonce, Known.Abc);
            SkeinCore.ProcessMessage(ref withPublicKey, Known.Abc);

            string nonceHash = Known.Hex(SkeinCore.ProcessStandardOutput(ref withNonce, 512));
            string publicKeyHash = Known.Hex(SkeinCore.ProcessStandardOutput(ref withPublicKey, 512));
            Assert.NotEqual(Known.Keyed512Abc, nonceHash);
            Assert.NotEqual(Known.Keyed512Abc, publicKeyHash);
            Assert.NotEqual(nonceHash, publicKeyHash);
        }

        [Fact]
        public void UbiCallsRefuseBadArguments()
        {
            // 12 bits is not a multiple of 8 and throws ArgumentException, while 0 is out of
            // range.
            Assert.Throws<ArgumentException>(() => SkeinCore.Initialize(5, 512));
            Assert.Throws<ArgumentOutOfRangeException>(() => SkeinCore.Initialize(8, 0));
            Assert.Throws<ArgumentException>(() => SkeinCore.Initialize(8, 12));

            // Five words match no state size.
            ulong[] broken = new ulong[5];
            Assert.Throws<ArgumentException>(() => SkeinCore.ProcessMessage(ref broken, Known.Abc));

            ulong[] state = SkeinCore.Initialize(8, 512);
            // Each optional block refuses empty input, and the nonce also refuses null.
            Assert.Throws<ArgumentException>(() => SkeinCore.ProcessPersonalization(ref state, new byte[0]));
            Assert.Throws<ArgumentException>(() => SkeinCore.ProcessPublicKey(ref state, new byte[0]));
            Assert.Throws<ArgumentException>(() => SkeinCore.ProcessKeyId(ref state, new byte[0]));
            Assert.Throws<ArgumentException>(() => SkeinCore.ProcessNonce(ref state, null));
            Assert.Throws<ArgumentException>(() => SkeinCore.ProcessStandardOutput(ref state, 12));
            Assert.Throws<ArgumentOutOfRangeException>(() => SkeinCore.ProcessMessage(ref state, new byte[200], 0, 1, 0, 1));
        }
    }
}
