/*
 * Reads an algorithm choice and a list of symbol frequency counts from the console, runs one
 * CodeGenerator routine on them, and prints each symbol's code as a string of bits together with
 * the elapsed time. Choices 4 to 6 sort the frequencies first and carry the original symbol IDs
 * along, so the printed IDs still match the input order. Fixed-length results are printed through
 * FixedLengthCode.ToString, compact results through CompactCodeToString with their parallel length
 * array. Any exception from parsing or code generation is caught and printed.
 */
namespace RCCoding
{
    using System;
    using System.Text;

    /// <summary>
    /// Console test application that generates codes according to frequency counts.
    /// </summary>
    internal static class Test
    {
        /// <summary>
        /// Entry point method.
        /// </summary>
        private static void Main()
        {
            try
            {
                Console.WriteLine("RC coding demonstration application\n");
                Console.WriteLine("1. RC1 large codes");
                Console.WriteLine("2. RC1 compact codes");
                Console.WriteLine("3. RC2 compact codes (performs implicit heapsort)");
                Console.WriteLine("4. RCDemo1 large codes (requires sorting)");
                Console.WriteLine("5. RCDemo2 compact codes (requires sorting)");
                Console.WriteLine("6. RC3 compact codes (requires sorting)");
                Console.WriteLine("-----");
                Console.Write("Select the algorithm: ");
                // Only the pressed character is kept; the switch below compares it with the
                // characters '1' to '6'.
                char algorithm = Console.ReadKey().KeyChar;
                Console.WriteLine("\nEnter the number of symbols:");
                // Non-numeric input makes int.Parse or uint.Parse throw, and the catch at the end
                // prints that exception.
                int frequenciesSize = int.Parse(Console.ReadLine());

                // Frequency count of each symbol
                uint[] frequencies = new uint[frequenciesSize];

                // Read the frequency count of each symbol
                for (int index = 0; index < frequencies.Length; index++)
                {
                    Console.Write("Enter frequency count for symbol with index/ID {0}: ", index);
                    frequencies[index] = uint.Parse(Console.ReadLine());
                }

                Console.WriteLine("--- Results ---");

                FixedLengthCode[] prefixCodes = null;
                byte[] codeLengths = null;
                uint[] compactPrefixCodes = null;

                // Symbol indexes, kept in step with the frequencies when they are sorted
                int[] symbolIndexes = new int[frequencies.Length];
                // Starts as the identity mapping, so choices 1 to 3, which do not sort, print each
                // symbol under its own input index.
                for (int index = 0; index < symbolIndexes.Length; index++)
                {
                    symbolIndexes[index] = index;
                }

                // Save the current time
                var startTime = DateTime.Now;

                // Calculate the code using chosen algorithm
                switch (algorithm)
                {
                    // The timed interval covers only this switch, including the sort for choices 4
                    // to 6, but not input reading or printing.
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
                        // Sorting keys with an items array moves symbolIndexes by the same
                        // permutation, e.g. frequencies {5, 1, 3} become {1, 3, 5} and
                        // symbolIndexes become {1, 2, 0}, so position 0 now holds symbol 1.
                        Array.Sort(frequencies, symbolIndexes);
                        // Results come back in sorted position order, which is why the printing
                        // loops look up the ID through symbolIndexes.
                        prefixCodes = CodeGenerator.RCDemo1CalculateCodes(frequencies);
                        break;
                    case '5':
                        Array.Sort(frequencies, symbolIndexes);
                        compactPrefixCodes = CodeGenerator.RCDemo2CalculateCompactCodes(frequencies, out codeLengths);
                        break;
                    case '6':
                        Array.Sort(frequencies, symbolIndexes);
                        compactPrefixCodes = CodeGenerator.RC3CalculateCompactCodes(frequencies, out codeLengths);
                        break;
                }

                // Save the end time
                var endTime = DateTime.Now;

                // Only choices 1 and 4 fill prefixCodes; the others fill compactPrefixCodes and
                // codeLengths.
                if (prefixCodes != null)
                {
                    // Print the calculated code
                    for (int index = 0; index < frequencies.Length; index++)
                    {
                        Console.WriteLine("Code for symbol with index/ID {0}: {1}", symbolIndexes[index], prefixCodes[index]);
                    }
                }
                else
                {
                    // Print the calculated code
                    for (int index = 0; index < frequencies.Length; index++)
                    {
                        // compactPrefixCodes and codeLengths are parallel arrays from the same
                        // call, so the same index selects a code and its bit count.
                        Console.WriteLine("Code for symbol with index/ID {0}: {1}", symbolIndexes[index], CompactCodeToString(compactPrefixCodes[index], codeLengths[index]));
                    }
                }

                Console.WriteLine("-----");
                Console.WriteLine("Processing time: {0}", endTime - startTime);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Converts compact prefix code to string, inefficient operation but very useful for debugging.
        /// </summary>
        /// <param name="code">Valid code.</param>
        /// <param name="length">Code length, always positive number.</param>
        /// <returns>String consisting of 1's and 0's.</returns>
        private static string CompactCodeToString(uint code, byte length)
        {
            StringBuilder result = new StringBuilder(length);
            // Bits are emitted from position length - 1 down to 0, so code 6 with length 4 prints
            // as "0110"; length 0 yields an empty string.
            for (int index = length - 1; index >= 0; index--)
            {
                result.Append(((code & (1 << index)) != 0) ? "1" : "0");
            }

            return result.ToString();
        }
    }
}
