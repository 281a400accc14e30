/*
 * Checks the Ex hash classes, which take the output length, key, personalization string and tree
 * settings at construction or at Initialize. Results are compared with Known answers and with
 * hand-built SkeinCore sequences. An instance hashes once per Initialize: a second ComputeHash, or
 * one after Clear, throws until Initialize is called again. Tree mode is also checked for a fixed
 * answer, an empty message, and string input equal to its UTF-8 bytes.
 */
using System;
using Xunit;

namespace SkeinLib.Tests
{
    public class ExTests
    {
        [Fact]
        public void ExClassesHashWithAnyLengthKeyAndStringInput()
        {
            // A constructor given a length (and a key) leaves the instance ready without
            // Initialize; the 160-bit length yields 20 bytes, the 40 hex digits of the expected
            // answer.
            Assert.Equal(Known.Skein512_160Abc, Known.Hex(new Skein512Ex(160).ComputeHash(Known.Abc)));
            Assert.Equal(Known.Skein512Abc, Known.Hex(new Skein512Ex(512).ComputeHash("abc")));
            Assert.Equal(Known.Keyed256Abc, Known.Hex(new Skein256Ex(256, Known.Key).ComputeHash(Known.Abc)));
            Assert.Equal(Known.Keyed1024Abc, Known.Hex(new Skein1024Ex(1024, Known.Key).ComputeHash(Known.Abc)));
        }

        [Fact]
        public void PersonalizationStringHashesAsItsUtf8Bytes()
        {
            var skein = new Skein512Ex();
            // A personalization string here must equal its UTF-8 bytes fed as a personalization
            // block before the message, as the manual sequence below does.
            skein.Initialize(512, null, "app@example 2026");

            ulong[] state = SkeinCore.Initialize(8, 512);
            SkeinCore.ProcessPersonalization(ref state, System.Text.Encoding.UTF8.GetBytes("app@example 2026"));
            SkeinCore.ProcessMessage(ref state, Known.Abc);

            byte[] personalized = skein.ComputeHash(Known.Abc);
            Assert.Equal(SkeinCore.ProcessStandardOutput(ref state, 512), personalized);
            Assert.NotEqual(Known.Skein512Abc, Known.Hex(personalized));
        }

        [Fact]
        public void FinalPartialByteUsesOnlyItsLeadingBits()
        {
            // The 7 means only the top 7 bits of the last byte count: 0xFF is 11111111 and 0xFE is
            // 11111110, which agree in those bits and so hash alike, unlike the full-byte 0xFF
            // answer.
            byte[] sevenOfFF = new Skein512Ex(512).ComputeHash(Known.FF, 7);

            Assert.Equal(sevenOfFF, new Skein512Ex(512).ComputeHash(new byte[] { 0xFE }, 7));
            Assert.NotEqual(Known.Skein512FF, Known.Hex(sevenOfFF));
            // A count of 8 bits in the final byte is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new Skein512Ex(512).ComputeHash(Known.FF, 8));
        }

        [Fact]
        public void ParameterlessInitializeHashesAtTheDefaultLength()
        {
            var s256 = new Skein256Ex();
            s256.Initialize();
            var s512 = new Skein512Ex();
            s512.Initialize();
            var s1024 = new Skein1024Ex();
            s1024.Initialize();

            // These are the same answers the Skein256, Skein512 and Skein1024 classes give; the
            // hex lengths of 64, 128 and 256 digits show default lengths of 256, 512 and 1024
            // bits.
            Assert.Equal(Known.Skein256FF, Known.Hex(s256.ComputeHash(Known.FF)));
            Assert.Equal(Known.Skein512FF, Known.Hex(s512.ComputeHash(Known.FF)));
            Assert.Equal(Known.Skein1024FF, Known.Hex(s1024.ComputeHash(Known.FF)));
        }

