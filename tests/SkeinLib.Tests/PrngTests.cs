/*
 * Runs one set of checks on each PRNG class. The same seed gives the same bytes, each GetBytes
 * moves the stream on, and both a second Initialize argument and Update change it. The classes
 * refuse empty input, a zero byte count, and any use before Initialize or after Clear.
 */
using System;
using Xunit;

namespace SkeinLib.Tests
{
    public class PrngTests
    {
        /// <summary>
        /// Any non-empty seed would serve; outputs are only compared with each other.
        /// </summary>
        private static readonly byte[] Seed = { 4, 8, 15, 16, 23, 42 };

        [Theory]
        [InlineData(typeof(Skein256Prng))]
        [InlineData(typeof(Skein512Prng))]
        [InlineData(typeof(Skein1024Prng))]
        public void PrngRepeatsForASeedAndMovesOnWithEachCall(Type prngType)
        {
            // dynamic binds Initialize, GetBytes and Update at run time, so one body serves all
            // three types.
            dynamic first = Activator.CreateInstance(prngType);
            dynamic second = Activator.CreateInstance(prngType);
            first.Initialize(Seed);
            second.Initialize(Seed);

            byte[] bytes = first.GetBytes(300);
            Assert.Equal(bytes, (byte[])second.GetBytes(300));
            // A second read from the same instance must differ from the first.
            Assert.NotEqual(bytes, (byte[])first.GetBytes(300));

            // Initialize starts the state over, so the extra argument is the only difference from
            // the first stream.
            second.Initialize(Seed, new byte[] { 1 });
            Assert.NotEqual(bytes, (byte[])second.GetBytes(300));

            second.Initialize(Seed);
            second.Update(new byte[] { 1 });
            Assert.NotEqual(bytes, (byte[])second.GetBytes(300));
        }

        [Theory]
        [InlineData(typeof(Skein256Prng))]
        [InlineData(typeof(Skein512Prng))]
        [InlineData(typeof(Skein1024Prng))]
        public void PrngRefusesBadArgumentsAndUseWithoutInitialize(Type prngType)
        {
            dynamic prng = Activator.CreateInstance(prngType);
            Assert.Throws<ArgumentException>(() => { prng.Initialize(new byte[0]); });
            Assert.Throws<ArgumentException>(() => { prng.Initialize(Seed, new byte[0]); });
            Assert.Throws<InvalidOperationException>(() => { prng.GetBytes(1); });
            Assert.Throws<InvalidOperationException>(() => { prng.Update(Seed); });

            prng.Initialize(Seed);
            // A zero byte count is out of range once the instance is ready.
            Assert.Throws<ArgumentOutOfRangeException>(() => { prng.GetBytes(0); });
            Assert.Throws<ArgumentException>(() => { prng.Update(new byte[0]); });
            // Clear returns the instance to the uninitialized state.
            prng.Clear();
            Assert.Throws<InvalidOperationException>(() => { prng.GetBytes(1); });
        }
    }
}
