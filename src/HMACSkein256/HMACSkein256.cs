/*
 * Rejects the base streaming path by throwing from HashCore and HashFinal, leaving the class's own
 * ComputeHash methods as the only way to hash.
 */
using System.Security.Cryptography;

namespace System.Security.Cryptography
{
    public partial class HMACSkein256 : KeyedHashAlgorithm
    {
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            throw new NotSupportedException();
        }

        protected override byte[] HashFinal()
        {
            throw new NotSupportedException();
        }
    }
}
