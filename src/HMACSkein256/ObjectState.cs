using System;
using System.Security.Cryptography;

namespace System.Security.Cryptography
{
    public partial class HMACSkein256
    {
        /// <summary>
        /// State of the instance
        /// 
        /// 0 for Initialized
        /// </summary>
        internal Int32 _objectState = -1;
    }
}
