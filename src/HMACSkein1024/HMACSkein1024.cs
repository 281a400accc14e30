using System.Security.Cryptography;

namespace System.Security.Cryptography
{
    public partial class HMACSkein1024 : KeyedHashAlgorithm
    {
    }
}
