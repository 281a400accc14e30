using System.Security.Cryptography;

namespace SkeinLib
{
    /// <summary>
    /// A 1024-bit (16-word) Skein hasher. Key, personalization and tree parameters are fixed at
    /// Initialize, and each Initialize allows one ComputeHash.
    /// </summary>
    public class Skein1024Ex
    {
        private const int DEFAULTHASHBITLENGTH = 1024;
        private const int WORDWIDTH = 16;

        internal ulong[] _state;
        internal byte _treeMaxLevels;
        internal byte _treeLeaf;
        internal byte _treeNode ;
        /// <summary>
        /// Null means no hash may run: Initialize sets it, ComputeHash and Clear reset it.
        /// </summary>
        internal int? _hashBitLength = null;

        /// <summary>
        /// Skien 1024 Extended
        /// extended hasher
        /// Important:  state must be initialized via one of the Initialize methods prior to any hashing.  Otherwise, a InvalidOperationException will be thrown.
        /// </summary>
        public Skein1024Ex()
        {
        }

        /// <summary>
        /// Skien 1024 Extended
        /// extended hasher
        /// Important:  state is automatically initialized using default values.
        /// </summary>
        /// <param name="hashBitLength">Desired hashBitLength, DEFAULTHASHBITLENGTH (1024) by default.</param>
        public Skein1024Ex(int hashBitLength = DEFAULTHASHBITLENGTH, byte[] key = null)
        {
            Initialize(hashBitLength, key);
        }

        /// <summary>
        /// Clear checks for a null _state, so running after an explicit Clear does no harm.
        /// </summary>
        ~Skein1024Ex()
        {
            Clear();
        }

        /// <summary>
        /// Initialize with default settings
        /// </summary>
        public void Initialize()
        {
            // These sixteen words become the chaining state as they stand, with no key, config or
            // personalization pass; changing any word changes every hash made after this overload.
            _state = new ulong[] {
               15389884076360409941ul, 1564408309651595276ul, 5872946452714669296ul, 269443931446226863ul,
               2066808069366720664ul, 7949147512366979231ul, 8638675932900051674ul, 13915592562466140323ul,
               15479235830881622709ul, 7681746768227630605ul, 10539485315553235762ul, 1882256010534388436ul,
               690868493690407864ul, 7310148287346284186ul, 7060852991742072730ul, 2152812356051330361ul
            };
            // No tree parameters are set, so ComputeHash takes the plain message path.
            _hashBitLength = DEFAULTHASHBITLENGTH;
            _treeLeaf = 0;
            _treeNode = 0;
            _treeMaxLevels = 0;
        }

