/*
 * Computes Skein hashes through SkeinCore at word width 8 with a caller-chosen bit length,
 * optional key, personalization and tree settings, and offers static key-derivation helpers. An
 * instance holds one prepared state: an Initialize overload fills _state, _hashBitLength and the
 * tree bytes, and a ComputeHash overload absorbs the message, emits the output and nulls
 * _hashBitLength, so each Initialize supports one ComputeHash. Clear wipes the state words and
 * resets every field, and the finalizer calls it. The static methods build and wipe their own
 * local state, sharing nothing with instances.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SkeinLib
{
    [CLSCompliant(false)]
    public partial class Skein512Ex
    {
        private const int DEFAULTHASHBITLENGTH = 512;
        private const int WORDWIDTH = 8;

        internal ulong[] _state;
        internal byte _treeMaxLevels;
        internal byte _treeLeaf;
        internal byte _treeNode;
        internal int? _hashBitLength = null;

        /// <summary>
        /// Leaves _state null; a call with no arguments binds here rather than to the
        /// optional-parameter constructor, so an Initialize overload must run before hashing.
        /// </summary>
        public Skein512Ex() { }
        /// <summary>
        /// Prepares the state at once, for example new Skein512Ex(256) for a 256-bit unkeyed hash.
        /// </summary>
        public Skein512Ex(int hashBitLength = DEFAULTHASHBITLENGTH, byte[] key = null)
        {
            this.Initialize(hashBitLength, key);
        }

        ~Skein512Ex()
        {
            this.Clear();
        }

        #region Public API

        /// <summary>
        /// sets up the hash state to use the default hash bit length of 512 and no key or other params
        /// </summary>
        public void Initialize()
        {
            // Loads a fixed eight-word starting state directly instead of asking SkeinCore, with
            // no key, personalization or tree settings.
            _state = new ulong[]
            { 
                5261240102383538638UL, 978932832955457283UL, 10363226125605772238UL, 11107378794354519217UL,
                6752626034097301424UL, 16915020251879818228UL, 11029617608758768931UL, 12544957130904423475UL
            };
            this._hashBitLength = DEFAULTHASHBITLENGTH;
            _treeLeaf = 0;
            _treeNode = 0;
            _treeMaxLevels = 0;
        }

        /// <summary>
        /// Sets the intial state of the hash instance
        /// </summary>
        /// <param name="hashBitLength">Length of the final hash in bits.  
        /// Tweak bit will be reserved internally.  Cannot be nonpositive.</param>
        /// <param name="key">Key to use with keyed hash.</param>
        public void Initialize(Int32 hashBitLength = DEFAULTHASHBITLENGTH, byte[] key = null,
            string personalization = null, byte treeLeaf = 0, byte treeNode = 0, byte treeMaxLevels = 0)
        {
            // Zero or negative lengths throw; there is no upper limit here.
            if (hashBitLength < 1)
                throw new ArgumentOutOfRangeException(
                    "hashBitLenth",
                    "Initialize:  hashBitLength cannot be Zero or negative.");
            _state = SkeinCore.Initialize(WORDWIDTH, (ulong)hashBitLength, key, treeLeaf, treeNode, treeMaxLevels);
            // Personalization is absorbed right after the key setup; whitespace-only strings pass
            // this test and are processed.
            if (personalization != null && personalization != string.Empty)
                SkeinCore.ProcessPersonalization(ref _state, ref personalization);
            _hashBitLength = hashBitLength;
            // The tree bytes are kept because ComputeHash reads them to choose between plain and
            // tree processing.
            _treeLeaf = treeLeaf;
            _treeNode = treeNode;
            _treeMaxLevels = treeMaxLevels;
        }

        /// <summary>
        /// computes the hash from the input using the currently set state.
        /// </summary>
        /// <param name="data">data to hash, null is treated as zero length</param>
        /// <param name="lastByteBitCount">number of bits used in the final byte if the data doesnt
        /// fill it.  Used to create a property streams from byte oriented data sources
        /// such as ASCII text</param>
        /// <returns>byte[] with the final hash</returns>
        public byte[] ComputeHash(byte[] data, byte lastByteBitCount = 0)
        {
            if (_state == null || _hashBitLength.HasValue == false)
                throw new System.InvalidOperationException(
                    "ComputeHash:  state not initialized.  Call appropriate Initialize method first.");
            // A null message is hashed exactly as an empty one.
            if (data == null)
                data = new Byte[0];
            // Any nonzero tree byte selects the tree overload; for example treeLeaf 5 with the
            // other two at 0 still takes the tree path.
            if (_treeLeaf == 0 && _treeNode == 0 && _treeMaxLevels == 0)
                SkeinCore.ProcessMessage(ref _state, data, lastByteBitCount);
            else SkeinCore.ProcessMessage(ref _state, data, lastByteBitCount, _treeLeaf, _treeNode, _treeMaxLevels);
            var result = SkeinCore.ProcessStandardOutput(ref _state, (ulong)_hashBitLength);
            // Clearing the length makes a second ComputeHash throw until Initialize runs again,
            // even though _state is still set.
            _hashBitLength = null;
            return result;
        }

        /// <summary>
        /// computes the hash from the input using the currently set state.
        /// </summary>
        /// <param name="data">data to hash, cannot be null but can be zero length</param>
        /// <returns>byte[] with the final hash</returns>
        public byte[] ComputeHash(string data)
        {
            if (_state == null || _hashBitLength.HasValue == false)
                throw new System.InvalidOperationException(
                    "ComputeHash:  state not initialized.  Call appropriate Initialize method first.");
            // There is no null check on data. In the tree case the string is UTF-8 encoded here
            // with lastByteBitCount 0; otherwise it goes by reference to the string overload of
            // ProcessMessage.
            if (_treeLeaf == 0 && _treeNode == 0 && _treeMaxLevels == 0)
                SkeinCore.ProcessMessage(ref _state, ref data);
            else SkeinCore.ProcessMessage(ref _state, new UTF8Encoding().GetBytes(data), 0, _treeLeaf, _treeNode, _treeMaxLevels);
            var result = SkeinCore.ProcessStandardOutput(ref _state, (ulong)_hashBitLength);
            _hashBitLength = null;
            return result;
        }

        public void Clear()
        {
            // Words are wiped before the reference is dropped, so the array no longer holds state.
            if (_state != null) SkeinCore.ClearWords(_state);
            _state = null;
            _hashBitLength = null;
            _treeLeaf = 0;
            _treeNode = 0;
            _treeMaxLevels = 0;

        }

        public static byte[] DeriveKey(byte[] masterKey, string identifier, int hashBitLength = DEFAULTHASHBITLENGTH, byte[] salt = null)
        {
            // Whitespace-only identifiers are rejected here, though the byte overload would accept
            // their encoding.
            if (string.IsNullOrWhiteSpace(identifier))
                throw new ArgumentException("DeriveKey:  identifier cannot be null or empty", "identifier");
            UTF8Encoding ue = new UTF8Encoding();
            return DeriveKey(masterKey, ue.GetBytes(identifier), hashBitLength, salt);
        }

        public static byte[] DeriveKey(byte[] masterKey, byte[] identifier, int hashBitLength = DEFAULTHASHBITLENGTH, byte[] salt = null)
        {
            if (identifier == null || identifier.Length < 1)
                throw new ArgumentException("DeriveKey:  identifier cannot be null or empty", "identifier");
            // Order matters: key with the master key, then process the identifier, then the salt
            // as the message; hashBitLength is not checked in this overload.
            ulong[] state = SkeinCore.Initialize(WORDWIDTH, (uint)hashBitLength, keyData: masterKey, treeLeaf: 0,
                treeNode: 0, treeMaxLevels: 0);
            SkeinCore.ProcessKeyId(ref state, identifier);
            SkeinCore.ProcessMessage(ref state, salt, 0);
            var result = SkeinCore.ProcessStandardOutput(ref state, (uint)hashBitLength);
            // The local state is wiped before returning.
            SkeinCore.ClearWords(state);
            return result;
        }

        public static byte[] DeriveKeyFromPassword(string password, byte[] salt, short iterationCount = 80, int hashBitLength = DEFAULTHASHBITLENGTH)
        {
            if (string.IsNullOrWhiteSpace(password))
                throw new ArgumentException("DeriveKeyFromPassword:  password cannot be null or empty", "password");
            UTF8Encoding ue = new UTF8Encoding();
            return DeriveKeyFromPassword(ue.GetBytes(password), salt, iterationCount, hashBitLength);
        }

        public static byte[] DeriveKeyFromPassword(byte[] password, byte[] salt, short iterationCount = 80, int hashBitLength = DEFAULTHASHBITLENGTH)
        {
            if (hashBitLength == 0)
                throw new ArgumentOutOfRangeException("hashBitLength", "DeriveKeyFromPassword:  hashBitLength cannot be 0");
            if (password == null || password.Length < 1)
                throw new ArgumentException("DeriveKeyFromPassword:  password cannot be null or empty", "password");
            // Accepted counts are 10 through 1000 inclusive; salts must then be 8 to 32 bytes.
            if(iterationCount < 10 || iterationCount > 1000)
                throw new ArgumentOutOfRangeException("iterationCount", "DeriveKeyFromPassword:  iterationCount must be between 10 and 20000 for safety and effeciency");
            if (salt == null || salt.Length < 8)
                throw new ArgumentException("DeriveKeyFromPassword:  salt cannot be null and must be at least 64 bits (8 bytes)");
            if (salt.Length > 32)
                throw new ArgumentOutOfRangeException("salt", "DeriveKeyFromPassword:  salt cannot be longer than 256 bits (32 bytes)");
            ulong[] state = SkeinCore.Initialize(WORDWIDTH, (uint)hashBitLength, keyData: password, treeLeaf: 0,
                treeNode: 0, treeMaxLevels: 0);
            // Holds password then salt, repeated iterationCount times. Example: password 6 bytes,
            // salt 16, count 80 gives 22-byte blocks, 1760 bytes in all; block k starts at 22k,
            // with its salt at 22k + 6.
            byte[] combined = new byte[(password.Length + salt.Length) * iterationCount];
            int k, count;

            for (k = 0; k < iterationCount; k++)
            {
                count = (password.Length + salt.Length) * k;
                Buffer.BlockCopy(password, 0, combined, count, password.Length);
                Buffer.BlockCopy(salt, 0, combined, count + password.Length, salt.Length);
            }
            // The whole repeated buffer is absorbed in one call into a state keyed by the password
            // itself.
            SkeinCore.ProcessMessage(ref state, combined, 0);
            var result = SkeinCore.ProcessStandardOutput(ref state, (uint)hashBitLength);
            SkeinCore.ClearWords(state);
            return result;
        }

        #endregion
    }
}
