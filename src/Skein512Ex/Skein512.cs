using SkeinLib;

namespace SkeinLib
{
    public partial class Skein512Ex
    {
    }
}
