using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace SkeinLib
{
	/// <summary>
	/// The Skein core holds all methods and properties for the core Skein
	/// hash functions.  These are much simpler than SHA3 since their are 
	/// not different calls per hash length.
	/// </summary>
	public static class SkeinCore
	{
		// OUT block processing only requires an UBI with:
		// T0 = output counter, T1(CFG=0x8F, first, last)
		// M = 0

		public const uint SKEIN_VERSION = 1;
		public const uint SKEIN_SCHEMA_ID = 0x33414853; // "SHA3"
		/// <summary>
		/// Version in the high 32 bits, schema id in the low 32: 0x0000000133414853.
		/// </summary>
		public const ulong SKEIN_VS = ((ulong)SKEIN_VERSION << 32) + SKEIN_SCHEMA_ID;

		//  TWEAK SETTINGS
		public const ulong SKEIN_TREELEVEL_MULTIPLIER = 0x0001000000000000; // (1ULL << 48)
		/// <summary>
		/// These flags live in T1, so tweak bit 126 is bit 62 of T1. Flags are combined with +,
		/// which matches OR only while each flag is added at most once per chain.
		/// </summary>
		public const ulong SKEIN_FLAG_FIRST = 0x4000000000000000;          // (ONEULL << 126)
		public const ulong SKEIN_FLAG_FINAL = 0x8000000000000000;          // (ONEULL << 127)
		public const ulong SKEIN_FLAG_PAD = 0x0080000000000000;            // (ONEULL << 55)

		/// Tweak type bits 120-125
		public const ulong SKEIN_TYPE_KEY = 0x0000000000000000;            // (0ULL << 120); message key (symmetric key)
		/// <summary>
		/// Type codes sit in bits 56-61 of T1; each value is its code shifted left 56, e.g. 48
		/// &lt;&lt; 56 = 0x3000000000000000.
		/// </summary>
		public const ulong SKEIN_TYPE_CONFIG = 0x0400000000000000;         // (4ULL << 120);  configuration block
		public const ulong SKEIN_TYPE_PER_STR = 0x0800000000000000;        // (8ULL << 120);  personalization bytestring
		public const ulong SKEIN_TYPE_PUB_KEY = 0x0C00000000000000;        // (12ULL << 120); public key (e-cc. for signature verification)
		public const ulong SKEIN_TYPE_KEY_DER_ID = 0x1000000000000000;     // (16ULL << 120); derived key identifier
		public const ulong SKEIN_TYPE_NONCE = 0x1400000000000000;          // (20ULL << 120); alternate message key (for MAC only, not used for stream cipher)
		public const ulong SKEIN_TYPE_MSG = 0x3000000000000000;            // (48ULL << 120); message
		public const ulong SKEIN_TYPE_OUTPUT = 0x3F00000000000000;         // (63ULL << 120); output stage

		/// <summary>
		/// Copies length bytes from startPos; a range outside the array makes Buffer.BlockCopy
		/// throw.
		/// </summary>
		internal static byte[] ExtractArray(ref byte[] theArray, int startPos, int length)
		{
			byte[] extracted = new byte[length];
			Buffer.BlockCopy(theArray, startPos, extracted, 0, extracted.Length);

			return extracted;
		}

		/// <summary>
		/// Processes on data block using the Threefish UBI algorithm and the 
		/// initial state passed in.  Finalizes the processed block using the
		/// SKEIN_FLAG_FINAL tweak flag.
		/// </summary>
		/// <param name="state">Specifies the current state (or instance) to hash against.</param>
		/// <param name="data">Specifies the data block to process into the hash.</param>
		/// <param name="startPos">Specifies the array start position (top left).</param>
		/// <param name="endPos">Specifies the array end position (bottom right).</param>
		/// <param name="lastByteBitCount">Indicates the number of bits to use for the final
		/// byte if it is not a full coverage size.</param>
		private static void ProcessTreeLeaf(ref ulong[] state, ref byte[] data, int startPos, int endPos, byte lastByteBitCount)
		{
			ulong[] workingData = new ulong[state.Length];

			// Leaves are tree level 1, one SKEIN_TREELEVEL_MULTIPLIER in T1.
			ulong[] tweak = new ulong[2] { 0, SKEIN_TYPE_MSG + SKEIN_FLAG_FIRST + SKEIN_TREELEVEL_MULTIPLIER };

			int dataBlockSize = Buffer.ByteLength(state);
			// dataLength is relative to startPos, while T0 carries absolute message offsets, so a
			// leaf's position count continues from the bytes before it.
			int dataLength = endPos - startPos;
			int totalLoops;

			// Runs at least once so an empty leaf still yields one final block; the single | is a
			// plain OR on bools here.
			for (totalLoops = 0; (totalLoops * dataBlockSize < dataLength) | (totalLoops == 0 && dataLength == 0); totalLoops++)
			{
				int dataPos = totalLoops * dataBlockSize;

				// Pre-pad the end tweak T0 for pass-in to Threefish and 
				// UBI block processing
				tweak[0] = (ulong)(dataPos + startPos);

				// If the current loop start (total) plus the block 
				// size is greater than or equal to the length of the 
				// end position, we are at the then end of processing.
				if (dataPos + dataBlockSize >= dataLength)
				{
					// Always clear the workingData between runs
					ClearWords(workingData);
					// Backfill T0 with the end position so we can continue the
					// loop  without removing the FLAG_FIRST set in T1
					tweak[0] = (ulong)endPos;
					// We are at the end, so update the tweak final flag so
					// Threefish and the UBI block processing know we are done.
					tweak[1] += SKEIN_FLAG_FINAL;

					if (lastByteBitCount > 0)
					{
						// Add the pad flag (first) if the bit length is not evenly
						// divisible by 8
						tweak[1] += SKEIN_FLAG_PAD;
						
						// Copy the last bytes first (without the final pad byte)
						Buffer.BlockCopy(data, dataPos + startPos, workingData, 0, dataLength - dataPos - 1);

						// Prepare the final pad byte
						byte lastByte = data[dataLength + startPos - 1];
						// Keeps the top lastByteBitCount bits and sets the bit just below them as
						// the pad bit. For 3 bits: mask 0xFF << 5 = 0xE0, then add 2^4 = 0x10.
						lastByte &= (byte)(byte.MaxValue << (8 - lastByteBitCount));
						lastByte += (byte)Math.Pow(2, 7 - lastByteBitCount);

						// Set it into the remaining space and we are ready to process
						int startZeroPos = (dataLength - 1 + Buffer.ByteLength(workingData)) % Buffer.ByteLength(workingData);
						// Position of the last message byte within the final block: 200 bytes in
						// 128-byte blocks gives (199 + 128) % 128 = 71. T0 counts that partial
						// byte as a whole byte.
						Buffer.SetByte(workingData, startZeroPos, lastByte);
					}
					else
					{
						// Process the last ones in all the way
						Buffer.BlockCopy(data, dataPos + startPos, workingData, 0, dataLength - dataPos);
					}
				}
				else
				{
					// If we are not done, just increment adequately for
					// the copy start position, copy the next block, and
					// let the process move along as usual.
					tweak[0] += (ulong)dataBlockSize;
					// Last position copy at the full dataBlockSize
					Buffer.BlockCopy(data, dataPos + startPos, workingData, 0, dataBlockSize);
				}

				// Lengths other than 4, 8 and 16 match no case and the state stays as it was.
				switch (state.Length)
				{
					case 4:
						// The returned words replace state and key the next block.
						state = ThreeFish.ThreeFish256Words(workingData, state, tweak, true);
						break;
					case 8:
						state = ThreeFish.ThreeFish512Words(workingData, state, tweak, true);
						break;
					case 16:
						state = ThreeFish.ThreeFish1024Words(workingData, state, tweak, true);
						break;
				}

				// Drop the first flag so the next block continues the chain
				tweak[1] &= ~SKEIN_FLAG_FIRST;
			}

			// Clear the leftovers...
			ClearWords(workingData);
			ClearWords(tweak);
		}

		/// <summary>
		/// Processes the final state data block result as the new local input
		/// state.  Since this is a result of processing by a method that
		/// terminates the process (last data block processed with the 
		/// SKEIN_FINAL and SKEIN_PAD tweak flags, it uses the last data 
		/// block word width (the bit length of the block - low performance, 
		/// low security hash bit length, as it is the last remaining bytes 
		/// in the block).  This allows us to spout out the checksum.  The 
		/// passes in lengthOffset is to handle the ability to continue 
		/// processing where it stops the last block run (resets the processed 
		/// bit length number so it can start over (the bit length), once 
		/// padded to conditionally remove the original input bytes mask 
		/// pad bits, once data is spit out.  Optimized for 64byte results, 
		/// so it doesn't have to constantly go recursive looking for the 
		/// next full 64 byte block set.
		/// </summary>
		/// <param name="state">Specifies the current instance state to hash.</param>
		/// <param name="data">Specifies the results to natural pad to 64 byte
		/// multiplicands of the word width (transform, if still running).</param>
		/// <param name="lengthOffset">Specifies the original input bit length offset 
		/// in the original transform for the last 64byte-1 block run.</param>
		/// <returns>Updates the local instance state.</returns>
		private static void ProcessTreeNode(ref ulong[] state, ref ulong[] data, uint level, ulong lengthOffset)
		{
			ulong[] workingData = new ulong[state.Length];
			// T0 starts at lengthOffset and grows by one block before each block runs, so the
			// first block already carries lengthOffset + blockBytes. Level N adds N << 48 to T1;
			// level 2 gives 0x0002000000000000.
			ulong[] tweak = new ulong[2] { lengthOffset, SKEIN_TYPE_MSG + SKEIN_FLAG_FIRST + (SKEIN_TREELEVEL_MULTIPLIER * level) };

			int dataBlockSize = Buffer.ByteLength(state);
			int outputLength = Buffer.ByteLength(data);
			int totalLoops;

			// Empty data runs no block and leaves state unchanged. Data must hold a whole number
			// of state-sized blocks, since each pass copies a full block.
			for (totalLoops = 0; totalLoops * dataBlockSize < outputLength; totalLoops++)
			{
				// Update the tweak position
				tweak[0] += (ulong)dataBlockSize;

				// Only the last pass adds FINAL, so FIRST and FINAL share the block when data is a
				// single block.
				if ((totalLoops + 1) * dataBlockSize >= outputLength)
				{
					// We are at the end, so update the tweak final flag so
					// Threefish and the UBI block processing know we are done.
					tweak[1] += SKEIN_FLAG_FINAL;
				}

				// Buffer the segment start
				Buffer.BlockCopy(data, totalLoops * dataBlockSize, workingData, 0, dataBlockSize);

				// Run the segment through
				switch (state.Length)
				{
					case 4:
						state = ThreeFish.ThreeFish256Words(workingData, state, tweak, true);
						break;
					case 8:
						state = ThreeFish.ThreeFish512Words(workingData, state, tweak, true);
						break;
					case 16:
						state = ThreeFish.ThreeFish1024Words(workingData, state, tweak, true);
						break;
				}

				// Drop the first flag so the next block continues the chain
				tweak[1] &= ~SKEIN_FLAG_FIRST;
			}

			// Clear leftovers...
			ClearWords(workingData);
			ClearWords(tweak);
		}

		public static void ProcessMessage(ref ulong[] state, byte[] data, byte treeLeaf, byte treeNode, byte treeMaxLevels)
		{
			ProcessMessage(ref state, data, 0, treeLeaf, treeNode, treeMaxLevels);
		}

		/// <summary>
		/// The message is split into leaves hashed from copies of the incoming state. Leaf outputs
		/// are merged level by level through ProcessTreeNode, and the final chunk becomes the
		/// state.
		/// </summary>
		public static void ProcessMessage(ref ulong[] state, byte[] data, byte lastByteBitCount, byte treeLeaf, byte treeNode, byte treeMaxLevels)
		{
			// NOTE:  This method shouldn't be used by internal processing (hmac, kdf), and doesn't ever
			// prepend the KEYED tweak type.


			if (lastByteBitCount > 7)
			{
				throw new ArgumentOutOfRangeException("lastByteBitCount", "ProcessMessage:  the last byte count cannot exceed 7 bits. If the last byte is complete (no padding), pass zero.");
			}

			if (treeMaxLevels < 2)
			{
				throw new ArgumentOutOfRangeException("treeMaxLevels", "ProcessMessage:  treeMaxLevels must be greater than 1 when doing tree hashing.");
			}

			// caller manages key, but it doesn't necessarily have to manage the config...

			int dataBlockSize = Buffer.ByteLength(state);
			// Determine the number of leaf data words respecting the tree leaf depth max
			int leafDataBlockSize = (int)Math.Pow(2.0, treeLeaf) * dataBlockSize;
			// Each leaf covers 2^treeLeaf blocks. With treeLeaf 2 and a 128-byte state a leaf is
			// 512 bytes, so 1300 bytes give ceil(1300 / 512) = 3 leaves. Empty data still gives
			// one leaf.
			int totalLeafBlocks = Math.Max(1, (int)(System.Math.Ceiling((double)data.Length / (double)leafDataBlockSize)));

			int start = 0;
			int end = 0;
			// totalLeafBlocks * state.length = starting max length
			ulong[] leafOutput = new ulong[totalLeafBlocks * state.Length];

			for (int leafSerial = 0; leafSerial < totalLeafBlocks; leafSerial++)
			{

				// create the work segment to process
				start = leafSerial * leafDataBlockSize;
				// >= lets a leaf that ends exactly at the data end take this branch; end is
				// data.Length either way.
				if ((start + leafDataBlockSize) >= data.Length)
				{
					// Also, we really shouldn't have blocks that produce this ++ dense 
					// byte padding problem since it doesn't support right padding to the 
					// letter (and there isn't any reason it should, it complicates splitting
					// the leaf hash sections (doesn't share the same pad)...
					end = start + (data.Length - start);
				}
				else
				{
					end = start + leafDataBlockSize;
				}

				// perform UBI on data block segment...
				ulong[] leafState = (ulong[])state.Clone();
				
				// Every leaf starts from the same state, and only the last leaf carries
				// lastByteBitCount, so a partial byte is only honoured at the message end.
				ProcessTreeLeaf(ref leafState, ref data, start, end, (leafSerial == (totalLeafBlocks - 1)) ? lastByteBitCount : (byte)0);

				// concatenate to the promised data block...
				Buffer.BlockCopy(leafState, 0, leafOutput, dataBlockSize * leafSerial, dataBlockSize);
				
				// Zap state...
				ClearWords(leafState);
			}

			// Leaves are level 1, so merging starts at level 2.
			int treeLevel = 2;
			// now, go through the merger...
			ulong[] outputBlock = (ulong[])leafOutput.Clone();
			// outputBlock holds one state-sized chunk per child, in message order.
			ClearWords(leafOutput);

			do
			{
				// can take the rest into the output and finish. break!
				if (outputBlock.Length == state.Length)
				{
					// A single chunk is the result: the output of a lone leaf becomes the state
					// with no node pass.
					ClearWords(state);
					state = (ulong[])outputBlock.Clone();
					ClearWords(outputBlock);
					break;
				}
				
				// determine how many nodes do we get initially?
				int nodeDataLength = state.Length * (int)(Math.Pow(2, treeNode));
				// A node takes 2^treeNode child chunks: 16 words with treeNode 1 is 32 words, 256
				// bytes.
				int nodeByteWidth = nodeDataLength * 8;

				// At the top level every remaining chunk goes into one node, whatever the fan-out,
				// at position 0.
				if (treeLevel == treeMaxLevels)
				{
					// just call the node processing with a 0 lengthoffset and
					// assign the last state allvalues
					ulong[] tempState = (ulong[])state.Clone();
					ProcessTreeNode(ref tempState, ref outputBlock, (uint)treeLevel, 0);

					ClearWords(outputBlock);
					ClearWords(state);
					state = (ulong[])tempState.Clone();
					ClearWords(tempState);
					break;
				}

				// determine how many groups we have to process in this go...
				int groupWidth = outputBlock.Length / state.Length;
				// Number of nodes at this level: 5 children with treeNode 1 give ceil(5 / 2) = 3.
				int groupCount = (int)(System.Math.Ceiling((double)groupWidth / System.Math.Pow(2, treeNode)));

				// loop through the joined data and start pulling segments
				int lengthOffset = 0;
				int nodeBlockCount = 0;
				ulong[] tempBlock = new ulong[groupCount * state.Length];

				for (int dataPos = 0; dataPos < outputBlock.Length; dataPos += nodeDataLength)
				{
					// copy the constants to reset it
					ulong[] tempState = (ulong[])state.Clone();

					ulong[] workingData;
					
					if (outputBlock.Length - dataPos >= nodeDataLength)
					{
						// Copy the whole thing...
						workingData = new ulong[nodeDataLength];

						// lengthOffset counts nodes, so lengthOffset * nodeByteWidth equals
						// dataPos * 8. That is this node's byte offset in outputBlock and its
						// starting T0.
						System.Buffer.BlockCopy(outputBlock, lengthOffset * nodeByteWidth, workingData, 0, nodeByteWidth);
					}
					else
					{
						// Copy the rest....
						workingData = new ulong[outputBlock.Length - dataPos];

						// A short tail takes only the leftover chunks; it is still a whole number
						// of state-sized chunks.
						System.Buffer.BlockCopy(outputBlock, lengthOffset * nodeByteWidth, workingData, 0, Buffer.ByteLength(workingData));
					}

					// Send it to the processor for a round of UBI with WordLength counts
					// since it isn't a leaf..
					
					ProcessTreeNode(ref tempState, ref workingData, (uint)treeLevel, (ulong)(lengthOffset * nodeByteWidth));

					// Copy the processed back into the result buffer
					// outputBlock
					System.Buffer.BlockCopy(tempState, 0, tempBlock, dataBlockSize * nodeBlockCount++, dataBlockSize);
					
					// Zerofy the copy
					ClearWords(tempState);
					ClearWords(workingData);
					lengthOffset++;
				}

				// Save to the next level
				outputBlock = (ulong[])tempBlock.Clone();

				// zap the temp block
				ClearWords(tempBlock);

				// Iterate the tree level
				treeLevel += 1;
			} while (treeLevel <= treeMaxLevels);
		}

		/// <summary>
		/// A random seed keys a zero state. Config, a personalization carrying the current UTC time
		/// and a second random read as nonce follow, and the output is then fed back through
		/// UpdateRng.
		/// </summary>
		public static ulong[] InitializeRng(byte stateWordWidth)
		{
			if (stateWordWidth != 4 && stateWordWidth != 8 && stateWordWidth != 16)
			{
				throw new ArgumentException("InitializeRng:  stateWordWidth must be length 4 (256bit), 8 (512bit), or 16 (1024bit)", "stateWordWidth");
			}

			ulong[] rngState = new ulong[stateWordWidth];

			// Generate the random seed and create the initial key

			byte[] seedBytes = new byte[System.Buffer.ByteLength(rngState)];
			using RandomNumberGenerator random = RandomNumberGenerator.Create();
			random.GetBytes(seedBytes);
			// rngState is all zero here, so the random seed is the only key input.
			ProcessGeneric(ref rngState, SKEIN_TYPE_KEY, seedBytes);

			// Config it up
			// I don't know precisely what should be configed for an RNG
			// but this method wouldn't have a config call either as everything
			// would have to be hard specified.
			ProcessConfig(ref rngState, ulong.MaxValue);

			// Round-trip ("o") UTC time makes the personalization differ between calls made at
			// different moments.
			string personalization = "RNG:" + System.DateTime.Now.ToUniversalTime().ToString("o");
			ProcessPersonalization(ref rngState, ref personalization);

			// Generate a new nonce for the PUB_PROCESSING T2 value
			// (This should not perform the RNG update generally)
			random.GetBytes(seedBytes);
			ProcessNonce(ref rngState, seedBytes);

			// Now, I think we can run this on its own...
			seedBytes = ProcessRngOutput(ref rngState, seedBytes.Length);

			// And use it as the seed... as long as it doesn't
			// clear state without clearing what was used....
			UpdateRng(ref rngState, seedBytes);

			return rngState;
		}

		/// <summary>
		/// Same width, seed and nonce give the same state. The order is key, config, "PRNG"
		/// personalization, then the optional nonce.
		/// </summary>
		public static ulong[] InitializePrng(byte stateWordWidth, byte[] seedData, byte[] nonce = null)
		{
			if (stateWordWidth != 4 && stateWordWidth != 8 && stateWordWidth != 16)
			{
				throw new ArgumentException("InitializePrng:  stateWordWidth must be length 4 (256bit), 8 (512bit), or 16 (1024bit)", "stateWordWidth");
			}

			// A null nonce skips the nonce block; an empty array is rejected rather than treated
			// as absent.
			if ((nonce != null) && (nonce.Length < 1))
			{
				throw new ArgumentException("InitializePrng:  nonce must have data if it is specified (length > 0)", "nonce");
			}

			if (seedData == null || seedData.Length < 1)
			{
				throw new ArgumentException("InitializePrng:  seedData must have data (length > 0) and cannot be null", "seedData");
			}

			ulong[] prngState = new ulong[stateWordWidth];
			ProcessGeneric(ref prngState, SKEIN_TYPE_KEY, seedData);
			ProcessConfig(ref prngState, ulong.MaxValue);

			string personalization = "PRNG";
			ProcessPersonalization(ref prngState, ref personalization);

			if (nonce != null)
			{
				ProcessNonce(ref prngState, nonce);
			}

			return prngState;
		}

		/// <summary>
		/// Each call advances state before producing output, so repeated calls on the same array
		/// give different bytes.
		/// </summary>
		public static byte[] ProcessRngOutput(ref ulong[] state, int byteCount)
		{
			// NOTE:  This is mostly generic, except it handles tweaking 
			// T0 for each OUTPUT_RUN. Can this run past 2^64 * StateSize?

			// Validate input
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessRngOutput:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (byteCount < 1)
			{
				throw new ArgumentOutOfRangeException("byteCount", "ProcessRngOutput:  byteCount cannot be negative or zero");
			}

			// Constants used by all runs...
			ulong[] tweak = new ulong[2] { 8, SKEIN_TYPE_OUTPUT + SKEIN_FLAG_FIRST + SKEIN_FLAG_FINAL };
			int dataBlockSize = Buffer.ByteLength(state);

			// Pre-process the key state and nonce
			ulong[] keyState = new ulong[state.Length];
			// The state advances first with a zero input block, which is counter 0. Output below
			// uses counters 1 and up, so no output block equals the state the next call will
			// compute.
			switch (state.Length)
			{
				case 4:
					state = ThreeFish.ThreeFish256Words(keyState, state, tweak, true);
					break;
				case 8:
					state = ThreeFish.ThreeFish512Words(keyState, state, tweak, true);
					break;
				case 16:
					state = ThreeFish.ThreeFish1024Words(keyState, state, tweak, true);
					break;
			}

			// Initialize output to the correct size
			byte[] output = new byte[byteCount];

			// Loop while our processed byte count is less than the bit length
			for (int roundCount = 0; roundCount * dataBlockSize < byteCount; roundCount++)
			{
				// Reset the counter every time, we're gonna count it up this pass
				ClearWords(keyState);

				// Counter is 1 based (dataBlockSize int added to 0 will get repeated
				// identical output...).
				keyState[0] = (ulong)(roundCount + 1);

				// Run the input state through against the current round count
				switch (state.Length)
				{
					case 4:
						keyState = ThreeFish.ThreeFish256Words(keyState, state, tweak, true);
						break;
					case 8:
						keyState = ThreeFish.ThreeFish512Words(keyState, state, tweak, true);
						break;
					case 16:
						keyState = ThreeFish.ThreeFish1024Words(keyState, state, tweak, true);
						break;
				}

				// The last round is truncated: 100 bytes from a 64-byte state take two rounds,
				// copying 64 then 36 bytes.
				int totalByteCount = roundCount * dataBlockSize;
				if (totalByteCount + dataBlockSize <= byteCount)
				{
					System.Buffer.BlockCopy(keyState, 0, output, totalByteCount, dataBlockSize);
				}
				else
				{
					System.Buffer.BlockCopy(keyState, 0, output, totalByteCount, output.Length - totalByteCount);
				}
			}

			// Clean up & the local temp key.
			ClearWords(keyState);
			ClearWords(tweak);
			return output;
		}

		/// <summary>
		/// data is chained as message blocks; then an output-type pass over a zero block replaces
		/// state, as in ProcessRngOutput.
		/// </summary>
		public static void UpdateRng(ref ulong[] state, byte[] data)
		{
			// Validate input
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("UpdateRNG:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (data == null || data.Length < 1)
			{
				throw new ArgumentException("UpdateRNG:  data cannot be null or empty", "data");
			}

			// Run the message data thought it...
			ProcessGeneric(ref state, SKEIN_TYPE_MSG, data);

			// The process message kills the FINAL tweak, since we are 
			// Intending the RNG to keep processing, we need to finalize
			// the current state....

			// Do a generalized process result value pass

			// I don't know, should these numbers actually be 0 for this? 
			ulong[] tweak = new ulong[2] { 8, SKEIN_TYPE_OUTPUT + SKEIN_FLAG_FIRST + SKEIN_FLAG_FINAL };
			ulong[] keyState = new ulong[state.Length];

			switch (state.Length)
			{
				case 4:
					state = ThreeFish.ThreeFish256Words(keyState, state, tweak, true);
					break;
				case 8:
					state = ThreeFish.ThreeFish512Words(keyState, state, tweak, true);
					break;
				case 16:
					state = ThreeFish.ThreeFish1024Words(keyState, state, tweak, true);
					break;
			}

			ClearWords(keyState);
			ClearWords(tweak);

		}

		/// <summary>
		/// Clears out each word of the passed data array to read 0x0.
		/// </summary>
		/// <param name="inWords">Specifies an array of words to clear.</param>
		public static void ClearWords(ulong[] inWords)
		{
			// Writes MaxValue, then XORs each word with itself, ending at 0. A null array throws
			// NullReferenceException.
			for (int cnt = inWords.GetLowerBound(0); cnt <= inWords.GetUpperBound(0); cnt++)
			{
				inWords[cnt] = ulong.MaxValue;
				inWords[cnt] = inWords[cnt] ^ inWords[cnt];
			}
		}

		/// <summary>
		/// Clears out each byte of the passed data array to read 0x0.
		/// </summary>
		/// <param name="inBytes">Specifies an array of bytes to clear.</param>
		public static void ClearBytes(byte[] inBytes)
		{
			for (int cnt = inBytes.GetLowerBound(0); cnt <= inBytes.GetUpperBound(0); cnt++)
			{
				inBytes[cnt] = byte.MaxValue;
				inBytes[cnt] = (byte)(inBytes[cnt] ^ inBytes[cnt]);
			}
		}
		
		//
		// Internal Functions
		//
		internal static Exception ValidateState(ulong[] state)
		{
			// Returns rather than throws, so each caller can wrap the result as the inner
			// exception of its own message.
			if (state == null || (state.Length != 4 && state.Length != 8 && state.Length != 16))
			{
				return new ArgumentException("ValidateState Check: state must be: a) initialized, b) be length 4, 8, or 16", "state");
			}

			return null;
		}

		private static void ProcessGeneric(ref ulong[] state, ulong typeFlag, byte[] data = null, byte lastByteBitCount = 0)
		{
			// NOTE:  This is a generic processing method, which currently is 
			// used by:  data-in (message data), state update, hmac, kdf, and nonce

			// This is the generic data handling method bit:
			// Data block processing assumes no T0 shifting, only T1 tweaking

			// Process Message is where the T0 block shifting is handled

			// Therefore, it doesn't do partial processed state rounds of UBI, it 
			// performs it in the total flag combination form:  FIRST + FINAL generally.

			ulong[] workingData = new ulong[state.Length];
			// T1 begins as FIRST plus the type code; T0 becomes the count of bytes processed
			// through the current block.
			ulong[] tweak = new ulong[2] { 0, SKEIN_FLAG_FIRST + typeFlag };

			// A message that fills its last block exactly keeps that block as the final one: 256
			// bytes in 128-byte blocks finish at dataPos 128 with T0 = 256, with no extra empty
			// block.
			int dataBlockSize = Buffer.ByteLength(state);

			// The special case where our type is message, and the data is null and not
			// specified, this is because the message might not yet be done (so we pass
			// message data in a little more naturally without having to handle null
			// buffers outside of this code (waaay way down here).

			// The problem is that the key type isn't null (doesn't exist), so we basically
			// just totally short-circuit the loop pass.
			if (data == null)
            {
				data = new byte[0];
            }


			// Data Testing:
			// Length=35/8: loop1=0-23 pass   loop2=24-47 fail
			// Length=33/8: loop1=0-23 pass   loop2=24-35 pass (hack to ++ loop, but not length)

			// Of specific note:  do our processing in a block copy
			// on the first PRE-PROCESSING run.  Unroll the message length
			// check on the 2nd pass, since it is needed for BlockCopy
			int totalLoops;
			// Runs once on empty input so an empty message still gets one final zero block. Type
			// KEY is 0, so an empty key runs no block and leaves the state as it was. For example,
			// 300 bytes in 128-byte blocks gives passes at 0, 128 and 256.
			for (totalLoops = 0; totalLoops * dataBlockSize < data.Length || (totalLoops == 0 && data.Length == 0 && typeFlag != 0); totalLoops++)
			{
				// Where are we on the data stream?
				// (currentDataByteLength - and order is preserved...)
				int dataPos = totalLoops * dataBlockSize;

				// Pre-pad the end tweak T0 for pass-in to Threefish and 
				// UBI block processing
				tweak[0] = (ulong)dataPos;

				// If the current loop start (total) plus the block 
				// size is greater than or equal to the length of the 
				// end position, we are at the then end of processing.
				if (data != null && dataPos + dataBlockSize >= data.Length)
				{
					// Always clear the workingState between runs
					ClearWords(workingData);
					// Backfill T0 with the total data length so we can continue the
					// loop  without removing the FLAG_FIRST set in T1

					tweak[0] = (ulong)data.Length;

					// We are at the end, so update the tweak final flag so
					// Threefish and the UBI block processing know we are done.
					tweak[1] += SKEIN_FLAG_FINAL;

					// Additional run for our last byte and the pad bit, since
					// they would not fall on dataBlockSize conformed block
					// creating a 0 byte number in a block...
					// Takes PreProcess (total data values < dataBlockSize)

					if (lastByteBitCount > 0)
					{
						// Add the pad flag (first) if the bit length is not evenly
						// divisible by 8
						tweak[1] += SKEIN_FLAG_PAD;

						// Copy the last bytes first (without the final pad byte)
						Buffer.BlockCopy(data, dataPos, workingData, 0, data.Length - dataPos - 1);

						// Prepare the final pad byte
						byte lastByte = data[data.Length - 1];
						// Same pad rule as the tree leaf: 5 bits give mask 0xF8, plus 0x04.
						lastByte &= (byte)(byte.MaxValue << (8 - lastByteBitCount));
						lastByte += (byte)Math.Pow(2, 7 - lastByteBitCount);

						// Set it into the remaining space and we are ready to process
						int startZeroPos = (data.Length - 1 + Buffer.ByteLength(workingData)) % Buffer.ByteLength(workingData);
						// 300 bytes with a 64-byte state give (299 + 64) % 64 = 43.
						Buffer.SetByte(workingData, startZeroPos, lastByte);
					}
					else
					{
						// Process the last ones in all the way
						Buffer.BlockCopy(data, dataPos, workingData, 0, data.Length - dataPos);
					}
				}
				else if (data != null)
				{
					// If we are not done, just increment adequately for
					// the copy start position, copy the next block, and
					// let the process move along as usual.
					tweak[0] += (ulong)dataBlockSize;
					// Last position copy at the full dataBlockSize
					Buffer.BlockCopy(data, dataPos, workingData, 0, dataBlockSize);
				}

				switch (state.Length)
				{
					case 4:
						state = ThreeFish.ThreeFish256Words(workingData, state, tweak, true);
						break;
					case 8:
						state = ThreeFish.ThreeFish512Words(workingData, state, tweak, true);
						break;
					case 16:
						state = ThreeFish.ThreeFish1024Words(workingData, state, tweak, true);
						break;
				}

				// Drop the first flag so the next block continues the chain
				tweak[1] &= ~SKEIN_FLAG_FIRST;
			}
			ClearWords(workingData);
			ClearWords(tweak);
		}

		/// <summary>
		/// The state starts as all zeros. The key block, if any, comes before config, which fixes
		/// the output length and tree parameters.
		/// </summary>
		public static ulong[] Initialize(byte stateWordWidth, ulong hashBitLength, byte[] keyData=null, byte treeLeaf = 0, byte treeNode = 0, byte treeMaxLevels = 0)
		{
			if (stateWordWidth != 4 && stateWordWidth != 8 && stateWordWidth != 16)
			{
				throw new ArgumentException("Initialize:  stateWordWidth must be length 4 (256bit), 8 (512bit), or 16 (1024bit)", "stateWordWidth");
			}

			// hashBitLength must be a non-zero multiple of 8.
			if (hashBitLength == 0)
			{
				throw new ArgumentOutOfRangeException("hashBitLenth", "Initialize:  hashBitLength cannot be Zero.");
			}
                        else if (hashBitLength % 8 != 0)
			{
				throw new ArgumentException("Initialize:  hashBitLength must be byte aligned (evenly divisible by 8)", "hashBitLength");
			}
	
			// Initialize the states constant array state
			ulong[] state = new ulong[stateWordWidth];

			// If no key is going to be used, we just run the config
			// code...
			if (keyData != null)
			{
				// Create the key state (generic don't give a shit if we parse null)
				ProcessGeneric(ref state, SKEIN_TYPE_KEY, keyData);
			}

			// Config is next
			ProcessConfig(ref state, hashBitLength, treeLeaf, treeNode, treeMaxLevels);

			// If nothing crashed, everything is set!
			return state;
		}

		private static void ProcessConfig(ref ulong[] state, ulong hashBitLength, byte treeLeaf = 0, byte treeNode = 0, byte treeMaxLevels = 0)
		{
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessConfig:  state failed sanity check (see inner exception)", stateValidation);
			}

			if (hashBitLength == 0)
			{
				throw new ArgumentOutOfRangeException("hashBitLength", "ProcessConfig:  hashBitLength cannot be zero");
			}
			// Tree parameters are all zero or all non-zero; any mix throws.
			if ( (treeLeaf == 0) || (treeNode == 0) || (treeMaxLevels == 0) )
			{
				if (treeLeaf + treeNode + treeMaxLevels > 0)
				{
					throw new ArgumentException("ProcessConfig:  when using tree hashing, Leaf, Node, and MaxLevels cannot be zero");
				}
			}

			// With tree hashing, treeMaxLevels must be at least 2.
			if (treeMaxLevels < 2 && (treeLeaf + treeNode) > 0)
			{
				throw new ArgumentOutOfRangeException("treeMaxLevels", "ProcessConfig:  when tree hashing, treeMaxLevels must be greater than 1");
			}

			ulong[] configValue = new ulong[state.Length];
			// T0 = 32 because the config block is 32 bytes (four words); the rest of configValue
			// stays zero for larger states.
			ulong[] tweak = new ulong[2] { 32, SKEIN_FLAG_FIRST + SKEIN_FLAG_FINAL + SKEIN_TYPE_CONFIG };

			configValue[0] = SKEIN_VS;                                 // Version
			configValue[1] = hashBitLength;                            // Output hash bit count
			// Packed with leaf in bits 0-7, node in 8-15 and max levels in 16-23: leaf 5, node 2,
			// max 255 give 0xFF0205.
			configValue[2] = (ulong)((treeMaxLevels << 16) + (treeNode << 8) + treeLeaf);   // Tree parameters

			switch (state.Length)
			{
				case 4:
					state = ThreeFish.ThreeFish256Words(configValue, state, tweak, true);
					break;
				case 8:
					state = ThreeFish.ThreeFish512Words(configValue, state, tweak, true);
					break;
				case 16:
					state = ThreeFish.ThreeFish1024Words(configValue, state, tweak, true);
					break;
			}

			ClearWords(configValue);
		}

		public static void ProcessPersonalization(ref ulong[] state, byte[] data)
		{
			// Validate input
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessPersonalization:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (data == null || data.Length < 1)
			{
				throw new ArgumentException("ProcessPersonalization:  data cannot be null or empty", "data");
			}

			ProcessGeneric(ref state, SKEIN_TYPE_PER_STR, data);
		}
		public static void ProcessPersonalization(ref ulong[] state, ref string personalization)
		{
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessPersonalization:  state failed sanity check (see inner exception)", stateValidation);
			}
			// Whitespace-only strings are rejected; the text is hashed as UTF-8.
			if (String.IsNullOrWhiteSpace(personalization))
			{
				throw new ArgumentException("ProcessPersonalization:  personalization cannot be null or empty", "personalization");
			}

			UTF8Encoding enc = new UTF8Encoding();
			byte[] data = enc.GetBytes(personalization);
			ProcessGeneric(ref state, SKEIN_TYPE_PER_STR, data);
		}

		public static void ProcessPublicKey(ref ulong[] state, byte[] data)
		{
			// Validate input
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessPublicKey:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (data == null || data.Length < 1)
			{
				throw new ArgumentException("ProcessPublicKey:  data cannot be null or empty", "data");
			}

			ProcessGeneric(ref state, SKEIN_TYPE_PUB_KEY, data);
		}

		public static void ProcessKeyId(ref ulong[] state, byte[] data)
		{
			// Validate input
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessKeyId:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (data == null || data.Length < 1)
			{
				throw new ArgumentException("ProcessKeyId:  data cannot be null or empty", "data");
			}

			ProcessGeneric(ref state, SKEIN_TYPE_KEY_DER_ID, data);
		}

		public static void ProcessNonce(ref ulong[] state, byte[] data)
		{
			// Validate input
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessNonce:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (data == null || data.Length < 1)
			{
				throw new ArgumentException("ProcessNonce:  data cannot be null or empty", "data");
			}
			ProcessGeneric(ref state, SKEIN_TYPE_NONCE, data);
		}

		public static void ProcessMessage(ref ulong[] state, byte[] data, byte lastByteBitCount = 0)
		{
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessMessage:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (lastByteBitCount > 7)
			{
				throw new ArgumentOutOfRangeException("lastByteBitCount", "ProcessMessage:  the last byte count cannot exceed 7 bits. If the last byte is complete (no padding), pass zero.");
			}
			ProcessGeneric(ref state, SKEIN_TYPE_MSG, data, lastByteBitCount);
		}

		/// <summary>
		/// A null message makes UTF-8 encoding throw ArgumentNullException; an empty string hashes
		/// as one empty final block.
		/// </summary>
		public static void ProcessMessage(ref ulong[] state, ref string message)
		{
			// NOTE:  Message additional always assumes that the code calls
			// it define on the last message chunk.  This isn't a file processor,
			// perhaps I should one???  Stream-in, stream-out for sweet hashing
			// of tons of files?

			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessMessage:  state failed sanity check (see inner exception)", stateValidation);
			}
			UTF8Encoding enc = new UTF8Encoding();
			byte[] data = enc.GetBytes(message);
			ProcessGeneric(ref state, SKEIN_TYPE_MSG, data);
		}

		/// <summary>
		/// State is left all zero on return, so a new Initialize is needed before hashing again.
		/// </summary>
		public static byte[] ProcessStandardOutput(ref ulong[] state, ulong hashBitLength)
		{
			// NOTE:  This is mostly generic, except it handles tweaking 
			// T0 for each OUTPUT_RUN. Can this run past 2^64 * StateSize?

			// Validate input
			Exception stateValidation = ValidateState(state);
			if (stateValidation != null)
			{
				throw new ArgumentException("ProcessStandardOutput:  state failed sanity check (see inner exception)", stateValidation);
			}
			if (hashBitLength < 1)
			{
				throw new ArgumentException("ProcessStandardOutput:  hashBitLength cannot be negative or zero", "hashBitLength");
			}
			if (hashBitLength % 8 != 0)
			{
				throw new ArgumentException("ProcessStandardOutput:  hashBitLength must be byte aligned (evenly divisible by 8)", "hashBitLength");
			}
			
			// Constants used by all runs...
			ulong[] tweak = new ulong[2] { 8, SKEIN_TYPE_OUTPUT + SKEIN_FLAG_FIRST + SKEIN_FLAG_FINAL };
			// T0 is 8 in the tweak because each output block's input is an 8-byte counter.
			ulong[] keyState = new ulong[state.Length];
			short dataBlockSize = (short)Buffer.ByteLength(state);

			// Initialize output to the correct size
			byte[] output = new byte[hashBitLength / 8];    // Bit > Byte count

			// Loop while our processed byte count is less than the bit length
			for (int roundCount = 0; roundCount * dataBlockSize < output.Length; roundCount++)
			{
				// Reset the stateKey (don't set the first one, state already holds the
				// state variables from the message processing run.
				ClearWords(keyState);
				
				// The output counter starts at 0, unlike ProcessRngOutput's 1. 2048 bits from a
				// 128-byte state use counters 0 and 1.
				keyState[0] = (ulong)roundCount;

				// Run the input state through against the current round count
				switch (state.Length)
				{
					case 4:
						keyState = ThreeFish.ThreeFish256Words(keyState, state, tweak, true);
						break;
					case 8:
						keyState = ThreeFish.ThreeFish512Words(keyState, state, tweak, true);
						break;
					case 16:
						keyState = ThreeFish.ThreeFish1024Words(keyState, state, tweak, true);
						break;
				}

				int globalLength = (roundCount + 1) * dataBlockSize;
				// These should re-align... but it's goofy!
				int localLengthCopySize = (roundCount) * dataBlockSize;

				if (globalLength <= output.Length)
				{
					System.Buffer.BlockCopy(keyState, 0, output, localLengthCopySize, dataBlockSize);
				}
				else
				{
					// Final partial block: 520 bits from a 64-byte state is 65 bytes, so the
					// second round copies 1 byte.
					System.Buffer.BlockCopy(keyState, 0, output, localLengthCopySize, output.Length - localLengthCopySize);
				}
			}

			// Clean up & the local temp key.
			ClearWords(keyState);
			ClearWords(state);
			ClearWords(tweak);
			return output;
		}

	}
}
