/*
 * Turns the coded archive header back into bytes. Decode reads a 4-byte little-endian size, then
 * decodes Huffman symbols from the bit stream that follows: literal bytes go straight out, and
 * matches are copied from a 4096-byte ring whose first N - F bytes start as spaces. DecodeChar
 * walks the adaptive tree from the root at R down to a leaf, then calls Update, which raises that
 * leaf's count and re-sorts the tree. When the root count reaches MaxFreq, Reconstruct halves
 * every count. DecodePosition reads match offsets with a fixed code instead, and each instance
 * serves one Decode call, since the tree and bitPos are its state.
 */
using System.IO;

namespace Stalker_Mod_Manager
{
    /// <summary>
    /// Decodes the archive header: LZSS with a 4096-byte ring and an adaptive Huffman tree.
    /// </summary>
    internal class LzHuf
    {
        /// <summary>
        /// Symbols 0..255 are literal bytes, and each symbol above them is a match of symbol - 253
        /// bytes, so NChar = 314 symbols cover lengths 3 to F = 60; the tree has T = 627 nodes,
        /// with the root at R = 626.
        /// </summary>
        private const int N = 4096, F = 60, Threshold = 2;
        private const int NChar = 256 - Threshold + F, T = NChar * 2 - 1, R = T - 1, MaxFreq = 0x4000;

        // How many values of a position's upper 6 bits have a code of 3, 4, ... 8 bits.
        private static readonly int[] PositionCodeCounts = { 1, 3, 8, 12, 24, 16 };

        /// <summary>
        /// Nodes 0..T-1 are kept in ascending freq order. son[n] is a node's first child (the
        /// second is son[n] + 1), or leaf symbol + T when it is at least T. parent is indexed both
        /// by node and by symbol + T.
        /// </summary>
        private readonly int[] freq = new int[T + 1], son = new int[T], parent = new int[T + NChar];
        private readonly byte[] input;
        /// <summary>
        /// Counts bits, not bytes, and reads each byte from its high bit down.
        /// </summary>
        private int bitPos;

        private LzHuf(byte[] input)
        {
            this.input = input;
            // Leaves come first, one per symbol with count 1, so symbol c starts at node c.
            for (int i = 0; i < NChar; i++)
            {
                freq[i] = 1;
                son[i] = i + T;
                parent[i + T] = i;
            }
            // Each inner node joins the next two nodes in order, (0,1) into 314, (2,3) into 315
            // and so on up to R; sums never fall, so freq stays sorted.
            for (int i = 0, j = NChar; j <= R; i += 2, j++)
            {
                freq[j] = freq[i] + freq[i + 1];
                son[j] = i;
                parent[i] = parent[i + 1] = j;
            }
            // A sentinel that stops Update's upward scan of freq once it passes the root.
            freq[T] = 0xFFFF;
            parent[R] = 0;
        }

        /// <summary>
        /// A decoded size above maxSize, as a wrong key gives, is refused before decoding.
        /// </summary>
        public static byte[] Decode(byte[] data, long maxSize)
        {
            if (data.Length < 4)
                throw new InvalidDataException("The archive header is cut short.");
            uint size = System.BitConverter.ToUInt32(data, 0);
            if (size > maxSize)
                throw new InvalidDataException("The archive header is not valid for this edition.");
            // The bit stream begins after the four size bytes.
            var decoder = new LzHuf(data) { bitPos = 32 };
            var output = new byte[size];
            var ring = new byte[N];
            for (int i = 0; i < N - F; i++)
                ring[i] = 0x20;
            // Writing starts at N - F = 4036, just past the preset spaces.
            int r = N - F;
            for (int count = 0; count < size; )
            {
                int c = decoder.DecodeChar();
                if (c < 256)
                {
                    output[count++] = ring[r] = (byte)c;
                    r = (r + 1) & (N - 1);
                    continue;
                }
                // A position p points p + 1 bytes back from r, and the & (N - 1) below wraps a
                // negative value: with r = 10 and p = 20, from = -11 reads ring index 4085.
                int from = r - decoder.DecodePosition() - 1;
                // Symbol c gives a length of c - 253, so 256 copies 3 bytes. A match may read
                // bytes it has just written, and count < size stops it at the end of output.
                for (int k = 0; k < c - 255 + Threshold && count < size; k++)
                {
                    output[count++] = ring[r] = ring[(from + k) & (N - 1)];
                    r = (r + 1) & (N - 1);
                }
            }
            return output;
        }