        /// <summary>
        /// Initialize the hasher with specific settings.
        /// We allow for some flexibility in initialization, and can be used to construct a variety of undefined variants.
        /// </summary>
        /// <param name="hashBitLength">Length of the expected output hash in bits.  Must be at least 1.</param>
        /// <param name="key">arbitrary-length key.  This can be NULL if key is not needed.</param>
        /// <param name="personalization">Customizes the hash result.   Used when the hash function is used for different purposes but should
        /// not be deduced to a common shared input. In this case the personalization string may be a customization or application identifier.   
        /// NULL indicates no personalization is to be applied.</param>
        /// <param name="treeLeaf">Optional, Tree Leaf Indicator (see Skein specification pg 18) Set to 0 by default.</param>
        /// <param name="treeNode">Optional, Tree Node Indicator (see Skein Specification pg 18) Set to 0 by default.</param>
        /// <param name="treeMaxLevels">Optional, Tree Max Level Indicator (see Skein Specification pg 18) Set to 0 by default.</param>
        public void Initialize(int hashBitLength = DEFAULTHASHBITLENGTH,
                               byte[] key = null,
                               string personalization = null,
                        byte treeLeaf = 0, byte treeNode = 0, byte treeMaxLevels = 0)
        {
            // hashBitLength must also be a multiple of 8; SkeinCore.Initialize throws
            // ArgumentException otherwise.
            if (hashBitLength < 1) throw new System.ArgumentOutOfRangeException("hashBitLenth", "Initialize:  hashBitLength cannot be Zero or negative.");

            // A null key skips the key block. An empty key array also adds nothing, because
            // key-type input of length zero runs no block, so both give the same state.
            _state = SkeinCore.Initialize(WORDWIDTH, (ulong)hashBitLength, key, treeLeaf, treeNode, treeMaxLevels);

            // An empty string is skipped here. A whitespace-only string passes this test but
            // ProcessPersonalization rejects it with ArgumentException.
            if (personalization != null && personalization != string.Empty)
                SkeinCore.ProcessPersonalization(ref _state, ref personalization);

            _hashBitLength = hashBitLength;
            _treeLeaf = treeLeaf;
            _treeNode = treeNode;
            _treeMaxLevels = treeMaxLevels;
        }

       
        /// <summary>
        /// Hash a block of data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="lastByteBitCount"></param>
        /// <returns>resulting hash</returns>
        public byte[] ComputeHash(byte[] data, byte lastByteBitCount = 0)
        {
            if (_state == null || _hashBitLength == null) throw new System.InvalidOperationException("ComputeHash:  state not initialized.  Call appropriate Initialize method first.");

            //null data isn't necessarily an error -- for example it could be used for key stretching

            if (data == null) data = new byte[0];

            // Any non-zero tree parameter selects the tree path, which throws unless
            // _treeMaxLevels is at least 2. SkeinCore.Initialize has already rejected mixes of
            // zero and non-zero values.
            if (_treeLeaf == 0 && _treeNode == 0 && _treeMaxLevels == 0)
                SkeinCore.ProcessMessage(ref _state, data, lastByteBitCount);
            else
                SkeinCore.ProcessMessage(ref _state, data, lastByteBitCount, _treeLeaf, _treeNode, _treeMaxLevels);

            byte[] retArray =  SkeinCore.ProcessStandardOutput(ref _state, (ulong)_hashBitLength);
            // ProcessStandardOutput has already zeroed _state, so clearing the length makes the
            // next ComputeHash throw until Initialize runs again; each Initialize serves exactly
            // one hash.
            _hashBitLength = null;
            return retArray;

        }

        /// <summary>
        /// Hashes a string.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] ComputeHash(string data)
        {
            // Unlike the byte overload, null is not turned into empty input here; UTF-8 encoding
            // of a null string throws ArgumentNullException.
            if (_state == null || _hashBitLength == null) throw new System.InvalidOperationException("ComputeHash:  state not initialized.  Call appropriate Initialize method first.");

            if (_treeLeaf == 0 && _treeNode == 0 && _treeMaxLevels == 0)
                SkeinCore.ProcessMessage(ref _state, ref data);
            else
                SkeinCore.ProcessMessage(ref _state, new System.Text.UTF8Encoding().GetBytes(data), 0, _treeLeaf, _treeNode, _treeMaxLevels);

            byte[] retArray = SkeinCore.ProcessStandardOutput(ref _state, (ulong)_hashBitLength);
            _hashBitLength = null;
            return retArray;

        }

        /// <summary>
        /// Clears the internal state.  Not necessary, but when you want to clear all of your state immediately, call this method
        /// almost.  Finalizer will also call this.
        /// </summary>
        public void Clear()
        {

            // Words are overwritten before the reference is dropped, so key-dependent values do
            // not stay in the released array.
            if (_state != null) SkeinCore.ClearWords(_state);

            _state = null;
            _hashBitLength = null;
            _treeLeaf = 0;
            _treeMaxLevels = 0;
            _treeNode = 0;
        }

        /// <summary>
        /// Compute a derived key (using Skein's key derivation function, KDF)
        /// </summary>
        /// <param name="masterKey"></param>
        /// <param name="identifier">ASCII string containing key identifier</param>
        /// <param name="hashBitLength"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static byte[] DeriveKey(byte[] masterKey, string identifier, int hashBitLength = DEFAULTHASHBITLENGTH, byte[] salt = null)
        {
            // Whitespace-only identifiers are rejected here; the byte overload only rejects null
            // or empty arrays.
            if (string.IsNullOrWhiteSpace(identifier)) throw new System.ArgumentException("DeriveKey:  identifier cannot be null or empty", "identifier");

            System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
            return (DeriveKey(masterKey, utf8.GetBytes(identifier), hashBitLength, salt));
        }

