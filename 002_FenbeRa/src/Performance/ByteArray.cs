using System;
using System.Text;

namespace FenbeRa.Performance
{
    /// <summary>
    /// Growable buffer where UsedLength counts the real bytes and MaxLength is the allocated size,
    /// which can be larger.
    /// </summary>
    public partial class ByteArray
    {
        const Int32 CAPACITY_LOWEST_STEP = 1024;

        /// <summary>
        /// Kolik opravdových bajtu je uloženo.
        /// </summary>
        Int32 capacity;
        Int32 lowestAppendSize = CAPACITY_LOWEST_STEP;
        /// <summary>
        /// Pole kde se bajty ukládají.
        /// Délka pole není nejspíš stejná jako hodnota `capacity`
        /// </summary>
        Byte[] array = new Byte[0];


        public ByteArray() { }

        /// <summary>
        /// The given array is used as storage directly, not copied.
        /// </summary>
        public ByteArray(Byte[] array, int usedLength = 0)
        {
            this.array = array;
            capacity = usedLength;
        }

        /// <summary>A new zeroed array of the given length, all of it in use.</summary>
        public ByteArray(int length) : this(new Byte[length], length) { }

        public int LowestAppendSize { get => lowestAppendSize; set => lowestAppendSize = value; }

        public static String ByteArrayToHEXString(Byte[] data, Char? splitter = ' ', Int32 start = 0, Int32 count = 0, Int32 rowSize = 0) {
            // A count of zero means the whole array, and start is reset to 0 as well.
            if (count == 0) { start = 0; count = data.Length; }
            var sb = new StringBuilder();
            var n = 0;
            for (var i = start; i < start + count; i++)
            {
                if (rowSize > 0)
                {
                    // A line break goes before every rowSize-th byte, so with rowSize 16 each line
                    // holds 16 bytes.
                    if (n > 0 && n % rowSize == 0) { sb.AppendLine(); }
                    n++;
                }
				// The splitter also follows the last byte.
				if (splitter.HasValue) { sb.Append(data[i].ToString("x2")).Append(splitter.Value); } else { sb.Append(data[i].ToString("x2")); }
			}
			return sb.ToString();
        }

        /// <summary>
        /// Pole kde se bajty ukládají.
        /// Délka pole není nejspíš stejná jako hodnota `capacity`
        /// Hodnota se mění dynamicky
        /// </summary>
        public Byte[] Array { get => array; set => array = value; }
		/// <summary>
		/// Kolik opravdových bajtu je uloženo.
        /// Jako nastavovat se nemá, protože v nepovolených místech by to mohlo vyvolat AccessViolationException!!!
        /// Při vytvoření je hodnotou 0.
        /// Hodoty se mění dynamicky stejně jako délka v Array (array se vždy musí zvětšit nejdříve).
        /// </summary>
		public int UsedLength { get => capacity; set => capacity = value; }
		/// <summary>
		/// Délka pole, uložené byty nemusí zcela vyplňovat dostupný prostor v poli.
        /// Je to spíše omezení maximální délky pole.
        /// Při vypsání jdou zobrazit všechny byty v poli bez ohledu na velikost `Capacity`.
		/// </summary>
		public Int32 MaxLength { get => array.Length; }
		/// <summary>
		/// Čistí se hodnota `Capacity`, alokace pole se nezmění.
		/// </summary>
		public void Clear()
        {
            capacity = 0;
        }
        public void SetArrayValue(byte value = 0) {
			for (int i = 0; i < array.Length; i++) { array[i] = value; }
        }
        public void IncreaseMaxSize(Int32 dstlen)
        {
            // Growth is at least LowestAppendSize. Example: with 1024 allocated and dstlen 1030,
            // 1024 is added, giving 2048.
            if (dstlen < array.Length) return;
            var bytesToAdd = dstlen - array.Length;
            if (bytesToAdd < LowestAppendSize) { bytesToAdd = LowestAppendSize; }
            var freshArray = new byte[array.Length + bytesToAdd];
            array.CopyTo(freshArray, 0);
            array = freshArray;
        }
        public void Append(byte[] appArr, Int32 appendFrom = 0, Int32 numOfBytesToAppend = 0)
        {
            // Zero means append from appendFrom to the end of appArr.
            if (numOfBytesToAppend == 0) numOfBytesToAppend = appArr.Length - appendFrom;
            if (array.Length < numOfBytesToAppend + capacity)
            {
                IncreaseMaxSize(numOfBytesToAppend + capacity);
            }
            Buffer.BlockCopy(appArr, appendFrom, array, capacity, numOfBytesToAppend);
            capacity += numOfBytesToAppend;
        }

        public void Append(ByteArray ba)
        {
            if (array.Length < ba.UsedLength + capacity)
            {
                IncreaseMaxSize(ba.UsedLength + capacity);
            }
            Buffer.BlockCopy(ba.Array, 0, array, capacity, ba.UsedLength);
            capacity += ba.UsedLength;
        }
        public void Append(Byte b)
        {
            // Always calls IncreaseMaxSize, which grows whenever capacity + 1 is not below the
            // array length, so a buffer that is exactly full takes another LowestAppendSize.
            IncreaseMaxSize(capacity + 1);
            array[capacity] = b;
            capacity++;
        }

        public void AppendZeros(Int32 numOfZeros)
        {
            if (array.Length < numOfZeros + capacity)
            {
                IncreaseMaxSize(numOfZeros + capacity);
            }
            for (int i = 0; i < numOfZeros; i++)
            {
                // Space was reserved above, so this writes past the old UsedLength.
                array[capacity++] = 0;
            }
        }
        public override string ToString()
        {
            return "Data length:" + capacity.ToString() + ", Max length: " + MaxLength.ToString();
        }
        public Byte[] ToArray()
        {
            var freshArray = new Byte[capacity];
            Buffer.BlockCopy(array, 0, freshArray, 0, freshArray.Length);
            return freshArray;
        }
        public void ToArrayNoCreate(ref Byte[] outArray)
        {
            // The caller's array is reused only when its length equals UsedLength; otherwise it is
            // replaced.
            if (outArray == null || outArray.Length != capacity)
            {
                outArray = new Byte[capacity];
            }
            Buffer.BlockCopy(array, 0, outArray, 0, outArray.Length);
        }
    }
}
