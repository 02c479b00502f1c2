namespace RCCoding.Tests
{
    using System;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// Tests of the six menu choices of <see cref="Test"/>, calling <see cref="CodeGenerator"/> the way the menu does.
    /// </summary>
    public class CodeGeneratorTests
    {
        /// <summary>
        /// Small unsorted input used by the test of each menu choice.
        /// </summary>
        private static readonly uint[] Frequencies = { 5, 1, 3, 2, 4 };

        /// <summary>
        /// Many equal frequencies, so that original and merged symbols tie; the minimum weighted code length is 54.
        /// </summary>
        private static readonly uint[] TiedFrequencies = { 4, 1, 2, 1, 4, 2, 1, 2, 1 };

        /// <summary>
        /// Fibonacci frequencies, giving codes of up to 11 bits; the minimum weighted code length is 971.
        /// </summary>
        private static readonly uint[] SkewedFrequencies = { 89, 1, 34, 2, 13, 1, 55, 3, 21, 5, 8, 144 };

        [Fact]
        public void RC1LargeCodes()
        {
            // Each test passes a copy, so the shared static array stays the same whatever the call
            // does to it.
            FixedLengthCode[] codes = CodeGenerator.RC1CalculateCodes((uint[])Frequencies.Clone());
            Assert.Equal(new[] { "00", "101", "11", "100", "01" }, codes.Select(code => code.ToString()));
        }

        [Fact]
        public void RC1CompactCodes()
        {
            uint[] codes = CodeGenerator.RC1CalculateCompactCodes((uint[])Frequencies.Clone(), out byte[] codeLengths);
            Assert.Equal(new uint[] { 2, 1, 1, 0, 3 }, codes);
            // With these lengths the weighted code length is 5*2 + 1*3 + 3*2 + 2*3 + 4*2 = 33.
            Assert.Equal(new byte[] { 2, 3, 2, 3, 2 }, codeLengths);
        }

        [Fact]
        public void RC2CompactCodes()
        {
            uint[] codes = CodeGenerator.RC2CalculateCompactCodes((uint[])Frequencies.Clone(), out byte[] codeLengths);
            Assert.Equal(new uint[] { 3, 0, 1, 1, 2 }, codes);
            Assert.Equal(new byte[] { 2, 3, 2, 3, 2 }, codeLengths);
        }

        [Fact]
        public void RCDemo1LargeCodes()
        {
            uint[] frequencies = (uint[])Frequencies.Clone();
            int[] ids = SortWithIds(frequencies);
            FixedLengthCode[] codes = CodeGenerator.RCDemo1CalculateCodes(frequencies);
            // Sorting { 5, 1, 3, 2, 4 } ascending gives { 1, 2, 3, 4, 5 }, taken from ids 1, 3, 2,
            // 4 and 0. So the codes below are in sorted order, and "000" belongs to symbol 1.
            Assert.Equal(new[] { 1, 3, 2, 4, 0 }, ids);
            Assert.Equal(new[] { "000", "001", "01", "10", "11" }, codes.Select(code => code.ToString()));
        }

        [Fact]
        public void RCDemo2CompactCodes()
        {
            uint[] frequencies = (uint[])Frequencies.Clone();
            int[] ids = SortWithIds(frequencies);
            uint[] codes = CodeGenerator.RCDemo2CalculateCompactCodes(frequencies, out byte[] codeLengths);
            Assert.Equal(new[] { 1, 3, 2, 4, 0 }, ids);
            Assert.Equal(new uint[] { 0, 1, 1, 2, 3 }, codes);
            Assert.Equal(new byte[] { 3, 3, 2, 2, 2 }, codeLengths);
        }

        [Fact]
        public void RC3CompactCodes()
        {
            uint[] frequencies = (uint[])Frequencies.Clone();
            int[] ids = SortWithIds(frequencies);
            uint[] codes = CodeGenerator.RC3CalculateCompactCodes(frequencies, out byte[] codeLengths);
            Assert.Equal(new[] { 1, 3, 2, 4, 0 }, ids);
            Assert.Equal(new uint[] { 0, 1, 1, 2, 3 }, codes);
            Assert.Equal(new byte[] { 3, 3, 2, 2, 2 }, codeLengths);
        }

        [Theory]
        [InlineData('1')]
        [InlineData('2')]
        [InlineData('3')]
        [InlineData('4')]
        [InlineData('5')]
        [InlineData('6')]
        public void GivesMinimumPrefixCodeOnTiesAndCodesLongerThanAByte(char algorithm)
        {
            AssertMinimumPrefixCode(TiedFrequencies, Calculate(algorithm, TiedFrequencies), 54);
            AssertMinimumPrefixCode(SkewedFrequencies, Calculate(algorithm, SkewedFrequencies), 971);
        }

        /// <summary>
        /// Sorts the frequencies as the menu does for choices 4 to 6, keeping the symbol ids in step.
        /// </summary>
        private static int[] SortWithIds(uint[] frequencies)
        {
            int[] ids = Enumerable.Range(0, frequencies.Length).ToArray();
            // The ids move together with their frequencies. Array.Sort is not stable, so the ids
            // of equal frequencies may come out in any order. That is harmless here, because equal
            // frequencies add the same weight for a given code length.
            Array.Sort(frequencies, ids);
            return ids;
        }

        /// <summary>
        /// Runs the menu choice on a copy of the frequencies and returns the code of each symbol id as 1's and 0's.
        /// </summary>
        private static string[] Calculate(char algorithm, uint[] input)
        {
            uint[] frequencies = (uint[])input.Clone();
            // Choices 1 to 3 take the frequencies unsorted, so their ids are the identity.
            int[] ids = algorithm >= '4' ? SortWithIds(frequencies) : Enumerable.Range(0, frequencies.Length).ToArray();
            FixedLengthCode[] prefixCodes = null;
            uint[] compactPrefixCodes = null;
            byte[] codeLengths = null;
            switch (algorithm)
            {
                case '1':
                    prefixCodes = CodeGenerator.RC1CalculateCodes(frequencies);
                    break;
                case '2':
                    compactPrefixCodes = CodeGenerator.RC1CalculateCompactCodes(frequencies, out codeLengths);
                    break;
                case '3':
                    compactPrefixCodes = CodeGenerator.RC2CalculateCompactCodes(frequencies, out codeLengths);
                    break;
                case '4':
                    prefixCodes = CodeGenerator.RCDemo1CalculateCodes(frequencies);
                    break;
                case '5':
                    compactPrefixCodes = CodeGenerator.RCDemo2CalculateCompactCodes(frequencies, out codeLengths);
                    break;
                case '6':
                    compactPrefixCodes = CodeGenerator.RC3CalculateCompactCodes(frequencies, out codeLengths);
                    break;
            }

            // Results are stored by original symbol id, because the assertion pairs them with the
            // unsorted input frequencies.
            string[] codes = new string[frequencies.Length];
            for (int index = 0; index < codes.Length; index++)
            {
                // A compact code is a number without its leading zeros, so it is padded to its
                // length. For example, code 1 of length 3 becomes "001", and code 0 of length 3
                // becomes "000".
                codes[ids[index]] = prefixCodes != null ? prefixCodes[index].ToString() : Convert.ToString(compactPrefixCodes[index], 2).PadLeft(codeLengths[index], '0');
            }

            return codes;
        }

        /// <summary>
        /// Asserts that no code is a prefix of another and that the weighted code length is the minimum.
        /// </summary>
        private static void AssertMinimumPrefixCode(uint[] frequencies, string[] codes, long minimumWeightedLength)
        {
            for (int index = 0; index < codes.Length; index++)
            {
                for (int other = 0; other < codes.Length; other++)
                {
                    // A code always starts with itself, so it is not compared with itself. Two
                    // equal codes at different ids fail this check.
                    Assert.True(index == other || !codes[other].StartsWith(codes[index]), $"{codes[index]} is a prefix of {codes[other]}");
                }
            }

            // The sum is taken in long, so large frequencies times long codes do not wrap.
            Assert.Equal(minimumWeightedLength, frequencies.Select((frequency, index) => (long)frequency * codes[index].Length).Sum());
        }
    }
}
