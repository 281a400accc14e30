/*
 * Computes a 512-bit keyed Skein hash, with SkeinCore keyed by the caller's key at word width 8
 * and each message absorbed and finalized in one call. The key, the working _state and the
 * _objectState flag are shared: Initialize opens key changes, the Key setter derives _state, and
 * ComputeHash closes key changes, hashes and rebuilds _state from the same key.
 */
using System;
using System.Security.Cryptography;
using SkeinLib;

namespace System.Security.Cryptography
{
    public partial class HMACSkein512
    {
        private const int WORDWIDTH = 8;
        private const int DEFAULTHASHBITLENGTH = 512;

        internal Byte[] _hashResult;
        internal UInt64[] _state;
        internal Byte[] _key;

        #region Properties

        public override Int32 HashSize { get { return DEFAULTHASHBITLENGTH; } }
        public override Byte[] Key
        {
            // A copy goes out, or null when no key is set, so callers cannot alter the stored key
            // through it.
            get { return (Byte[])this._key?.Clone(); }
            set
            {
                if (_objectState != 0)
                    throw new CryptographicException("An attempt was made to change the key while the object was not idle.");
                this._key = (byte[])value.Clone();
                this._state = SkeinCore.Initialize(WORDWIDTH, DEFAULTHASHBITLENGTH, _key);
            }
        }
        public Int32 State { get { return _objectState; } }

        #endregion

        #region Public API

        public override Byte[] Hash { get { return _hashResult; } }
        /// <summary>
        /// Works only on a reference of this class type; through KeyedHashAlgorithm the base
        /// ComputeHash runs and hits HashCore, which throws.
        /// </summary>
        public Byte[] ComputeHash(Byte[] data)
        {
            if (_key == null)
                throw new InvalidOperationException("Key cannot be null.  Set the key before performing this operation.");
            if (data == null)
                throw new ArgumentNullException("data");
            _objectState = -1;
            SkeinCore.ProcessMessage(ref _state, data, 0);
            _hashResult = SkeinCore.ProcessStandardOutput(ref _state, DEFAULTHASHBITLENGTH);
            // The finished state cannot hash again, so a new keyed state is built for the next
            // call.
            _state = SkeinCore.Initialize(WORDWIDTH, DEFAULTHASHBITLENGTH, _key);
            return _hashResult;
        }
        public Byte[] ComputeHash(Byte[] data, Int32 indexStart, Int32 length)
        {
            if (_key == null)
                throw new InvalidOperationException("Key cannot be null.  Set the key before performing this operation.");
            if (data == null)
                throw new ArgumentNullException("data");
            if (indexStart >= data.Length)
                throw new ArgumentOutOfRangeException("indexStart");
            if (length < 1)
                throw new ArgumentOutOfRangeException("length");
            if (indexStart + length > data.Length)
                throw new ArgumentOutOfRangeException("length");
            _objectState = -1;
            Byte[] newBuffer = new Byte[length];
            Buffer.BlockCopy(data, indexStart, newBuffer, 0, length);
            return ComputeHash(newBuffer);
        }

        public override void Initialize()
        {
            _objectState = 0;
            if (_key != null) _key = null;
            if (_state != null) SkeinCore.ClearWords(_state);
            _hashResult = null;
        }
        #endregion
    }
}