        /// <summary>
        /// Compute a derived key (using Skein's key derivation function, KDF)
        /// </summary>
        /// <param name="masterKey"></param>
        /// <param name="identifier">Byte array containing key identifier</param>
        /// <param name="hashBitLength"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static byte[] DeriveKey(byte[] masterKey, byte[] identifier, int hashBitLength = DEFAULTHASHBITLENGTH, byte[] salt = null)
        {
            if (identifier == null || identifier.Length < 1) throw new System.ArgumentException("DeriveKey:  identifier cannot be null or empty", "identifier");

            ulong[] state = SkeinCore.Initialize(WORDWIDTH, (uint)hashBitLength, masterKey, 0, 0, 0);
            // Order is fixed: key, config, key identifier, then salt as the message. Reordering
            // these calls changes every derived key.
            SkeinCore.ProcessKeyId(ref state, identifier);

            // A null salt is hashed as an empty message, which still runs one final block.
            SkeinCore.ProcessMessage(ref state, salt, 0);

            byte[] retArray = SkeinCore.ProcessStandardOutput(ref state, (uint)hashBitLength);
            SkeinCore.ClearWords(state);
            return retArray;
        }

        /// <summary>
        /// The password is hashed as its UTF-8 bytes; whitespace-only passwords are rejected.
        /// </summary>
        public static byte[] DeriveKeyFromPassword(string password, byte[] salt, short iterationCount = 80, int hashBitLength = DEFAULTHASHBITLENGTH)
        {
            if (string.IsNullOrWhiteSpace(password)) throw new System.ArgumentException("DeriveKeyFromPassword:  password cannot be null or empty", "password");

            System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
            return (DeriveKeyFromPassword(utf8.GetBytes(password), salt, iterationCount, hashBitLength));
        }

        public static byte[] DeriveKeyFromPassword(byte[] password, byte[] salt, short iterationCount = 80, int hashBitLength = DEFAULTHASHBITLENGTH)
        {
            // Only zero is checked here; lengths not divisible by 8 are rejected by
            // SkeinCore.Initialize.
            if (hashBitLength == 0) throw new System.ArgumentOutOfRangeException("hashBitLength", "DeriveKeyFromPassword:  hashBitLength cannot be 0");
            if (password == null || password.Length < 1) throw new System.ArgumentException("DeriveKeyFromPassword:  password cannot be null or empty", "password");
            // Accepted range is 10 to 1000 inclusive.
            if (iterationCount < 10 || iterationCount > 1000) throw new System.ArgumentOutOfRangeException("iterationCount", "DeriveKeyFromPassword:  iterationCount must be between 10 and 20000 for safety and effeciency");
            // Salt must be 8 to 32 bytes long.
            if (salt == null || salt.Length < 8) throw new System.ArgumentException("DeriveKeyFromPassword:  salt cannot be null and must be at least 64 bits (8 bytes)");
            if (salt.Length > 32) throw new System.ArgumentOutOfRangeException("salt", "DeriveKeyFromPassword:  salt cannot be longer than 256 bits (32 bytes)");

            // The password keys the state and also appears in every copy of the message below.
            ulong[] state = SkeinCore.Initialize(WORDWIDTH, (uint)hashBitLength, password, 0, 0, 0);
            // The message is iterationCount copies of password followed by salt. With an 8-byte
            // password, a 16-byte salt and 80 iterations it is 24 * 80 = 1920 bytes, fifteen
            // 128-byte blocks.
            byte[] combo = new byte[(password.Length + salt.Length) * iterationCount];
            int i, j;
            for (i = 0; i < iterationCount; i++)
            {
                j = (password.Length + salt.Length) * i;
                System.Buffer.BlockCopy(password, 0, combo, j, password.Length);
                System.Buffer.BlockCopy(salt, 0, combo, j + password.Length, salt.Length);
            }

            SkeinCore.ProcessMessage(ref state, combo, 0);

            byte[] retArray = SkeinCore.ProcessStandardOutput(ref state, (uint)hashBitLength);
            SkeinCore.ClearWords(state);
            return retArray;
        }
    }

}
