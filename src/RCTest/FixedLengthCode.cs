namespace RCCoding
{
    using System;
    using System.Text;

    /// <summary>
    /// Calculation result.
    /// </summary>
    internal struct FixedLengthCode
    {
        /// <summary>
        /// Internal implementation detail showing each prefix is stored in up to 7 bytes.
        /// </summary>
        internal const int MaxCodeSize = 7;

        /// <summary>
        /// This is the size of the prefix, in number of bits.
        /// </summary>
        internal byte Length;

        /// <summary>
        /// This is the actual value of the prefix, size of this array is 7 bytes.
        /// </summary>
        internal byte[] Data;

        /// <summary>
        /// Allows easy debugging by converting the code back to human-readable string.
        /// </summary>
        /// <returns>String consisting of 1's and 0's only.</returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder(this.Length);
            // Bits are printed from Length - 1 down, last added first. With Length 10 that is
            // Data[5] bits 1 and 0, then Data[6] bits 7 to 0.
            for (int index = this.Length - 1; index >= 0; index--)
            {
                result.Append((this.Data[this.Data.Length - 1 - (index >> 3)] & (1 << (index & 7))) != 0 ? "1" : "0");
            }

            return result.ToString();
        }
    }
}
