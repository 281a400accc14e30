/*
 * Wraps SkeinCore as a seeded, deterministic byte generator over a four-word state. Initialize
 * keys the state from the seed, configures it, and mixes in a fixed personalization and an
 * optional nonce. Update absorbs more data, and GetBytes produces output. Both need a prior
 * Initialize, and Clear returns the object to that uninitialized condition.
 */
using System;
using System.Security.Cryptography;

namespace SkeinLib
{
	public class Skein256Prng
	{
		private const int WORDWIDTH = 4;

		internal ulong[] _state;

		public void Initialize(byte[] seed)
		{
			if (seed == null || seed.Length < 1)
			{
				throw new ArgumentException("Initialize:  seed cannot be null or zero length", "seed");
			}

			_state = SkeinCore.InitializePrng(WORDWIDTH, seed);
		}

		public void Initialize(byte[] seed, byte[] nonce)
		{
			if (seed == null || seed.Length < 1)
			{
				throw new ArgumentException("Initialize:  seed cannot be null or zero length", "seed");
			}
			if (nonce == null || nonce.Length < 1)
			{
				throw new ArgumentException("Initialize:  nonce cannot be null or zero length if specified", "nonce");
			}

			_state = SkeinCore.InitializePrng(WORDWIDTH, seed, nonce);
		}

		public void Update(byte[] data)
		{
			if (data == null || data.Length < 1)
			{
				throw new ArgumentException("Update:  data cannot be null or zero length", "data");
			}
			if (_state == null)
			{
				throw new InvalidOperationException("Update:  PRNG not initialized, call Initialize first");
			}

			SkeinCore.ProcessMessage(ref _state, data);
		}

		public byte[] GetBytes(int count)
		{
			if (count < 1)
			{
				throw new ArgumentOutOfRangeException("count", "GetBytes:  count cannot be zero or negative");
			}
			if (_state == null)
			{
				throw new InvalidOperationException("GetBytes:  PRNG not initialized, call Initialize first");
			}

			// ProcessRngOutput replaces the state before producing output, so each call continues
			// from the state the previous one left.
			return SkeinCore.ProcessRngOutput(ref _state, count);
		}

		public void Clear()
		{
			if (_state != null)
			{
				// Zeroes the words in place before dropping the reference, so the discarded array
				// no longer holds seed-derived values.
				SkeinCore.ClearWords(_state);
			}

			_state = null;
		}
	}
}
