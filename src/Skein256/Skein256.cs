/*
 * Computes a one-shot 256-bit Skein hash of a whole byte array by driving SkeinCore with a
 * four-word state. Initialize must run first. After that, each ComputeHash absorbs the data as one
 * message, produces 32 bytes and re-initializes for the next call. HashCore and HashFinal throw,
 * so only these overloads yield a hash.
 */
using System;

namespace System.Security.Cryptography
{
	public class Skein256 : System.Security.Cryptography.HashAlgorithm
	{
		private const int WORDWIDTH = 4;
		private const int DEFAULTHASHBITLENGTH = 256;

		internal byte[] _hashResult;
		/// <summary>
		/// Null until Initialize runs, and both ComputeHash overloads refuse to work while it is
		/// null.
		/// </summary>
		internal ulong[] _localState;

		public override byte[] Hash 
		{
			get { return this._hashResult; }
		}

		public override int HashSize
		{
			get { return DEFAULTHASHBITLENGTH; }
		}

		public byte[] ComputeHash(byte[] data)
		{
			if (_localState == null)
			{
				throw new InvalidOperationException("HashAlgorithm not initialized.  Call Initialize first!");
			}

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			
			SkeinLib.SkeinCore.ProcessMessage(ref this._localState, data);
			// Producing the output zeroes the state words, so the re-initialization that follows
			// is what lets the instance hash again.
			_hashResult = SkeinLib.SkeinCore.ProcessStandardOutput(ref this._localState, DEFAULTHASHBITLENGTH);
			this.Initialize();
			return _hashResult;
		}

		public byte[] ComputeHash(byte[] data, int indexStart, int length)
		{
			if (_localState == null)
			{
				throw new InvalidOperationException("HashAlgorithm not initialized.  Call Initialize first!");
			}

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (indexStart >= data.Length)
			{
				throw new ArgumentOutOfRangeException("indexStart");
			}
			if (length < 1)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			// Example: a 10-byte array with indexStart 8 and length 3 would need byte 11, so it is
			// rejected.
			if (indexStart + length > data.Length)
			{
				throw new ArgumentOutOfRangeException("length");
			}

			byte[] segment = new byte[length];
			System.Buffer.BlockCopy(data, indexStart, segment, 0, length);
			return this.ComputeHash(segment);
		}
	
		public override void Initialize()
		{
			_localState = SkeinLib.SkeinCore.Initialize(WORDWIDTH, DEFAULTHASHBITLENGTH);
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			throw new NotSupportedException();
		}

		protected override byte[] HashFinal()
		{
			throw new NotSupportedException();
		}
	}
}