        private int Bit()
        {
            int index = bitPos >> 3;
            // Bits past the end of input read as 0 instead of throwing.
            int bit = index < input.Length ? (input[index] >> (7 - (bitPos & 7))) & 1 : 0;
            bitPos++;
            return bit;
        }

        private int Bits(int count)
        {
            int value = 0;
            while (count-- > 0)
                value = (value << 1) | Bit();
            return value;
        }

        private int DecodeChar()
        {
            int c = son[R];
            // Bit 0 takes the first child and bit 1 the second, until a leaf node (at least T) is
            // reached.
            while (c < T)
                c = son[c + Bit()];
            c -= T;
            Update(c);
            return c;
        }

        /// <summary>
        /// The upper 6 bits of a position have a static code of 3 to 8 bits; the lower 6 follow.
        /// </summary>
        private int DecodePosition()
        {
            int code = Bits(8), upper = 0, first = 0;
            for (int length = 3; ; length++)
            {
                // A code of length bits covers 256 >> length of the 8-bit patterns. Codes 0..31
                // give upper 0 (3 bits), and 32..79 give 1 to 3 (4 bits). The six lengths cover
                // all 64 values and all 256 patterns, so the loop always returns.
                int span = 256 >> length;
                int values = PositionCodeCounts[length - 3];
                if (code < first + values * span)
                {
                    upper += (code - first) / span;
                    // The code bits left after the prefix, plus length - 2 new bits, form the
                    // lower 6 bits. For code 40, upper is 1, and (40 << 2 | two bits) & 0x3F is 32
                    // plus those two bits.
                    return (upper << 6) | ((code << (length - 2) | Bits(length - 2)) & 0x3F);
                }
                first += values * span;
                upper += values;
            }
        }

        private void Reconstruct()
        {
            // Moves the leaves, in node order, to the front, halving counts and rounding up so
            // that none drops to 0.
            for (int i = 0, j = 0; i < T; i++)
            {
                if (son[i] >= T)
                {
                    freq[j] = (freq[i] + 1) / 2;
                    son[j] = son[i];
                    j++;
                }
            }
            // Each inner node sums the next pair and is inserted where ascending freq order needs
            // it, shifting the later freq and son entries up one.
            for (int i = 0, j = NChar; j < T; i += 2, j++)
            {
                int f = freq[i] + freq[i + 1];
                int k = j - 1;
                while (f < freq[k])
                    k--;
                k++;
                System.Array.Copy(freq, k, freq, k + 1, j - k);
                freq[k] = f;
                System.Array.Copy(son, k, son, k + 1, j - k);
                son[k] = i;
            }
            // Both leaves and inner nodes have moved, so every parent link is rebuilt from son.
            for (int i = 0; i < T; i++)
            {
                int k = son[i];
                parent[k] = i;
                if (k < T)
                    parent[k + 1] = i;
            }
        }

        private void Update(int c)
        {
            // When the root count reaches 0x4000, all counts are halved before this update is
            // applied.
            if (freq[R] == MaxFreq)
                Reconstruct();
            c = parent[c + T];
            do
            {
                // If the raised count now passes the next node's, the node swaps places with the
                // last node l whose count is still lower. Their subtrees and parent links move
                // with them, so freq stays ascending.
                int k = ++freq[c];
                if (k > freq[c + 1])
                {
                    int l = c + 1;
                    while (k > freq[l + 1])
                        l++;
                    freq[c] = freq[l];
                    freq[l] = k;

                    int i = son[c];
                    parent[i] = l;
                    if (i < T)
                        parent[i + 1] = l;
                    int j = son[l];
                    son[l] = i;
                    parent[j] = c;
                    if (j < T)
                        parent[j + 1] = c;
                    son[c] = j;
                    c = l;
                }
                // The walk ends after the root, because parent[R] was set to 0.
                c = parent[c];
            } while (c != 0);
        }
    }
}
