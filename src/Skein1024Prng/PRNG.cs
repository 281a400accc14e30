using System.Security.Cryptography;

namespace SkeinLib
{
    public partial class Skein1024Prng
    {
    }

}