        [Fact]
        public void ExClassesHashOnlyAfterEachInitialize()
        {
            var skein = new Skein512Ex();
            Assert.Throws<InvalidOperationException>(() => skein.ComputeHash(Known.Abc));

            skein.Initialize(512);
            skein.ComputeHash(Known.Abc);
            // The first hash used up the state, so even the string overload now throws.
            Assert.Throws<InvalidOperationException>(() => skein.ComputeHash("abc"));

            skein.Initialize(512);
            // Clear throws away an Initialize that has not yet been used.
            skein.Clear();
            Assert.Throws<InvalidOperationException>(() => skein.ComputeHash(Known.Abc));
            Assert.Throws<ArgumentOutOfRangeException>(() => skein.Initialize(0));
            Assert.Throws<ArgumentException>(() => skein.Initialize(12));
        }

        // Checked against a by-hand UBI tree (Skein 1.3, 3.5.6) built on ThreeFish512Words.
        [Theory]
        [InlineData(3, "a5203844f2f72636b39d3a48162b77754b0c162e4c4cd905aa7231b8c3f1236192f60362b570ddf5c1cb5ef72968090ecf6ebbf12647e4842d25b0479e93c077")]
        [InlineData(8, "5f1145816299fe4b9ebddb34f475ae0bfc3118ad6d985a9f9fac4f3c9bcdc9978b9b4c1e1cdb8f1f9b31ecd2dc9cd50b5399a78a6895b35d3692c8094dd0b715")]
        public void TreeHashingGivesTheKnownAnswer(byte treeMaxLevels, string expected)
        {
            var skein = new Skein512Ex();
            skein.Initialize(512, treeLeaf: 1, treeNode: 1, treeMaxLevels: treeMaxLevels);

            // Counting(1100, 0) wraps past 0xFF, so the input is 00..FF repeated; answers for 3
            // and 8 maximum levels differ, so the level cap changes the result.
            Assert.Equal(expected, Known.Hex(skein.ComputeHash(Known.Counting(1100, 0))));
        }

        [Theory]
        [InlineData(typeof(Skein256Ex))]
        [InlineData(typeof(Skein512Ex))]
        [InlineData(typeof(Skein1024Ex))]
        public void TreeHashingOfAStringHashesItsUtf8Bytes(Type exType)
        {
            string text = new string('a', 1100);
            // dynamic binds Initialize and ComputeHash at run time so one body serves all three
            // types; the positional 1, 1, 3 are the tree settings given by name elsewhere, and all
            // three are asked for 512 bits.
            dynamic fromText = Activator.CreateInstance(exType);
            dynamic fromBytes = Activator.CreateInstance(exType);
            fromText.Initialize(512, null, null, 1, 1, 3);
            fromBytes.Initialize(512, null, null, 1, 1, 3);

            Assert.Equal((byte[])fromBytes.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)), (byte[])fromText.ComputeHash(text));
        }

        [Fact]
        public void TreeHashingOfAnEmptyMessageProcessesOneEmptyLeaf()
        {
            var skein = new Skein512Ex();
            skein.Initialize(512, treeLeaf: 1, treeNode: 1, treeMaxLevels: 3);
            // With no message bytes the position word is 0; the type is MSG with both FIRST and
            // FINAL set, and the multiplier term marks tree level 1.
            ulong[] tweak = { 0, SkeinCore.SKEIN_TYPE_MSG + SkeinCore.SKEIN_FLAG_FIRST + SkeinCore.SKEIN_FLAG_FINAL + SkeinCore.SKEIN_TREELEVEL_MULTIPLIER };
            ulong[] leaf = ThreeFish.ThreeFish512Words(new ulong[8], SkeinCore.Initialize(8, 512, null, 1, 1, 3), tweak, true);

            // An empty tree-mode message therefore hashes as one empty leaf block whose result
            // goes straight to output, with no node level above it.
            Assert.Equal(SkeinCore.ProcessStandardOutput(ref leaf, 512), skein.ComputeHash(new byte[0]));
        }

        [Fact]
        public void TreeParametersMustBeCompleteWithAtLeastTwoLevels()
        {
            var skein = new Skein512Ex();

            // A single level is out of range, and a zero node setting alongside a non-zero leaf
            // setting is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => skein.Initialize(512, treeLeaf: 1, treeNode: 1, treeMaxLevels: 1));
            Assert.Throws<ArgumentException>(() => skein.Initialize(512, treeLeaf: 1, treeNode: 0, treeMaxLevels: 2));
        }
    }
}
