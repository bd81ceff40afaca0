/*
 * Turns a stored container into an in-memory file with an FLT1 header and returns a reader over
 * it. The input is a table of named entries with their lengths, followed by their data.
 * RebuildFile pulls the scale ranges, schema, ontology and bucket version out of that data,
 * compresses the ontology and writes a new layout. OpenReader then checks the rebuilt header and
 * the value after it, and returns the reader positioned past them. The label and default scale
 * ranges come from two static tables keyed by file name, which the static constructor fills before
 * any use.
 */
using System;
using System.Collections.Generic;
internal class BinaryDataFile : CacheBase
{
	/// <summary>
	/// Keyed by the fileName given to OpenReader; the three keys are set in the static constructor.
	/// Any other name makes the indexer in OpenReader throw KeyNotFoundException.
	/// </summary>
	static readonly Dictionary<string, string> LabelsByFile = new Dictionary<string, string>();
	static readonly Dictionary<string, string> ScaleRangesByFile = new Dictionary<string, string>();

	public Version FormatVersion { get; }

	/// <summary>
	/// The caller's reader is consumed by RebuildFile, and the returned reader wraps a separate
	/// MemoryStream holding the rebuilt bytes.
	/// </summary>
	public static System.IO.BinaryReader OpenReader(System.IO.BinaryReader reader, string fileName )
	{
		if ( reader == null )
		{
			throw new System.ArgumentNullException( "reader" );
		}

		// Arguments are evaluated left to right, so both table lookups run before RebuildFile
		// reads anything; an unknown fileName fails without advancing the input.
		System.IO.BinaryReader result = new System.IO.BinaryReader( new System.IO.MemoryStream( RebuildFile( reader, LabelsByFile[ fileName ], ScaleRangesByFile[ fileName ] ) ) );
		int headerLength;
		// Moves past the magic, the length and the version string. The Int32 after them is the
		// UInt32 1 that RebuildFile writes, so the check passes for any file rebuilt here.
		ReadHeader( result, out headerLength );
		if ( result.ReadInt32() != 1 )
		{
			throw new System.IO.InvalidDataException( StringDecoder.Decode(new byte[]{1, 83, 72, 82, 48, 99, 67, 66, 121, 90, 87, 70, 107, 97, 87, 53, 110, 73, 71, 57, 117, 98, 72, 107, 103, 99, 51, 86, 119, 99, 71, 57, 121, 100, 72, 77, 103, 90, 88, 104, 104, 89, 51, 82, 115, 101, 83, 66, 118, 98, 109, 85, 103, 90, 71, 70, 48, 89, 88, 78, 118, 100, 88, 74, 106, 90, 83, 66, 119, 90, 88, 73, 103, 82, 107, 120, 85, 76, 103, 61, 61}) );
		}

		return result;
	}

	public string Name { get; private set; }

	public string Label => null;

	/// <summary>
	/// Expects the bytes F, L, T and 1, then an Int32 total length, then a length-prefixed version
	/// string. System.Version parses that string and throws if it is malformed.
	/// </summary>
	public static System.Version ReadHeader( System.IO.BinaryReader reader, out int headerLength )
	{
		if ( reader == null )
		{
			throw new System.ArgumentNullException( "reader" );
		}

		// The non-short-circuit & reads all four bytes even after a mismatch, so the stream always
		// moves four bytes before any throw.
		if ( !( reader.ReadByte() == ( byte )'F' & reader.ReadByte() == ( byte )'L' & reader.ReadByte() == ( byte )'T' & reader.ReadByte() == ( byte )'1' ) )
		{
			throw new System.IO.InvalidDataException( StringDecoder.Decode(new byte[]{1, 83, 71, 86, 104, 90, 71, 86, 121, 73, 71, 108, 122, 73, 71, 53, 118, 100, 67, 66, 104, 98, 105, 66, 71, 84, 70, 81, 103, 90, 109, 108, 115, 90, 81, 61, 61}) );
		}

		headerLength = reader.ReadInt32();
		return new System.Version( reader.ReadString() );
	}

