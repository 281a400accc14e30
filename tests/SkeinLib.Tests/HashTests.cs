/*
 * Checks the HashAlgorithm-style classes Skein256, Skein512 and Skein1024, and the keyed HMACSkein
 * classes. It covers known answers, repeat calls on one instance, offset and count checks, and the
 * order in which an HMAC key may be set. Unlike the Ex classes, one Initialize here serves many
 * ComputeHash calls. An HMAC instance needs Initialize before its Key is set, and the Key is fixed
 * once a hash is made. Its output equals Skein256Ex keyed with the same bytes.
 */
using System;
using System.Security.Cryptography;
using Xunit;

namespace SkeinLib.Tests
{
    public class HashTests
    {
        [Fact]
        public void Skein512HashesAnArrayAndARangeOfOne()
        {
            var skein = new Skein512();
            skein.Initialize();

            Assert.Equal(Known.Skein512Abc, Known.Hex(skein.ComputeHash(Known.Abc)));
            byte[] framed = { 0x01, 0x61, 0x62, 0x63, 0x02 };
            // Offset 1 and count 3 pick 61 62 63, the ASCII "abc", out of the framing bytes.
            Assert.Equal(Known.Skein512Abc, Known.Hex(skein.ComputeHash(framed, 1, 3)));
        }

        [Fact]
        public void EveryHashAndMacClassGivesTheKnownAnswerOnEachCall()
        {
            var s256 = new Skein256();
            s256.Initialize();
            var s512 = new Skein512();
            s512.Initialize();
            var s1024 = new Skein1024();
            s1024.Initialize();
            var h256 = new HMACSkein256();
            h256.Initialize();
            h256.Key = Known.Key;
            var h512 = new HMACSkein512();
            h512.Initialize();
            h512.Key = Known.Key;
            var h1024 = new HMACSkein1024();
            h1024.Initialize();
            h1024.Key = Known.Key;

            // A second round proves that each ComputeHash leaves the instance ready to give the
            // same answer again.
            for (int call = 0; call < 2; call++)
            {
                Assert.Equal(Known.Skein256FF, Known.Hex(s256.ComputeHash(Known.FF)));
                Assert.Equal(Known.Skein512FF, Known.Hex(s512.ComputeHash(Known.FF)));
                Assert.Equal(Known.Skein1024FF, Known.Hex(s1024.ComputeHash(Known.FF)));
                Assert.Equal(Known.Keyed256Abc, Known.Hex(h256.ComputeHash(Known.Abc)));
                Assert.Equal(Known.Keyed512Abc, Known.Hex(h512.ComputeHash(Known.Abc)));
                Assert.Equal(Known.Keyed1024Abc, Known.Hex(h1024.ComputeHash(Known.Abc)));
            }
            // HashSize is reported in bits and matches each class's Skein size.
            Assert.Equal(new[] { 256, 512, 1024 }, new[] { h256.HashSize, h512.HashSize, h1024.HashSize });
        }

        [Fact]
        public void HashClassesRefuseUninitializedStateAndBadArguments()
        {
            Assert.Throws<InvalidOperationException>(() => new Skein256().ComputeHash(Known.FF));
            Assert.Throws<InvalidOperationException>(() => new Skein512().ComputeHash(Known.FF));
            Assert.Throws<InvalidOperationException>(() => new Skein1024().ComputeHash(Known.FF));

            var skein = new Skein1024();
            skein.Initialize();
            Assert.Throws<ArgumentNullException>(() => skein.ComputeHash((byte[])null));
            // With a 3-byte input, offset 3 and count 1 end at 4, count 0 is refused, and offset 1
            // and count 3 also end at 4; all are out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => skein.ComputeHash(Known.Abc, 3, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => skein.ComputeHash(Known.Abc, 0, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => skein.ComputeHash(Known.Abc, 1, 3));
        }

        [Fact]
        public void HmacKeyIsSetOnlyAfterInitializeAndIsNeededToHash()
        {
            var hmac = new HMACSkein256();
            Assert.Null(hmac.Key);
            // Before Initialize the key reads as null and cannot be set.
            Assert.Throws<CryptographicException>(() => hmac.Key = Known.Key);
            hmac.Initialize();
            Assert.Throws<InvalidOperationException>(() => hmac.ComputeHash(Known.Abc));

            hmac.Key = Known.Key;
            hmac.ComputeHash(Known.Abc);
            // After a hash the key is locked until the next Initialize.
            Assert.Throws<CryptographicException>(() => hmac.Key = Known.Salt);

            hmac.Initialize();
            hmac.Key = Known.Salt;
            // Re-keying after Initialize gives exactly the Skein-256 keyed hash with a 256-bit
            // output.
            Assert.Equal(new Skein256Ex(256, Known.Salt).ComputeHash(Known.Abc), hmac.ComputeHash(Known.Abc));

            hmac.Initialize();
            ((KeyedHashAlgorithm)hmac).Key = Known.Key;
            Assert.Equal(Known.Keyed256Abc, Known.Hex(hmac.ComputeHash(Known.Abc)));
        }
    }
}
