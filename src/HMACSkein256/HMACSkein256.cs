using System.Security.Cryptography;

namespace System.Security.Cryptography
{
    public partial class HMACSkein256 : KeyedHashAlgorithm
    {
    }
}