	/// <summary>
	/// Input layout: Int32 count, then count pairs of (string name, Int32 length), then the data
	/// blocks back to back in table order. Entries with other names are read past and ignored.
	/// </summary>
	static byte[] RebuildFile( System.IO.BinaryReader reader, string label, string scaleRanges )
	{
		string bucketVersion = new Version( 1, 0 ).ToString();
		byte[] schema = null;
		byte[] ontology = null;

		int count = reader.ReadInt32();
		System.Tuple<string, long, int>[] entries = new System.Tuple<string, long, int>[ count ];
		long offset = 0;
		for ( int i = 0; i < count; i++ )
		{
			// The string is read before the length because arguments evaluate left to right. The
			// offset is a running sum: lengths 10, 4 and 7 give offsets 0, 10 and 14 from
			// dataStart.
			entries[ i ] = new System.Tuple<string, long, int>( reader.ReadString(), offset, reader.ReadInt32() );
			offset += entries[ i ].Item3;
		}

		// Each entry is reached by seeking to dataStart plus its offset, so the blocks are found
		// by position, not by the order of the reads.
		long dataStart = reader.BaseStream.Position;
		for ( int index = 0; index < count; index++ )
		{
			reader.BaseStream.Position = dataStart + entries[ index ].Item2;
			switch ( entries[ index ].Item1 )
			{
				case "ScaleRanges":
					{
						// Each byte is widened to one char, with no UTF-8 decoding. A ScaleRanges
						// entry replaces the value taken from the table.
						char[] scaleChars = new char[ entries[ index ].Item3 ];
						for ( int j = 0; j < scaleChars.Length; j++ )
						{
							scaleChars[ j ] = ( char )reader.ReadByte();
						}

						scaleRanges = new string( scaleChars );
					}
					break;

				case "CMF.ont":
					{
						ontology = new byte[ entries[ index ].Item3 ];
						reader.Read( ontology, 0, ontology.Length );
						// leaveOpen true keeps buffer usable after the DeflateStream is disposed.
						// Disposal flushes the last compressed block before ToArray copies the
						// bytes out.
						using var buffer = new System.IO.MemoryStream();
						using ( var deflate = new System.IO.Compression.DeflateStream( buffer, System.IO.Compression.CompressionMode.Compress, true ) )
						{
							deflate.Write( ontology, 0, ontology.Length );
						}

						ontology = buffer.ToArray();
					}
					break;

				case "Schema.ont":
					schema = new byte[ entries[ index ].Item3 ];
					reader.Read( schema, 0, schema.Length );
					break;

				case "BucketVersion":
					{
						char[] versionChars = new char[ entries[ index ].Item3 ];
						for ( int k = 0; k < versionChars.Length; k++ )
						{
							versionChars[ k ] = ( char )reader.ReadByte();
						}

						bucketVersion = new string( versionChars );
					}
					break;
			}
		}

		// Schema.ont and CMF.ont must both be present; otherwise schema or ontology is still null
		// and reading its Length below throws.
		Version fileVersion = new System.Version( 1, 3, 2, 0 );
		using var output = new System.IO.MemoryStream();
		using ( var writer = new System.IO.BinaryWriter( output ) )
		{
			output.WriteByte( ( byte )'F' );
			output.WriteByte( ( byte )'L' );
			output.WriteByte( ( byte )'T' );
			output.WriteByte( ( byte )'1' );
			// Offset 4 gets a zero placeholder for the total length, which is patched once
			// everything else has been written.
			long lengthPosition = output.Position;
			writer.Write( ( int )0 );
			writer.Write( fileVersion.ToString() );
			writer.Write( ( System.UInt32 )1 );
			writer.Write( scaleRanges );
			writer.Write( ( System.UInt64 )schema.Length );
			writer.Write( schema );
			writer.Write( ( System.UInt32 )ontology.Length );
			writer.Write( ontology );
			writer.Write( bucketVersion.ToString() );
			writer.Write( label );
			// Every rebuild writes a fresh random 16-byte GUID, so two rebuilds of the same input
			// differ in these bytes.
			writer.Write( System.Guid.NewGuid().ToByteArray() );
			writer.Write( ( uint )0 );
			writer.Write( string.Empty );
			writer.Write( ( System.UInt64 )0 );
			writer.Write( false );
			writer.Write( new byte[ 99 ] );
			writer.Write( 1 );
			// end is the full output length; a 500-byte result stores 500 at offset 4. ToArray
			// returns the whole buffer whatever the stream position is after the rewind.
			int end = ( int )output.Position;
			output.Position = lengthPosition;
			writer.Write( end );
			return output.ToArray();
		}
	}
	
	public ChunkFormat DefaultMode => ChunkFormat.Binary;

	public event System.Action<System.Exception> ErrorOccurred;

	public event System.EventHandler Changed;

	public CacheEntry FindSection(string name)
	{
		return null;
	}
	
	public delegate byte[] BlobLoader(string p0);
	public delegate int KeyComparer(string p0, string p1);
	
	public string[] Keywords => Array.Empty<string>();

	public const int MaxChunkSize = 65536;

