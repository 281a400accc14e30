using System;
using System.Security.Cryptography;

namespace SkeinLib
{
    /// <summary>
    /// Skein-based 1024-bit PRNG
    /// </summary>
    [CLSCompliant(false)]
    public partial class Skein1024Prng
    {
        private const int WORDWIDTH = 16;
        /// <summary>
        /// This is null until Initialize runs, and Clear sets it back to null; in both cases Update
        /// and GetBytes throw InvalidOperationException.
        /// </summary>
        internal UInt64[] _state;

        /// <summary>
        /// Initializes the PRNG with the supplied seed and sets the state accordingly.
        /// </summary>
        /// <param name="seed">the seed to use - cannot be null or zero length</param>
        public void Initialize(Byte[] seed)
        {
            if (seed == null || seed.Length < 1)
                throw new System.ArgumentException(
                    "Initialize:  seed cannot be null or zero length",
                    "seed");
            _state = SkeinCore.InitializePrng(WORDWIDTH, seed);
        }

        /// <summary>
        /// Initializes the PRNG with the supplied seed and nonce and sets the state accordingly.
        /// </summary>
        /// <param name="seed">the seed to use - cannot be null or zero length</param>
        /// <param name="nonce">the nonce to use - cannot be null or zero length</param>
        public void Initialize(byte[] seed, Byte[] nonce)
        {
            if (seed == null || seed.Length < 1)
                throw new System.ArgumentException(
                    "Initialize:  seed cannot be null or zero length",
                    "seed");
            if (nonce == null || nonce.Length < 1)
                throw new System.ArgumentException(
                    "Initialize:  nonce cannot be null or zero length if specified",
                    "nonce");
            // Both seed and nonce must be non-empty, and this overload never falls back to the
            // seed-only form.
            _state = SkeinCore.InitializePrng(WORDWIDTH, seed, nonce);
        }

        /// <summary>
        /// Updates the current state of the PRNG with the supplied data
        /// </summary>
        /// <param name="data">the data to use - cannot be null or zero length</param>
        public void Update(Byte[] data)
        {
            if (data == null || data.Length < 1)
                throw new System.ArgumentException(
                    "Update:  data cannot be null or zero length",
                    "data");
            // The argument check runs first, so empty data reports ArgumentException even on an
            // uninitialized instance.
            if (_state == null)
                throw new System.InvalidOperationException(
                    "Update:  PRNG not initialized, call Initialize first");
            // Data is fed into the current state, which is passed by ref and replaced, instead of
            // reseeding from scratch.
            SkeinCore.ProcessMessage(ref _state, data, 0);
        }

        /// <summary>
        /// Gets random bytes from the PRNG and updates the state.
        /// </summary>
        /// <param name="count">the required number of bytes</param>
        /// <returns>a Byte[] with the required random data</returns>
        public Byte[] GetBytes(Int32 count)
        {
            if (count < 1)
                throw new System.ArgumentOutOfRangeException(
                    "count", 
                    "GetBytes:  count cannot be zero or negative");
            if(_state == null)
                throw new System.InvalidOperationException(
                    "GetBytes:  PRNG not initialized, call Initialize first");
            // _state is passed by ref, so each call updates it instead of restoring it.
            return SkeinCore.ProcessRngOutput(ref _state, count);
        }

        /// <summary>
        /// Clears the state array and resets the state to null so Intialize must be called again
        /// </summary>
        public void Clear()
        {
            // The words are wiped in place before the reference is dropped, so the old state does
            // not linger in the array.
            if (_state != null) SkeinCore.ClearWords(_state);
            _state = null;
        }

    }

}
