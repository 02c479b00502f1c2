namespace RCCoding
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Generates prefix codes based on frequency counts.
    /// </summary>
    internal static class CodeGenerator
    {
        /// <summary>
        /// Prefix code calculation using shift-reduce and priority queue. Prefix code is stored in a fixed array of 7 bytes to fit into
        /// bitwise arithmetic processor. It is optimized for easy decoding and encoding, but uses more space. Regarding frequencies, an
        /// array sorted in non-descending order is expected. As far as the solution is found, the complexity is O(n). The invalid symbol
        /// detection relies on checking the length of each code and the prefix condition during the decoding operation.
        /// </summary>
        /// <param name="frequencies">Frequencies of the symbols, may not be sorted.</param>
        /// <returns>List of fixed length codes.</returns>
        internal static FixedLengthCode[] RC1CalculateCodes(uint[] frequencies)
        {
            // Each symbol starts as a cycle of one: circularChains[i] is the next member of i's
            // group, and walking from any member returns to it. Removed entries get uint.MaxValue,
            // so the input array is overwritten and, when non-empty, ends with one live slot
            // holding the total.
            int[] circularChains = new int[frequencies.Length];
            for (int index = 0; index < circularChains.Length; index++)
            {
                circularChains[index] = index;
            }

            FixedLengthCode[] codes = new FixedLengthCode[frequencies.Length];
            for (int index = 0; index < codes.Length; index++)
            {
                codes[index].Length = 0;
                codes[index].Data = new byte[FixedLengthCode.MaxCodeSize];
            }

            // Each pass merges two live entries into one, so n symbols take n - 1 merges plus one
            // last scan that finds fewer than two. An empty array returns at once, and a single
            // symbol gets a code of length 0.
            while (true)
            {
                // Find two symbols with minimum frequency count
                int firstMinimum = 0, secondMinimum = 0;
                // After the scan secondMinimum is the index of the smallest live frequency and
                // firstMinimum the index of the next smallest. Comparisons are strict, so among
                // equal values the lower index wins. An entry equal to uint.MaxValue counts as
                // removed, so live values and every merged total must stay below it.
                uint firstMinFrequency = uint.MaxValue, secondMinFrequency = uint.MaxValue;
                for (int index = 0; index < frequencies.Length; index++)
                {
                    uint currentFrequency = frequencies[index];
                    if (currentFrequency < firstMinFrequency)
                    {
                        firstMinimum = index;
                        firstMinFrequency = currentFrequency;
                        if (firstMinFrequency < secondMinFrequency)
                        {
                            uint tempFrequency = firstMinFrequency;
                            firstMinFrequency = secondMinFrequency;
                            secondMinFrequency = tempFrequency;
                            int tempIndex = firstMinimum;
                            firstMinimum = secondMinimum;
                            secondMinimum = tempIndex;
                        }
                    }
                }

                // Frequency count array contains unprocessed symbols
                if (firstMinFrequency != uint.MaxValue)
                {
                    // Incrementing prefix for the first symbol
                    int firstMinimumIterator = firstMinimum;
                    // This walk must run before the chains are merged below, or it would also
                    // lengthen the other group. Raising Length without setting a bit appends a 0
                    // as the new highest bit, since Data starts zeroed.
                    do
                    {
                        codes[firstMinimumIterator].Length++;
                        firstMinimumIterator = circularChains[firstMinimumIterator];
                    }
                    while (firstMinimumIterator != firstMinimum);
                    int secondMinimumIterator = secondMinimum;
                    do
                    {
                        byte[] codeData = codes[secondMinimumIterator].Data;
                        // Bits fill Data from its last byte backwards: bitIndex 0 to 7 go to
                        // Data[6], 8 to 15 to Data[5]. For example, bitIndex 10 sets mask 0x04 in
                        // Data[5]. With 7 bytes, bitIndex 56 gives index -1 and throws
                        // IndexOutOfRangeException.
                        int bitIndex = codes[secondMinimumIterator].Length++;

                        // We need larger data type to add 1 when incrementing the index (overflow)
                        codeData[codeData.Length - 1 - (bitIndex >> 3)] |= (byte)(1 << (bitIndex & 7));
                        secondMinimumIterator = circularChains[secondMinimumIterator];
                    }
                    while (secondMinimumIterator != secondMinimum);

                    // Merging two prefixes
                    int tempMinimum = circularChains[firstMinimum];
                    // Swapping the successors of two members of disjoint cycles splices them into
                    // one: a->a and b->b become a->b->a. firstMinimum stays the index that
                    // represents the merged group.
                    circularChains[firstMinimum] = circularChains[secondMinimum];
                    circularChains[secondMinimum] = tempMinimum;

                    // Updating the frequency of the first cheapest symbol
                    frequencies[firstMinimum] += secondMinFrequency;

                    // Remove the second symbol from the list
                    frequencies[secondMinimum] = uint.MaxValue;
                }
                else
                {
                    break;
                }
            }

            // codes[i] matches input position i; bit Length - 1 is the one added last.
            return codes;
        }

        /// <summary>
        /// Prefix code calculation using shift-reduce and priority queue. Prefix code has maximum length of 32 symbols to fit into
        /// bitwise arithmetic processor. It is optimized for easy decoding and encoding, and uses less space as shift-reduce optimization
        /// is applied. Regarding frequencies, an array sorted in non-descending order is expected. As far as the solution is found, the complexity
        /// is O(n). Invalid symbol detection relies on
        /// checking the length of each code and the prefix condition during the decoding operation. Canonical codeword representation is not
        /// supported by this algorithm.
        /// </summary>
        /// <param name="frequencies">Frequencies of the symbols, may not be presorted.</param>
        /// <param name="codeLengths">Array of code lengths corresponding to output values.</param>
        /// <returns>List of prefix codes represented with bit prefix.</returns>
        internal static uint[] RC1CalculateCompactCodes(uint[] frequencies, out byte[] codeLengths)
        {
            // Same search and merge scheme as RC1CalculateCodes, but bit k of codes[i] is the k-th
            // bit given to symbol i, with its length in codeLengths[i]. The frequencies array is
            // overwritten the same way.
            int[] circularChains = new int[frequencies.Length];
            for (int index = 0; index < circularChains.Length; index++)
            {
                circularChains[index] = index;
            }

            uint[] codes = new uint[frequencies.Length];
            codeLengths = new byte[frequencies.Length];

            while (true)
            {
                // Find two symbols with minimum frequency count
                int firstMinimum = 0, secondMinimum = 0;
                uint firstMinFrequency = uint.MaxValue, secondMinFrequency = uint.MaxValue;
                for (int index = 0; index < frequencies.Length; index++)
                {
                    uint currentFrequency = frequencies[index];
                    if (currentFrequency < firstMinFrequency)
                    {
                        firstMinimum = index;
                        firstMinFrequency = currentFrequency;
                        if (firstMinFrequency < secondMinFrequency)
                        {
                            uint tempFrequency = firstMinFrequency;
                            firstMinFrequency = secondMinFrequency;
                            secondMinFrequency = tempFrequency;
                            int tempIndex = firstMinimum;
                            firstMinimum = secondMinimum;
                            secondMinimum = tempIndex;
                        }
                    }
                }

                // Frequency count array contains unprocessed symbols
                if (firstMinFrequency != uint.MaxValue)
                {
                    // Ensure the first symbol does not have a shorter prefix than the second one
                    if (codeLengths[firstMinimum] < codeLengths[secondMinimum])
                    {
                        // After this swap the group keeping the representative index is the deeper
                        // one, so each representative always has the greatest code length in its
                        // group. The stored total below is built from the two found values, so it
                        // does not depend on the swap.
                        int tempIndex = firstMinimum;
                        firstMinimum = secondMinimum;
                        secondMinimum = tempIndex;
                    }

                    // Incrementing code length for the first symbol
                    int firstMinimumIterator = firstMinimum;
                    // Run before merging so only the first group grows; a higher length with no
                    // bit set adds a 0.
                    do
                    {
                        codeLengths[firstMinimumIterator]++;
                        firstMinimumIterator = circularChains[firstMinimumIterator];
                    }
                    while (firstMinimumIterator != firstMinimum);
                    int secondMinimumIterator = secondMinimum;
                    do
                    {
                        // The shift is done on int, and C# uses only the low five bits of the
                        // count, so length 32 would set bit 0 again; a byte length wraps after
                        // 255. Example: a length of 3 sets 0x8 and becomes 4.
                        codes[secondMinimumIterator] |= (uint)(1 << codeLengths[secondMinimumIterator]++);
                        secondMinimumIterator = circularChains[secondMinimumIterator];
                    }
                    while (secondMinimumIterator != secondMinimum);

                    // Merging two prefixes
                    int tempMinimum = circularChains[firstMinimum];
                    circularChains[firstMinimum] = circularChains[secondMinimum];
                    circularChains[secondMinimum] = tempMinimum;

                    // Updating the frequency of the first cheapest symbol
                    frequencies[firstMinimum] = firstMinFrequency + secondMinFrequency;

                    // Remove the second symbol from the list
                    frequencies[secondMinimum] = uint.MaxValue;
                }
                else
                {
                    break;
                }
            }

            return codes;
        }

        /// <summary>
        /// Code length calculation using shift-reduce, used for Huffman code. Code lengths are stored in bytes, so the maximum length is
        /// 255 symbols. It is optimized for easy decoding and encoding, but uses more space. Regarding
        /// frequencies, a sorted array in non-descending order must be provided. As far as the solution is found, the complexity is O(n).
        /// Invalid symbol detection relies on checking the length
        /// of each code and the prefix condition during the decoding operation. This algorithm does not calculate codewords at all.
        /// </summary>
        /// <param name="frequencies">Frequencies of the symbols, may not be sorted.</param>
        /// <returns>List of code lengths.</returns>
        internal static byte[] RC1CalculateCodeLengths(uint[] frequencies)
        {
            // Only lengths are computed here; no code bits are stored. The frequencies array is
            // overwritten as in the other methods.
            int[] circularChains = new int[frequencies.Length];
            for (int index = 0; index < circularChains.Length; index++)
            {
                circularChains[index] = index;
            }

            byte[] codes = new byte[frequencies.Length];

            while (true)
            {
                // Find two symbols with minimum frequency count
                int firstMinimum = 0, secondMinimum = 0;
                uint firstMinFrequency = uint.MaxValue, secondMinFrequency = uint.MaxValue;
                for (int index = 0; index < frequencies.Length; index++)
                {
                    uint currentFrequency = frequencies[index];
                    if (currentFrequency < firstMinFrequency)
                    {
                        firstMinimum = index;
                        firstMinFrequency = currentFrequency;
                        if (firstMinFrequency < secondMinFrequency)
                        {
                            uint tempFrequency = firstMinFrequency;
                            firstMinFrequency = secondMinFrequency;
                            secondMinFrequency = tempFrequency;
                            int tempIndex = firstMinimum;
                            firstMinimum = secondMinimum;
                            secondMinimum = tempIndex;
                        }
                    }
                }

                // Frequency count array contains unprocessed symbols
                if (firstMinFrequency != uint.MaxValue)
                {
                    // Merging two linked lists
                    int tempMinimum = circularChains[firstMinimum];
                    circularChains[firstMinimum] = circularChains[secondMinimum];
                    circularChains[secondMinimum] = tempMinimum;

                    // Incrementing code length for the first symbol
                    int firstMinimumIterator = firstMinimum;
                    // The chains were merged just above, so this single walk reaches the members
                    // of both groups and adds one to every length, as giving the two groups a
                    // common parent requires.
                    do
                    {
                        codes[firstMinimumIterator]++;
                        firstMinimumIterator = circularChains[firstMinimumIterator];
                    }
                    while (firstMinimumIterator != firstMinimum);

                    // Updating the frequency of the first cheapest symbol
                    frequencies[firstMinimum] += secondMinFrequency;

                    // Remove the second symbol from the list
                    frequencies[secondMinimum] = uint.MaxValue;
                }
                else
                {
                    break;
                }
            }

            return codes;
        }

        /// <summary>
        /// Prefix code calculation using shift-reduce and heap. Prefix code has maximum length of 32 symbols to fit into
        /// bitwise arithmetic processor. It is optimized for easy decoding and encoding, and uses less space as shift-reduce optimization
        /// is applied. Regarding frequencies, no restrictions for sorting are applied. As far as the solution is found, the complexity
        /// is O(n). Invalid symbol detection relies on
        /// checking the length of each code and the prefix condition during the decoding operation. Canonical codeword representation is not
        /// supported by this algorithm.
        /// </summary>
        /// <param name="frequencies">Frequencies of the symbols, may not be presorted.</param>
        /// <param name="codeLengths">Array of code lengths corresponding to output values.</param>
        /// <returns>List of prefix codes represented with bit prefix.</returns>
        internal static uint[] RC2CalculateCompactCodes(uint[] frequencies, out byte[] codeLengths)
        {
            int[] circularChains = new int[frequencies.Length];
            for (int index = 0; index < circularChains.Length; index++)
            {
                circularChains[index] = index;
            }

            uint[] codes = new uint[frequencies.Length];
            codeLengths = new byte[frequencies.Length];
            // The heap keeps a reference to frequencies, not a copy. A total is written only while
            // both indices are out of the heap, and the merged index is added back afterwards, so
            // no key changes while its index is inside. secondMinimum never returns to the heap.
            MinHeap minHeap = new MinHeap(frequencies);
            // Each pass removes two indices and adds one back, so Count falls by one per pass; an
            // empty or single-symbol input skips the loop.
            while (minHeap.Count >= 2)
            {
                // Extract two symbols with minimum frequency from the heap
                int firstMinimum = minHeap.Remove(), secondMinimum = minHeap.Remove();

                // Ensure the first symbol does not have a shorter prefix than the second one
                if (codeLengths[firstMinimum] < codeLengths[secondMinimum])
                {
                    // Same swap as in RC1CalculateCompactCodes, so the representative keeps the
                    // greatest length; the total is a plain sum and does not depend on which index
                    // is first.
                    int tempIndex = firstMinimum;
                    firstMinimum = secondMinimum;
                    secondMinimum = tempIndex;
                }

                // Incrementing code length for the first symbol
                int firstMinimumIterator = firstMinimum;
                do
                {
                    codeLengths[firstMinimumIterator]++;
                    firstMinimumIterator = circularChains[firstMinimumIterator];
                }
                while (firstMinimumIterator != firstMinimum);
                int secondMinimumIterator = secondMinimum;
                do
                {
                    codes[secondMinimumIterator] |= (uint)(1 << codeLengths[secondMinimumIterator]++);
                    secondMinimumIterator = circularChains[secondMinimumIterator];
                }
                while (secondMinimumIterator != secondMinimum);

                // Merging two prefixes
                int tempMinimum = circularChains[firstMinimum];
                circularChains[firstMinimum] = circularChains[secondMinimum];
                circularChains[secondMinimum] = tempMinimum;

                // Updating the frequency of the first cheapest symbol
                frequencies[firstMinimum] += frequencies[secondMinimum];

                // Insert the merged nodes back to heap
                minHeap.Add(firstMinimum);
            }

            return codes;
        }

        /// <summary>
        /// Prefix code calculation algorithm that uses queue. This is the first version,
        /// but both queues (original and combined) require sorted input. Fixed length codes are pre-generated to avoid data reallocation.
        /// This implementation uses circularChains because sometimes the original queue is longer than unpacked queue. The frequencies array
        /// is destroyed during this operation and the complexity is O(n). Invalid symbol detection relies on checking the length of each code
        /// and the prefix condition during the decoding operation.
        /// </summary>
        /// <param name="frequencies">Frequencies of the symbols, must be sorted in non-descending order.</param>
        /// <returns>List of fixed length codes.</returns>
        internal static FixedLengthCode[] RCDemo1CalculateCodes(uint[] frequencies)
        {
            // Input must be sorted in non-descending order; the two-queue selection below assumes
            // that the unread originals and the merged totals each arrive in non-descending order.
            int[] circularChains = new int[frequencies.Length];
            for (int index = 0; index < circularChains.Length; index++)
            {
                circularChains[index] = index;
            }

            FixedLengthCode[] codes = new FixedLengthCode[frequencies.Length];
            for (int index = 0; index < codes.Length; index++)
            {
                codes[index].Length = 0;
                codes[index].Data = new byte[FixedLengthCode.MaxCodeSize];
            }

            // Holds the indices that represent merged groups, keyed by their totals in
            // frequencies. Both chosen indices have already left their queues, so writing a total
            // into frequencies[firstMinimum] never changes an original at or after originalIndex.
            Queue<int> combinedQueue = new Queue<int>();

            // We have to use index as queue iterator because if the queues are empty in the beginning, the heads are not correctly calculated
            int originalIndex = 0;
            // Counts unread originals plus queued merges; the loop stops when one group remains,
            // and zero or one symbol skips it.
            while ((frequencies.Length - originalIndex) + combinedQueue.Count >= 2)
            {
                int firstMinimum, secondMinimum;

                // Original symbols are exhausted, take both from the combined queue
                if (originalIndex >= frequencies.Length)
                {
                    // The loop condition guarantees at least two queued merges here.
                    firstMinimum = combinedQueue.Dequeue();
                    secondMinimum = combinedQueue.Dequeue();
                }
                else if (combinedQueue.Count == 0)
                {
                    // If the combined queue is empty, add the remaining symbols
                    firstMinimum = originalIndex++;
                    // With the combined queue empty, the loop condition guarantees that two
                    // originals remain.
                    secondMinimum = originalIndex++;
                }
                else
                {
                    // Original symbol is cheaper than the head of the combined queue
                    if (frequencies[originalIndex] < frequencies[combinedQueue.Peek()])
                    {
                        firstMinimum = originalIndex++;
                        // Taking the first original may exhaust them, so the bound is checked
                        // before reading; the combined queue is non-empty here.
                        if (originalIndex < frequencies.Length && frequencies[originalIndex] < frequencies[combinedQueue.Peek()])
                        {
                            // Next original symbol is cheaper too
                            secondMinimum = originalIndex++;
                        }
                        else
                        {
                            // Head of the combined queue is cheaper
                            secondMinimum = combinedQueue.Dequeue();
                        }
                    }
                    else
                    {
                        // Queue may contain several symbols, take the first one as cheapest
                        firstMinimum = combinedQueue.Dequeue();
                        // originalIndex is in range in this branch, since the exhausted case was
                        // handled first.
                        if (combinedQueue.Count == 0 || frequencies[originalIndex] < frequencies[combinedQueue.Peek()])
                        {
                            // The combined queue is empty or more expensive, use symbol from original queue
                            secondMinimum = originalIndex++;
                        }
                        else
                        {
                            // Head of the combined queue is cheaper
                            secondMinimum = combinedQueue.Dequeue();
                        }
                    }
                }

                // Incrementing prefix for the first symbol
                int firstMinimumIterator = firstMinimum;
                // No swap here: the first index taken, never the more expensive one, gets the 0
                // bits.
                do
                {
                    codes[firstMinimumIterator].Length++;
                    firstMinimumIterator = circularChains[firstMinimumIterator];
                }
                while (firstMinimumIterator != firstMinimum);
                int secondMinimumIterator = secondMinimum;
                do
                {
                    byte[] codeData = codes[secondMinimumIterator].Data;
                    int bitIndex = codes[secondMinimumIterator].Length++;

                    // We need larger data type to add 1 when incrementing the index (overflow)
                    codeData[codeData.Length - 1 - (bitIndex >> 3)] |= (byte)(1 << (bitIndex & 7));
                    secondMinimumIterator = circularChains[secondMinimumIterator];
                }
                while (secondMinimumIterator != secondMinimum);

                // Merging two prefixes
                int tempMinimum = circularChains[firstMinimum];
                circularChains[firstMinimum] = circularChains[secondMinimum];
                circularChains[secondMinimum] = tempMinimum;

                // Updating the frequency of the first symbol
                frequencies[firstMinimum] += frequencies[secondMinimum];

                // Insert the merged nodes in one queue
                combinedQueue.Enqueue(firstMinimum);
            }

            return codes;
        }

        /// <summary>
        /// Prefix code calculation algorithm that uses queue. This is a second optimized algorithm version with
        /// one queue, that is allowed to grow over boundaries of the frequency array, because the second queue overlays the end of the first queue
        /// when full. In this version allocates an array with size of the input data to keep codes, because iterator would point to incorrect
        /// position if the original array is overwritten after the search is completed. The main advantage of this version is the need to prepare
        /// sorted input array only. The complexity is O(n). Fixed-length codes are not used, so the codes must be explicitly defined and algorithm
        /// makes use of Huffman code optimization combined with RC variant. Invalid symbol detection relies on checking the length of each code
        /// and the prefix condition during the decoding operation.
        /// </summary>
        /// <param name="frequencies">Frequencies of the symbols, must be sorted in non-descending order.</param>
        /// <param name="codeLengths">Array of code lengths corresponding to output values.</param>
        /// <returns>List of prefix codes represented with bit prefix.</returns>
        internal static uint[] RCDemo2CalculateCompactCodes(uint[] frequencies, out byte[] codeLengths)
        {
            int[] circularChains = new int[frequencies.Length];
            for (int index = 0; index < circularChains.Length; index++)
            {
                circularChains[index] = index;
            }

            uint[] codes = new uint[frequencies.Length];
            codeLengths = new byte[frequencies.Length];
            // The queue shares both arrays and writes its links into frequencies, so the input is
            // overwritten as merging proceeds. A link goes into the slot of an absorbed symbol,
            // never into a total that is still compared.
            OptimizedQueue optimizedQueue = new OptimizedQueue(frequencies, circularChains);

            // We have to use index as queue iterator because if the queues are empty in the beginning, the heads are not correctly calculated
            int originalIndex = 0;
            while ((frequencies.Length - originalIndex) + optimizedQueue.Count >= 2)
            {
                // int.MaxValue is never a valid index here, so it marks a slot not yet filled; the
                // do-while takes exactly two indices. The comparison is strict, so ties are taken
                // from the queue.
                int firstMinimum = int.MaxValue, secondMinimum = firstMinimum;
                do
                {
                    // If the frequency of cheapest symbol from original queue is lower, take it
                    int nextMinimum = originalIndex < frequencies.Length && (optimizedQueue.Count == 0 || frequencies[originalIndex] < frequencies[optimizedQueue.Peek()]) ?
                        originalIndex++ : optimizedQueue.Dequeue();
                    if (firstMinimum == int.MaxValue)
                    {
                        firstMinimum = nextMinimum;
                    }
                    else
                    {
                        secondMinimum = nextMinimum;
                    }
                }
                while (secondMinimum == int.MaxValue);

                // Ensure the first symbol does not have a shorter prefix than the second one
                if (codeLengths[firstMinimum] < codeLengths[secondMinimum])
                {
                    int tempIndex = firstMinimum;
                    firstMinimum = secondMinimum;
                    secondMinimum = tempIndex;
                }

                // Incrementing code length for the first symbol
                int firstMinimumIterator = firstMinimum;
                do
                {
                    codeLengths[firstMinimumIterator]++;
                    firstMinimumIterator = circularChains[firstMinimumIterator];
                }
                while (firstMinimumIterator != firstMinimum);
                int secondMinimumIterator = secondMinimum;
                do
                {
                    codes[secondMinimumIterator] |= (uint)(1 << codeLengths[secondMinimumIterator]++);
                    secondMinimumIterator = circularChains[secondMinimumIterator];
                }
                while (secondMinimumIterator != secondMinimum);

                // Merging two prefixes
                int tempMinimum = circularChains[firstMinimum];
                circularChains[firstMinimum] = circularChains[secondMinimum];
                circularChains[secondMinimum] = tempMinimum;

                // Updating the frequency of the first symbol
                frequencies[firstMinimum] += frequencies[secondMinimum];

                // Insert the merged nodes in one queue
                optimizedQueue.Enqueue(firstMinimum);
            }

            return codes;
        }

        /// <summary>
        /// Prefix code calculation algorithm from article "Compressing and Decompressing Using a New Minimum-Redundancy Scheme for variable
        /// Codewords", it uses a single queue stored inside the frequency array. The complexity is O(n).
        /// The queue is linked through the frequency array. Invalid symbol detection
        /// relies on checking the length of each code and the prefix condition during the decoding operation. Canonical codeword representation is
        /// not supported by this algorithm.
        /// </summary>
        /// <param name="frequencies">Frequencies of the symbols, must be sorted in non-descending order.</param>
        /// <param name="codeLengths">Array of code lengths corresponding to output values.</param>
        /// <returns>List of prefix codes represented with bit prefix.</returns>
        internal static uint[] RC3CalculateCompactCodes(uint[] frequencies, out byte[] codeLengths)
        {
            int[] circularChains = new int[frequencies.Length];
            for (int index = 0; index < circularChains.Length; index++)
            {
                circularChains[index] = index;
            }

            uint[] codes = new uint[frequencies.Length];
            codeLengths = new byte[frequencies.Length];

            // A FIFO of merged representatives kept inline, as in OptimizedQueue: mergedFirst and
            // mergedLast are read only while mergedCount is positive.
            int mergedCount = 0;
            int mergedFirst = 0;
            int mergedLast = 0;

            // We have to use index as queue iterator because if the queues are empty in the beginning, the heads are not correctly calculated
            int originalIndex = 0;
            while ((frequencies.Length - originalIndex) + mergedCount >= 2)
            {
                int firstMinimum = int.MaxValue, secondMinimum = firstMinimum;
                do
                {
                    int nextMinimum;
                    // Strict comparison, so on equal frequencies the merged node is taken first.
                    if (originalIndex < frequencies.Length && (mergedCount == 0 || frequencies[originalIndex] < frequencies[mergedFirst]))
                    {
                        nextMinimum = originalIndex++;
                    }
                    else
                    {
                        nextMinimum = mergedFirst;

                        // Move the queue head to the next merged node, has to check the size to avoid reading not processed areas
                        if (--mergedCount > 0)
                        {
                            // The link to the next queued node is kept in the frequency slot of
                            // circularChains[mergedFirst], not of mergedFirst itself. Every queued
                            // index represents a merge, so its chain successor is a different
                            // symbol absorbed by that merge. That symbol's frequency was already
                            // added into the total and is never read again, while mergedFirst's
                            // own slot still holds the total used for comparisons.
                            mergedFirst = unchecked((int)frequencies[circularChains[mergedFirst]]);
                        }
                    }

                    if (firstMinimum == int.MaxValue)
                    {
                        firstMinimum = nextMinimum;
                    }
                    else
                    {
                        secondMinimum = nextMinimum;
                    }
                }
                while (secondMinimum == int.MaxValue);

                // Ensure the first symbol does not have a shorter prefix than the second one
                if (codeLengths[firstMinimum] < codeLengths[secondMinimum])
                {
                    int tempIndex = firstMinimum;
                    firstMinimum = secondMinimum;
                    secondMinimum = tempIndex;
                }

                // Incrementing code length for the first symbol
                int firstMinimumIterator = firstMinimum;
                do
                {
                    codeLengths[firstMinimumIterator]++;
                    firstMinimumIterator = circularChains[firstMinimumIterator];
                }
                while (firstMinimumIterator != firstMinimum);
                int secondMinimumIterator = secondMinimum;
                do
                {
                    codes[secondMinimumIterator] |= (uint)(1 << codeLengths[secondMinimumIterator]++);
                    secondMinimumIterator = circularChains[secondMinimumIterator];
                }
                while (secondMinimumIterator != secondMinimum);

                // Merging two prefixes
                int tempMinimum = circularChains[firstMinimum];
                circularChains[firstMinimum] = circularChains[secondMinimum];
                circularChains[secondMinimum] = tempMinimum;

                // Updating the frequency of the first symbol
                frequencies[firstMinimum] += frequencies[secondMinimum];

                // Insert the merged nodes to the queue
                if (mergedCount++ == 0)
                {
                    // The queue was empty, so there is no tail to link from.
                    mergedFirst = firstMinimum;
                }
                else
                {
                    // Link the previous tail to the new node
                    frequencies[circularChains[mergedLast]] = unchecked((uint)firstMinimum);
                }

                // The new node becomes the tail of the queue
                mergedLast = firstMinimum;
            }

            return codes;
        }

        /// <summary>
        /// Minimum heap implementation for prefix code calculation. This implementation allows reuse of existing array index to save memory,
        /// frequencies are source of priority, the less the frequency the higher the priority in the queue. The frequencies have to be
        /// unmodified (e.g. create a copy) for this optimized version, otherwise the input data will be corrupted after the calculation.
        /// The heap works on index manipulation basis.
        /// </summary>
        private struct MinHeap
        {
            /// <summary>
            /// Heap array. The original symbols are loaded first and with min stack it is possible to replace them in-place.
            /// </summary>
            private readonly int[] nodes;

            /// <summary>
            /// Frequency array. This array must be unmodified or copied for the heap. Otherwise it will corrupt the original data.
            /// </summary>
            private readonly uint[] frequencies;

            /// <summary>
            /// The size of the heap.
            /// </summary>
            private int count;

            /// <summary>
            /// This constructor may not be used from original queue, it allocates dynamically the internal heap array and adds
            /// all symbol indexes into it. This constructor is more expensive than providing an empty array.
            /// </summary>
            /// <param name="frequencies">Frequencies of the symbols, can by used for this method as it is not modified. This array
            /// must have unmodified copy for the minheap, otherwise the data is destroyed after the call.</param>
            internal MinHeap(uint[] frequencies)
            {
                // Initialize the size
                this.count = 0;

                // Allocate space for one node per symbol
                this.nodes = new int[frequencies.Length];

                // Stored by reference; a key changed while its index is in the heap is not
                // re-sifted.
                this.frequencies = frequencies;

                // Add all symbols
                for (int index = 0; index < frequencies.Length; index++)
                {
                    this.Add(index);
                }
            }

            /// <summary>
            /// Gets amount of elements stored in the heap.
            /// </summary>
            internal int Count
            {
                get
                {
                    return this.count;
                }
            }

            /// <summary>
            /// Adds new node to the minheap.
            /// </summary>
            /// <param name="key">Index of node to be added.</param>
            internal void Add(int key)
            {
                // Sift-up: the hole starts at the new last slot and moves toward the root while
                // the parent is strictly larger, so an equal key stays below an earlier one.
                // Example: from index 6 the parent is 2, then 0.
                int index;

                // Binary heap is always complete, the code has to properly put smaller nodes up in heap
                for (index = this.count++; index > 0; )
                {
                    // Parent is at round (index - 1) / 2
                    int parentIndex = (index - 1) >> 1;

                    // Parent is greater than the new node
                    if (this.frequencies[this.nodes[parentIndex]] > this.frequencies[key])
                    {
                        // Move parent down
                        this.nodes[index] = this.nodes[parentIndex];
                        index = parentIndex;
                    }
                    else
                    {
                        // Do not make the tree deeper as parent is not greater than the new node
                        break;
                    }
                }

                // Add the node to the tree
                this.nodes[index] = key;
            }

            /// <summary>
            /// Removes next element to process from the heap, always returns the value with least frequency because the heap is min heap.
            /// </summary>
            /// <returns>Index of the symbol with least value.</returns>
            internal int Remove()
            {
                // Must be called only when Count > 0; on an empty heap the index becomes -1 and
                // IndexOutOfRangeException is thrown.
                int result = this.nodes[0];
                int lastKey = this.nodes[--this.count];

                // If the heap is not empty
                if (this.count > 0)
                {
                    // Sift-down of the former last key from the root. Only indices below count >>
                    // 1 have a child; with count 5 these are 0 and 1.
                    int index;

                    // Binary heap is always complete, the code has to properly put frequent nodes down in heap
                    for (index = 0; index < this.count >> 1; )
                    {
                        // Children nodes are at index * 2 + 1 and index * 2 + 2, lesser is selected
                        int childIndex = (index << 1) + 1;
                        // The right child exists only when childIndex < count - 1; on equal
                        // children the left one is kept.
                        if (childIndex < this.count - 1 && this.frequencies[this.nodes[childIndex]] > this.frequencies[this.nodes[childIndex + 1]])
                        {
                            childIndex++;
                        }

                        // Child is not greater than last node
                        if (this.frequencies[lastKey] >= this.frequencies[this.nodes[childIndex]])
                        {
                            // Move children node up because it is not greater than lastKey
                            this.nodes[index] = this.nodes[childIndex];
                            index = childIndex;
                        }
                        else
                        {
                            // Both children are greater than the last node, store on this index
                            break;
                        }
                    }

                    // Last node is again moved to the heap
                    this.nodes[index] = lastKey;
                }

                return result;
            }
        }

        /// <summary>
        /// Experimental queue optimized for this algorithm. Similar to minheap, but does not copy the frequency array and does not
        /// ensure the input array to be sorted. The queue links its nodes through the frequency array, so the input data is destroyed.
        /// </summary>
        private struct OptimizedQueue
        {
            /// <summary>
            /// Number of elements in the queue.
            /// </summary>
            private int count;

            /// <summary>
            /// Pointer to cheapest element from queue, used only when the queue is not empty (count != 0).
            /// </summary>
            private int first;

            /// <summary>
            /// Pointer to last inserted element, so the new items can be added to the tail.
            /// </summary>
            private int last;

            /// <summary>
            /// This array must be unmodified, input data is stored in this array and after calculation the original sorted values
            /// are destroyed. The queue stores its links in this array.
            /// </summary>
            private uint[] frequencies;

            /// <summary>
            /// Circular chain array used to represent pseudo-linked list in the array. This array must be intitialized for each
            /// calculation and the shift-reduce operation manipulates the indexes in the array.
            /// </summary>
            private int[] circularChains;

            /// <summary>
            /// Creates new optimized queue, the array indexes must be provided as it mustn't be created automatically.
            /// </summary>
            /// <param name="frequencies">Frequency array, it should not be modifed or copied.</param>
            /// <param name="circularChains">Circular chain array used to store prefix values.</param>
            internal OptimizedQueue(uint[] frequencies, int[] circularChains)
            {
                // Both arrays are shared with the caller; Enqueue and Dequeue read and write links
                // in frequencies through circularChains.
                this.frequencies = frequencies;
                this.circularChains = circularChains;

                // Initialize queue
                this.last = this.first = this.count = 0;
            }

            /// <summary>
            /// Gets the size of the queue.
            /// </summary>
            internal int Count
            {
                get
                {
                    return this.count;
                }
            }

            /// <summary>
            /// Gets the index of the smallest element in the queue, does not remove the node. Should not be called on queues with size
            /// of zero. That means the algorithm must guarantee the size is checked before.
            /// </summary>
            /// <returns>Index of the value with least frequency.</returns>
            internal int Peek()
            {
                // Returns a stale index when the queue is empty.
                return this.first;
            }

            /// <summary>
            /// Adds the element to end of the queue. This method does not check the available space in the queue, so this queue may
            /// be expanded over boundaries of the frequency array. If not checked, unwanted code calculations may occur.
            /// </summary>
            /// <param name="newValue">New symbol to be added to the tail.</param>
            internal void Enqueue(int newValue)
            {
                // Queue was empty
                if (this.count++ == 0)
                {
                    // Only when count was zero; otherwise last is still queued and receives the
                    // link.
                    this.first = newValue;
                }
                else
                {
                    // This value is not the same as original queue, just a link
                    this.frequencies[this.circularChains[this.last]] = unchecked((uint)newValue);
                }

                this.last = newValue;
            }

            /// <summary>
            /// Removes first symbol from queue, but does not check the current size of the queue. This method relies on queue implementation
            /// where performance of dequeue possibility check is O(1). That means the algorithm must guarantee the size is checked before.
            /// </summary>
            /// <returns>Index of the value with least frequency.</returns>
            internal int Dequeue()
            {
                int returnValue = this.first;

                // Decrease the size and follow the link to the next element if any remains
                if (--this.count > 0)
                {
                    // The link is read from the slot of first's chain successor, where Enqueue
                    // wrote it. This relies on circularChains[first] being unchanged, which holds
                    // while first is queued and not yet merged.
                    this.first = unchecked((int)this.frequencies[this.circularChains[this.first]]);
                }

                return returnValue;
            }
        }
    }
}
