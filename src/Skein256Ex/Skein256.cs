using SkeinLib;

namespace SkeinLib
{
    public partial class Skein256Ex
    {
    }
}
