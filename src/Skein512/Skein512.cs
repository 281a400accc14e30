using System;
using System.Security.Cryptography;
using SkeinLib;

namespace System.Security.Cryptography
{
    /// <summary>
    /// Skein-based 512-bit hash algorithm
    /// </summary>
    [CLSCompliant(false)]
    public partial class Skein512 : HashAlgorithm
    {
        private const int WORDWIDTH = 8;
        private const int DEFAULTHASHBITLENGTH = 512;
        internal Byte[] _hashResult;

        internal UInt64[] _localState;

        #region Public API

        public override Byte[] Hash { get { return _hashResult; } }
        public override Int32 HashSize { get { return DEFAULTHASHBITLENGTH; } }

        /// <summary>
        /// ComputeHash using the locally maintained state
        /// </summary>
        /// <param name="data">to compute hash over</param>
        /// <returns>the resulting hash</returns>
        public new Byte[] ComputeHash(Byte[] data)
        {
            // _localState stays null until Initialize is first called; after that, ComputeHash
            // resets it itself.
            if (_localState == null)
                throw new InvalidOperationException("HashAlgorithm not initialized.  Call Initialize first!");
            if (data == null)
                throw new ArgumentNullException("data");
            SkeinCore.ProcessMessage(ref _localState, data, 0);
            _hashResult = SkeinCore.ProcessStandardOutput(ref _localState, DEFAULTHASHBITLENGTH);
            // Resetting to a fresh unkeyed state lets the instance hash again without an explicit
            // Initialize.
            Initialize();
            return _hashResult;
        }

        /// <summary>
        /// ComputeHash using portion of supplied array
        /// </summary>
        /// <param name="data">to compute hash over</param>
        /// <param name="indexStart">starting index in the data array</param>
        /// <param name="length">length of data to compute hash over</param>
        public new Byte[] ComputeHash(Byte[] data, int indexStart, int length)
        {
            if (_localState == null)
                throw new InvalidOperationException("HashAlgorithm not initialized.  Call Initialize first!");
            if (data == null)
                throw new ArgumentNullException("data");
            if (indexStart >= data.Length)
                throw new ArgumentOutOfRangeException("indexStart");
            // The range overload cannot hash zero bytes; use ComputeHash(data) with an empty array
            // for that.
            if (length < 1)
                throw new ArgumentOutOfRangeException("length");
            // Example: with 10-byte data and indexStart 8, length may be at most 2; a length of 3
            // throws.
            if (indexStart + length > data.Length)
                throw new ArgumentOutOfRangeException("length");
            Byte[] newBuffer = new Byte[length];
            Buffer.BlockCopy(data, indexStart, newBuffer, 0, length);
            return ComputeHash(newBuffer);
        }

        /// <summary>
        /// Initialize the hash algorithm.
        /// </summary>
        public override void Initialize() { _localState = SkeinCore.Initialize(WORDWIDTH, DEFAULTHASHBITLENGTH); }

        /// <summary>
        /// Base-class streaming paths land here and throw, so only this class's ComputeHash
        /// overloads produce a hash.
        /// </summary>
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            throw new NotSupportedException();
        }

        protected override byte[] HashFinal()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