	/// <summary>
	/// Fills both tables under the same three file-name keys. The labels come from LabelSet and the
	/// scale-range strings come from StringDecoder.
	/// </summary>
	static BinaryDataFile()
	{
		LabelsByFile[StringDecoder.Decode(new byte[]{1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61})] = LabelSet.FirstLabel();
		LabelsByFile[StringDecoder.Decode(new byte[]{1, 98, 71, 70, 117, 90, 71, 49, 104, 99, 109, 116, 122, 76, 109, 90, 115, 100, 65, 61, 61})] = LabelSet.SecondLabel();
		LabelsByFile[StringDecoder.Decode(new byte[]{1, 100, 109, 86, 117, 100, 87, 86, 116, 89, 88, 66, 122, 76, 109, 90, 115, 100, 65, 61, 61})] = LabelSet.ThirdLabel();
		ScaleRangesByFile[StringDecoder.Decode(new byte[]{1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61})] = StringDecoder.Decode(new byte[]{1, 77, 88, 119, 120, 78, 72, 119, 122, 77, 106, 99, 119, 77, 88, 119, 120, 77, 110, 119, 120, 77, 122, 65, 52, 77, 68, 86, 56, 77, 84, 66, 56, 78, 84, 73, 122, 77, 106, 69, 53, 102, 68, 104, 56, 77, 106, 65, 53, 77, 106, 103, 51, 79, 72, 119, 50, 102, 68, 103, 122, 78, 122, 69, 49, 77, 84, 70, 56, 78, 88, 119, 120, 78, 106, 99, 48, 77, 122, 65, 121, 77, 51, 119, 48, 102, 68, 77, 122, 78, 68, 103, 50, 77, 68, 81, 49, 102, 68, 78, 56, 78, 106, 89, 53, 78, 122, 73, 119, 79, 84, 70, 56, 77, 110, 119, 50, 77, 68, 65, 119, 77, 68, 65, 119, 77, 68, 65, 61});
		ScaleRangesByFile[StringDecoder.Decode(new byte[]{1, 98, 71, 70, 117, 90, 71, 49, 104, 99, 109, 116, 122, 76, 109, 90, 115, 100, 65, 61, 61})] = StringDecoder.Decode(new byte[]{1, 77, 88, 119, 120, 78, 72, 119, 48, 77, 68, 65, 119, 77, 72, 119, 120, 77, 51, 119, 50, 78, 84, 103, 122, 77, 110, 119, 120, 77, 110, 119, 120, 77, 68, 103, 122, 78, 68, 100, 56, 77, 84, 70, 56, 77, 84, 99, 52, 77, 122, 69, 51, 102, 68, 69, 119, 102, 68, 73, 53, 77, 122, 81, 51, 78, 88, 119, 53, 102, 68, 81, 52, 77, 122, 65, 119, 77, 51, 119, 52, 102, 68, 99, 53, 78, 68, 107, 121, 79, 72, 119, 51, 102, 68, 69, 122, 77, 68, 103, 121, 79, 84, 86, 56, 78, 110, 119, 121, 77, 84, 85, 122, 77, 84, 107, 50, 102, 68, 86, 56, 77, 122, 85, 48, 77, 122, 99, 122, 79, 72, 119, 48, 102, 68, 85, 52, 77, 122, 73, 121, 79, 84, 86, 56, 77, 51, 119, 53, 78, 84, 107, 52, 79, 68, 69, 120, 102, 68, 74, 56, 77, 84, 85, 51, 79, 84, 99, 51, 78, 84, 90, 56, 77, 88, 119, 121, 78, 106, 65, 119, 77, 68, 65, 119, 77, 72, 119, 119, 102, 69, 108, 117, 90, 109, 108, 117, 97, 88, 82, 53});
		ScaleRangesByFile[StringDecoder.Decode(new byte[]{1, 100, 109, 86, 117, 100, 87, 86, 116, 89, 88, 66, 122, 76, 109, 90, 115, 100, 65, 61, 61})] = StringDecoder.Decode(new byte[]{1, 77, 88, 119, 120, 77, 110, 119, 49, 78, 122, 103, 122, 78, 84, 86, 56, 77, 84, 70, 56, 77, 84, 69, 49, 78, 84, 65, 120, 79, 88, 119, 120, 77, 72, 119, 48, 78, 106, 73, 121, 79, 68, 107, 51, 102, 68, 104, 56, 79, 84, 73, 48, 78, 84, 73, 122, 77, 88, 119, 51, 102, 68, 69, 52, 78, 68, 103, 53, 79, 68, 107, 52, 102, 68, 86, 56, 77, 84, 103, 48, 79, 84, 73, 120, 78, 84, 86, 56, 78, 72, 119, 120, 79, 68, 81, 53, 78, 68, 81, 120, 77, 110, 119, 122, 102, 68, 77, 50, 79, 84, 99, 53, 77, 106, 77, 122, 102, 68, 74, 56, 77, 106, 107, 49, 79, 68, 77, 120, 77, 68, 81, 52});
	}

	public void Initialize()
	{

	}

	public Dictionary<string, byte[]> Sections { get; private set; }

	public string Description { get; private set; }
}
