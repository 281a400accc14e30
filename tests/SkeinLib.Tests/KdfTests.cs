/*
 * Pins the two key-derivation functions of the Ex classes to explicit SkeinCore sequences and
 * checks their argument limits. DeriveKey keys the state with the master key, adds the identifier
 * as a key-id block and hashes the salt as the message. DeriveKeyFromPassword keys with the
 * password and hashes password-then-salt repeated once per iteration.
 */
using System;
using Xunit;

namespace SkeinLib.Tests
{
    public class KdfTests
    {
        [Fact]
        public void DeriveKeyIsTheKeyedHashOfIdentifierAndSalt()
        {
            // A 256-bit key from the 512-bit state matches a fixed known answer.
            Assert.Equal(Known.DerivedEnc256, Known.Hex(Skein512Ex.DeriveKey(Known.Key, "enc", 256, Known.Salt)));

            // Other state widths and output lengths (512 bits from Skein-256, 384 from Skein-1024)
            // follow the same steps, so the output length does not depend on the state width.
            Assert.Equal(LowLevelDerive(4, 512), Skein256Ex.DeriveKey(Known.Key, "enc", 512, Known.Salt));
            Assert.Equal(LowLevelDerive(16, 384), Skein1024Ex.DeriveKey(Known.Key, "enc", 384, Known.Salt));
        }

        /// <summary>
        /// A string identifier enters as its UTF-8 bytes.
        /// </summary>
        private static byte[] LowLevelDerive(byte wordWidth, int hashBitLength)
        {
            ulong[] state = SkeinCore.Initialize(wordWidth, (ulong)hashBitLength, Known.Key);
            SkeinCore.ProcessKeyId(ref state, System.Text.Encoding.UTF8.GetBytes("enc"));
            SkeinCore.ProcessMessage(ref state, Known.Salt);
            return SkeinCore.ProcessStandardOutput(ref state, (ulong)hashBitLength);
        }

        [Fact]
        public void DeriveKeyFromPasswordHashesRepeatedPasswordAndSaltKeyedByThePassword()
        {
            byte[] password = System.Text.Encoding.UTF8.GetBytes("correct horse");
            // Each copy is "correct horse" (13 bytes) plus the 8-byte salt, or 21 bytes, so 10
            // copies make 210 bytes.
            byte[] repeated = new byte[(password.Length + Known.Salt.Length) * 10];
            for (int i = 0; i < 10; i++)
            {
                password.CopyTo(repeated, i * (password.Length + Known.Salt.Length));
                Known.Salt.CopyTo(repeated, i * (password.Length + Known.Salt.Length) + password.Length);
            }
            ulong[] state = SkeinCore.Initialize(8, 512, password);
            SkeinCore.ProcessMessage(ref state, repeated);

            // A string password with 10 iterations on Skein512Ex gives the 512-bit result of the
            // manual sequence.
            Assert.Equal(SkeinCore.ProcessStandardOutput(ref state, 512), Skein512Ex.DeriveKeyFromPassword("correct horse", Known.Salt, 10));
            // Salts A0..A7 and B0..B7 must give different keys.
            Assert.NotEqual(Skein256Ex.DeriveKeyFromPassword(password, Known.Salt), Skein256Ex.DeriveKeyFromPassword(password, Known.Counting(8, 0xB0)));
            // The default output is 128 bytes, or 1024 bits, for the 1024-bit class.
            Assert.Equal(128, Skein1024Ex.DeriveKeyFromPassword(password, Known.Salt).Length);
        }

        [Fact]
        public void KeyDerivationRefusesBadArguments()
        {
            // An identifier that is whitespace or empty is refused.
            Assert.Throws<ArgumentException>(() => Skein512Ex.DeriveKey(Known.Key, " ", 256, Known.Salt));
            Assert.Throws<ArgumentException>(() => Skein512Ex.DeriveKey(Known.Key, new byte[0], 256, Known.Salt));

            Assert.Throws<ArgumentOutOfRangeException>(() => Skein512Ex.DeriveKeyFromPassword(Known.Key, Known.Salt, 80, 0));
            Assert.Throws<ArgumentException>(() => Skein512Ex.DeriveKeyFromPassword(" ", Known.Salt));
            // 9 iterations is out of range, while the 10 and 80 used above are accepted.
            Assert.Throws<ArgumentOutOfRangeException>(() => Skein512Ex.DeriveKeyFromPassword(Known.Key, Known.Salt, 9));
            // An 8-byte salt passes, while 7 bytes fails, and 33 bytes fails on the salt parameter
            // for all three state sizes alike.
            Assert.Throws<ArgumentException>(() => Skein512Ex.DeriveKeyFromPassword(Known.Key, Known.Counting(7, 0)));
            Assert.Equal("salt", Assert.Throws<ArgumentOutOfRangeException>(() => Skein256Ex.DeriveKeyFromPassword(Known.Key, Known.Counting(33, 0))).ParamName);
            Assert.Equal("salt", Assert.Throws<ArgumentOutOfRangeException>(() => Skein512Ex.DeriveKeyFromPassword(Known.Key, Known.Counting(33, 0))).ParamName);
            Assert.Equal("salt", Assert.Throws<ArgumentOutOfRangeException>(() => Skein1024Ex.DeriveKeyFromPassword(Known.Key, Known.Counting(33, 0))).ParamName);
        }
    }
}
