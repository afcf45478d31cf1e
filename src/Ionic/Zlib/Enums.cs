namespace Ionic.Zlib
{
    /// <summary>
    /// An enum to specify the direction of transcoding - whether to compress or decompress.
    /// </summary>
    public enum CompressionMode
    {
        /// <summary>
        /// Used to specify that the stream should compress the data.
        /// </summary>
        Compress,

        /// <summary>
        /// Used to specify that the stream should decompress the data.
        /// </summary>
        Decompress
    }

    /// <summary>
    /// Describes how to flush the current deflate operation.
    /// </summary>
    public enum FlushType
    {
        /// <summary>
        ///  No flush at all. 
        /// </summary>
	None = 0,
        /// <summary>
        ///  Closes the current block, but doesn't flush it to
        /// the output. Used internally only in hypothetical
        /// scenarios.  This was supposed to be removed by Zlib, but it is
        /// still in use in some edge cases.
        ///
        /// </summary>
	Partial = 1,
        /// <summary>
        ///  Use this during compression to specify that all
        /// pending output should be flushed to the output buffer and the output
        /// should be aligned on a byte boundary.  You might use this in a
        /// streaming communication scenario, so that the decompressor can get
        /// all input data available so far. When using this with a
        /// ZlibCodec, <c>AvailableBytesIn</c> will be zero after the
        /// call if enough output space has been provided before the
        /// call.  Flushing will degrade compression and so it should be used
        /// only when necessary.
        /// </summary>
	Sync = 2,
        /// <summary>
	///  Use this to flush the input data that has been
        /// provided so far, into the output buffer. The flushing is achieved by setting
        /// the block type to STORED and emitting the length of the block.
        /// So after a flush, some number of bytes are emitted into the output buffer,
        /// corresponding to the uncompressed input. Also the internal data structure for
        /// the Deflater is cleared.  Effectively the behavior is the same as with
        /// FlushType.None, except that a Flush causes all preceding input to be placed
        /// into blocks of type STORED. Therefore, preceding input will not enjoy compression.
        ///
        /// As a result of using Flush() very often, you can get a compressed stream with
        /// smaller "flush areas" that will decompress more quickly, than a compressed
        /// stream with larger flush areas, when decompressing.
        /// </summary>
	Full = 3,
        /// <summary>
        ///  Signals the end of the compression/decompression stream.
        /// </summary>
	Finish = 4
    }


    /// <summary>
    /// The compression level to be used when using a DeflateStream or ZlibStream with CompressionMode.Compress.
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        /// None means that the data will be simply stored, with no change at all.
        /// If you are producing ZIPs for archive purposes, this method is
        /// recommended for data that is already compressed.
        /// </summary>
        None = 0,
        /// <summary>
        ///  Same as None.
        /// </summary>
        Level0 = 0,

        /// <summary>
        /// The fastest but least effective compression.
        /// </summary>
        /// <remarks>
        /// A synonym for Level1.
        /// </remarks>
        BestSpeed = 1,

        /// <summary>
        ///  A synonym for BestSpeed.
        /// </summary>
        Level1 = 1,

        /// <summary>
        ///  A little slower, but better, than level 1.
        /// </summary>
        Level2 = 2,

        /// <summary>
        ///  A little slower, but better, than level 2.
        /// </summary>
        Level3 = 3,


        /// <summary>
        ///  A little slower, but better, than level 3.
        /// </summary>
        Level4 = 4,

        /// <summary>
        /// A little slower than level 4, but with better compression.
        /// </summary>
        Level5 = 5,

        /// <summary>
        /// The default compression level, with a good balance of speed and compression efficiency.
        /// </summary>
        /// <remarks>Being slower, but with better compression than level 5.</remarks>
        Default = 6,
        /// <summary>
        /// A synonym for Default.
        /// </summary>
        Level6 = 6,

        /// <summary>
        ///  Pretty good compression!
        /// </summary>
        Level7 = 7,

        /// <summary>
        ///  Better compression than Level7!
        /// </summary>
        Level8 = 8,

        /// <summary>
        ///  The "best" compression, where best means greatest reduction in size of the input data stream.
        ///  This is also the slowest compression.
        /// </summary>
        Level9 = 9,

        /// <summary>
        /// A synonym for Level9.
        /// </summary>
        BestCompression = 9
    }


    /// <summary>
    /// The kind of deflate processing to use.
    /// </summary>
    internal enum DeflateFlavor
    {
        /// <summary>A flavor for "store" compression, in which no compression is performed. </summary>
        Store,
        /// <summary>A flavor for fast compression. There is a small bit of compression, </summary>
        Fast,
        /// <summary>A flavor for "slow" compression, that provides better levels of compression than the "fast" compression.  </summary>
        Slow
    }

    /// <summary>
    /// An enum that defines the different compression strategies.
    /// </summary>
    public enum CompressionStrategy
    {
        /// <summary>
        /// The default strategy is probably the best for normal data.
        /// </summary>
        Default = 0,

        /// <summary>
        /// The <c>Filtered</c> strategy is intended to be used most effectively with data produced by a
        /// filter or predictor. By this definition, filtered data consists mostly of small
        /// values with a somewhat random distribution.  In this case, the compression algorithm
        /// is tuned to compress them better.  The effect of <c>Filtered</c> is to force more Huffman
        /// coding and less string matching; it is a half-step between <c>Default</c> and <c>HuffmanOnly</c>.
        /// </summary>
	Filtered = 1,

        /// <summary>
        /// Using <c>HuffmanOnly</c> will force the compressor to do Huffman encoding only, with no
        /// string matching.
        /// </summary>
	HuffmanOnly = 2,
    }


    /// <summary>
    /// The three values are distinct and consecutive. Any code that compares or switches on them
    /// depends on the exact numbers, so don't renumber them, and give a new flavor a value outside
    /// 1950–1952.
    /// </summary>
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
