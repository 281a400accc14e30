using System.Security.Cryptography;

namespace SkeinLib
{
    public partial class Skein512Prng
    {

    }

}
