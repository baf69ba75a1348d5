namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// A factory that creates <see cref="ITaggedData">tagged data</see> instances.
	/// </summary>
	/// <remarks>
	/// <para>Because of the variety of possible representations for tagged data items there
	/// is no automated mechanism for manipulating this data.</para>
	/// </remarks>
	internal interface ITaggedDataFactory
	{
		/// <summary>
		/// Create a new <see cref="ITaggedData">tagged data value</see> using the raw byte data specified.
		/// </summary>
		/// <param name="tag">The tag type of the data to create.</param>
		/// <param name="data">The raw extra data to extract the data from.</param>
		/// <param name="offset">The index of the first byte of the raw data to consider.</param>
		/// <param name="count">The number of bytes of data to consider.</param>
		/// <returns>The new created <see cref="ITaggedData">tagged data</see> object.</returns>
		ITaggedData Create(short tag, byte[] data, int offset, int count);
	}
}
