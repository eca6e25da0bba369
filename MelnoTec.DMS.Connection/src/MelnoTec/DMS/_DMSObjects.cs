/*
 * Frames objects as self-describing binary blocks. Each block starts with a 16-byte header holding
 * an id, a version, the total length, flags and a CRC over the header's first 12 bytes. Subclasses
 * build the raw bytes and provide a static reader. The readers go into a static registry keyed by
 * (id, version) through Register. BlockStreamReader reads a header from a stream, checks the CRC
 * and length, reads the rest of the block and hands the whole block to the registered reader, so a
 * type must be registered before a stream holding it is read. Two small text helpers fill
 * placeholders in header and expression strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using System.Text.Json;
using MelnoTec.Common;


namespace MelnoTec.DMS
{
	/// <summary>
	/// Block whose payload is an object written by DataContractSerializer, placed after an 80-byte
	/// header that also stores a content type name.
	/// </summary>
	internal class DataContractBlockObject: BlockObject
	{
		const uint BlockTypeValue = 0x4458_4D4C;
		const ushort BlockVersionValue = 0x0001;

		/// <summary>
		/// Pack = 1 leaves no padding, so the base header sits in bytes 0–15 and the type name in
		/// bytes 16–79, and the payload always starts at offset 80.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Pack = 1, Size = 16 + 64 )]
		struct DataContractBlockHeader
		{
			// header
			public BlockObject.BlockHeader Header;

			/// <summary>
			/// The type name is held in a fixed field of 64 characters, so the stored text is
			/// bounded by that width.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]		// 64
			public string Type;
		}

		DataContractBlockHeader m_header;
		/// <summary>
		/// The complete block, header included; GetRawBlock returns this array itself.
		/// </summary>
		byte[] m_data;

		/// <summary>
		/// dataObject must not be null, because its runtime type supplies both the fallback content
		/// name and the serializer.
		/// </summary>
		public DataContractBlockObject( string typeName, object dataObject ) : base( BlockTypeValue, BlockVersionValue )
		{
			if( string.IsNullOrEmpty( typeName ) ) { m_header.Type = dataObject.GetType().Name; } else { m_header.Type = typeName; }

			m_header.Header.Id = BlockTypeValue;
			m_header.Header.Version = BlockVersionValue;
			m_header.Header.Flags = 0;

			int hdrSize = Marshal.SizeOf<DataContractBlockHeader>( m_header );

			using( var cstrm = new MemoryStream() )
			{
				var serializer = new System.Runtime.Serialization.DataContractSerializer( dataObject.GetType() );
				serializer.WriteObject( cstrm, dataObject );
				cstrm.Seek( 0, SeekOrigin.Begin );

				// Length counts the 80-byte header plus the serialized bytes; for example, a
				// 120-byte payload gives 200.
				m_header.Header.Length = ( uint )( hdrSize + cstrm.Length );
				// The hash is taken after Length is set because Length lies inside the 12 hashed
				// bytes; the type name and payload are not covered by the CRC.
				CalculateHeaderHash( ref m_header.Header );

				m_data = new byte[ m_header.Header.Length ];

				// The struct is marshalled into unmanaged memory and copied from there, so the
				// fixed binary layout rather than the managed field order lands in the array.
				IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
				Marshal.StructureToPtr( m_header, hdrPtr, false );
				Marshal.Copy( hdrPtr, m_data, 0, hdrSize );
				Marshal.FreeHGlobal( hdrPtr );

				// The serialized bytes fill the array from offset 80 to its end.
				cstrm.Read( m_data, hdrSize, ( int )cstrm.Length );
			}
		}

		/// <summary>
		/// Used by the block reader, which passes the whole block so that GetObject and GetRawBlock
		/// work on the bytes as received.
		/// </summary>
		DataContractBlockObject( DataContractBlockHeader hdr, byte[] data ) : base( BlockTypeValue, BlockVersionValue )
		{
			m_header = hdr;
			m_data = data;
		}

		public string ContentType { get { return m_header.Type; } }

		/// <summary>
		/// T must be a type the serializer can read back from the stored payload; the header bytes
		/// are skipped by starting the stream at offset 80.
		/// </summary>
		public T GetObject<T>() 
		{
			int hdrSize = Marshal.SizeOf( typeof( DataContractBlockHeader ) );

			using( var cstrm = new MemoryStream( m_data, hdrSize, m_data.Length - hdrSize ) )
			{
				var serializer = new System.Runtime.Serialization.DataContractSerializer( typeof( T ) );
				return ( T )serializer.ReadObject( cstrm );
			}
		}

		public override byte[] GetRawBlock()
		{
			return m_data;
		}

		/// <summary>
		/// The callers shown here check the CRC before dispatch, so this method only checks id,
		/// version and exact length.
		/// </summary>
		static BlockObject DataContractBlockReader( byte[] blockData )
		{
			int hdrSize = Marshal.SizeOf( typeof( DataContractBlockHeader ) );
			if( blockData.Length < hdrSize ) { throw new Exception( "Invalid DataContract block object header." ); }

			IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
			Marshal.Copy( blockData, 0, hdrPtr, hdrSize );
			DataContractBlockHeader hdr = ( DataContractBlockHeader )Marshal.PtrToStructure( hdrPtr, typeof( DataContractBlockHeader ) );
			Marshal.FreeHGlobal( hdrPtr );

			if( hdr.Header.Id != BlockTypeValue || hdr.Header.Version != BlockVersionValue ) { throw new Exception( "Invalid DataContract block object." ); }
			// The declared total must equal the array length exactly; a block with trailing bytes
			// is rejected.
			if( hdr.Header.Length != ( ulong )blockData.Length ) { throw new Exception( "Invalid DataContract block object size." ); }

			return new DataContractBlockObject( hdr, blockData );
		}

		public static void Register()
		{
			RegisterBlockHandler( BlockTypeValue, BlockVersionValue, DataContractBlockReader );
		}

		public static void Unregister()
		{
			UnregisterBlockHandler( BlockTypeValue, BlockVersionValue );
		}
	};


	/// <summary>
	/// Block made only of a header followed by zero bytes up to the requested size.
	/// </summary>
	internal class DummyBlockObject: BlockObject
	{
		const uint BlockTypeValue = 0x4455_4D4D;
		const ushort BlockVersionValue = 0x0001;

		readonly uint m_size;

		public DummyBlockObject( uint size ) : base( BlockTypeValue, BlockVersionValue )
		{
			int blockSize = Marshal.SizeOf( typeof( BlockHeader ) );
			// The size never drops below the 16-byte header; a request for 4 gives 16, and a
			// request for 100 gives 16 header bytes and 84 zeros.
			m_size = Math.Max( size, (uint)blockSize );
		}

		public override byte[] GetRawBlock()
		{
			int hdrSize = Marshal.SizeOf( typeof( BlockHeader ) );

			var blockData = new byte[ m_size ];

			var header =new BlockHeader {
				Id = BlockTypeValue,
				Version = BlockVersionValue,
				Flags = 0,
				Length = m_size,
			};

			// Length must be set before hashing, since it is among the bytes the CRC covers.
			CalculateHeaderHash( ref header );

			IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
			Marshal.StructureToPtr( header, hdrPtr, false );
			Marshal.Copy( hdrPtr, blockData, 0, hdrSize );
			Marshal.FreeHGlobal( hdrPtr );

			return blockData;
		}

		static BlockObject DummyBlockReader( byte[] blockData )
		{
			int hdrSize = Marshal.SizeOf( typeof( BlockHeader ) );
			if( blockData.Length < hdrSize ) { throw new Exception( "Invalid Dummy block object header." ); }

			IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
			Marshal.Copy( blockData, 0, hdrPtr, hdrSize );
			BlockHeader hdr = ( BlockHeader )Marshal.PtrToStructure( hdrPtr, typeof( BlockHeader ) );
			Marshal.FreeHGlobal( hdrPtr );

			if( hdr.Id != BlockTypeValue || hdr.Version != BlockVersionValue ) { throw new Exception( "Invalid Dummy block object." ); }
			if( hdr.Length != ( ulong )blockData.Length ) { throw new Exception( "Invalid Dummy block object size." ); }

			// Only the size is kept; the content past the header is not read, because GetRawBlock
			// writes zeros.
			return new DummyBlockObject( hdr.Length );
		}

		public static void Register()
		{
			RegisterBlockHandler( BlockTypeValue, BlockVersionValue, DummyBlockReader );
		}

		public static void Unregister()
		{
			UnregisterBlockHandler( BlockTypeValue, BlockVersionValue );
		}
	};


	/// <summary>
	/// Reads consecutive blocks from a stream and owns the stream unless leaveOpen is true.
	/// </summary>
	internal class BlockStreamReader : IDisposable
	{
		Stream m_stream;
		bool m_leaveOpen;

		public BlockStreamReader( Stream stream, bool leaveOpen = false )
		{
			if( stream == null ) { throw new ArgumentNullException( "stream" ); }
			if( !stream.CanRead ) { throw new ArgumentException( "Stream not readable.", "stream" ); }
			m_stream = stream;
			m_leaveOpen = leaveOpen;
		}

		#region IDisposable Support
		bool disposedValue = false;

		protected virtual void Dispose( bool disposing )
		{
			if( !disposedValue )
			{
				if( disposing )
				{
					if( !m_leaveOpen ) { m_stream.Dispose(); }
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose( true );
		}
		#endregion

		/// <summary>
		/// Returns null at a clean end of stream, when no header byte was read, and throws when the
		/// stream ends inside a header or a block body.
		/// </summary>
		public BlockObject ReadNextObject()
		{
			// read block-header
			int hdrSize = Marshal.SizeOf( typeof( BlockObject.BlockHeader ) );
			var hdr = new byte[ hdrSize ];
			int rem = hdrSize;
			int pos = 0;
			int b = 0;
			// A Read call may return fewer bytes than asked for, so the loop repeats until all 16
			// header bytes have arrived or the stream reports its end.
			while( ( rem > 0 ) && ( b = m_stream.Read( hdr, pos, rem ) ) > 0 ) { pos += b; rem -= b; }
			if( b == 0 ) { if( ( rem > 0 ) && ( pos != 0 ) ) { throw new Exception( "Stream incomplete." ); } else { return null; } }

			// copy header to structure
			IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
			Marshal.Copy( hdr, 0, hdrPtr, hdrSize );
			BlockObject.BlockHeader bHdr = ( BlockObject.BlockHeader )Marshal.PtrToStructure( hdrPtr, typeof( BlockObject.BlockHeader ) );
			Marshal.FreeHGlobal( hdrPtr );

			// validate header
			if( CRC32.Compute( hdr.Take( hdrSize - 4 ).ToArray() ) != bHdr.Crc32 ) { throw new Exception( "Invalid block header." ); }

			// The length must at least cover the header and must fit an int, because the value is
			// cast to int for the array size.
			if( bHdr.Length < ( uint )hdrSize || bHdr.Length > int.MaxValue ) { throw new Exception( "Invalid block header." ); }

			// read block data (buffer grows with the data actually received)
			int total = ( int )bHdr.Length;
			// The buffer starts at most one network buffer past the header, so a forged large
			// Length does not allocate the full size before any data has arrived.
			var block = new byte[ Math.Min( total, hdrSize + Globals.NetworkBufferSize ) ];
			hdr.CopyTo( block, 0 );

			pos = hdrSize;
			while( pos < total )
			{
				// When full, the buffer doubles and is capped at the total; with a 1000-byte start
				// and a 3500-byte block it grows to 2000 and then 3500. The long cast keeps the
				// doubling from overflowing near int.MaxValue.
				if( pos == block.Length ) { Array.Resize( ref block, ( int )Math.Min( total, ( long )block.Length * 2 ) ); }
				b = m_stream.Read( block, pos, block.Length - pos );
				if( b == 0 ) { throw new Exception( "Stream incomplete." ); }
				pos += b;
			}

			// The reader receives the whole block, header included, and does its own id, version
			// and length checks.
			return BlockObject.ReadBlock( bHdr.Id, bHdr.Version, block );
		}

		/// <summary>
		/// Same steps as ReadNextObject, with each read awaited.
		/// </summary>
		public async Task<BlockObject> ReadNextObjectAsync()
		{
			// read block-header
			int hdrSize = Marshal.SizeOf( typeof( BlockObject.BlockHeader ) );
			var hdr = new byte[ hdrSize ];
			int rem = hdrSize;
			int pos = 0;
			int b = 0;
			while( ( rem > 0 ) && ( b = await m_stream.ReadAsync( hdr, pos, rem ) ) > 0 ) { pos += b; rem -= b; }
			if( b == 0 ) { if( ( rem > 0 ) && ( pos != 0 ) ) { throw new Exception( "Stream incomplete." ); } else { return null; } }

			// copy header to structure
			IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
			Marshal.Copy( hdr, 0, hdrPtr, hdrSize );
			BlockObject.BlockHeader bHdr = ( BlockObject.BlockHeader )Marshal.PtrToStructure( hdrPtr, typeof( BlockObject.BlockHeader ) );
			Marshal.FreeHGlobal( hdrPtr );

			// validate header
			if( CRC32.Compute( hdr.Take( hdrSize - 4 ).ToArray() ) != bHdr.Crc32 ) { throw new Exception( "Invalid block header." ); }

			if( bHdr.Length < ( uint )hdrSize || bHdr.Length > int.MaxValue ) { throw new Exception( "Invalid block header." ); }

			// read block data (buffer grows with the data actually received)
			int total = ( int )bHdr.Length;
			var block = new byte[ Math.Min( total, hdrSize + Globals.NetworkBufferSize ) ];
			hdr.CopyTo( block, 0 );

			pos = hdrSize;
			while( pos < total )
			{
				if( pos == block.Length ) { Array.Resize( ref block, ( int )Math.Min( total, ( long )block.Length * 2 ) ); }
				b = await m_stream.ReadAsync( block, pos, block.Length - pos );
				if( b == 0 ) { throw new Exception( "Stream incomplete." ); }
				pos += b;
			}

			return BlockObject.ReadBlock( bHdr.Id, bHdr.Version, block );
		}
	};


	internal abstract class BlockObject
	{
		/// <summary>
		/// Pack = 1 gives offsets 0, 4, 6, 10 and 12, so the CRC fills the last 4 bytes and the
		/// first 12 are what it covers.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Pack = 1, Size = 16 )]
		internal struct BlockHeader
		{
			// id
			[MarshalAs( UnmanagedType.I4 )]
			public uint Id;

			// block version
			[MarshalAs( UnmanagedType.I2 )]
			public ushort Version;

			// total block size INCLUDING header
			[MarshalAs( UnmanagedType.I4 )]
			public uint Length;

			// flags
			[MarshalAs( UnmanagedType.I2 )]
			public ushort Flags;

			// crc32	(header only, excluding filler)
			[MarshalAs( UnmanagedType.I4 )]
			public uint Crc32;
		}

		uint m_type;
		ushort m_version;

		public uint BlockType => m_type;
		public uint BlockVersion => m_version;

		protected BlockObject( uint type, ushort version )
		{
			m_type = type;
			m_version = version;
		}

		public abstract byte[] GetRawBlock();

		/// <summary>
		/// Writes the CRC of the marshalled first 12 bytes into hdr, leaving the other fields as
		/// they were; callers fill every other field first.
		/// </summary>
		protected void CalculateHeaderHash( ref BlockHeader hdr )
		{
			int hdrSize = Marshal.SizeOf( typeof( BlockHeader ) );

			var buffer = new byte[ hdrSize ];

			IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
			Marshal.StructureToPtr( hdr, hdrPtr, false );
			Marshal.Copy( hdrPtr, buffer, 0, hdrSize );
			Marshal.FreeHGlobal( hdrPtr );

			hdr.Crc32 = CRC32.Compute( buffer.Take( hdrSize - 4 ).ToArray() );
		}

		public delegate BlockObject BlockReader( byte[] blockData );

		/// <summary>
		/// Shared by all block types; a later registration for the same id and version replaces the
		/// earlier handler.
		/// </summary>
		static Dictionary<Tuple<uint, ushort>, BlockReader> m_handlers = new Dictionary<Tuple<uint, ushort>, BlockReader>();

		/// <summary>
		/// Verifies the header CRC of an in-memory block, then dispatches by the id and version
		/// found in that header.
		/// </summary>
		public static BlockObject ReadBlock( byte[] blockData )
		{
			int hdrSize = Marshal.SizeOf( typeof( BlockHeader ) );

			IntPtr hdrPtr = Marshal.AllocHGlobal( hdrSize );
			Marshal.Copy( blockData, 0, hdrPtr, hdrSize );
			var hdr = ( BlockHeader )Marshal.PtrToStructure( hdrPtr, typeof( BlockHeader ) );
			Marshal.FreeHGlobal( hdrPtr );

			if( CRC32.Compute( blockData.Take( hdrSize - 4 ).ToArray() ) != hdr.Crc32 ) { throw new Exception( "Invalid block header." ); }

			return ReadBlock( hdr.Id, hdr.Version, blockData );
		}

		/// <summary>
		/// Throws when no handler is registered; the block is passed to the handler as it is.
		/// </summary>
		public static BlockObject ReadBlock( uint type, ushort version, byte[] blockData )
		{
			if( !m_handlers.ContainsKey( new Tuple<uint, ushort>( type, version ) ) ) { throw new Exception( $"No handler for block type {type:X8} version {version}." ); }
			return m_handlers[ new Tuple<uint, ushort>( type, version ) ].Invoke( blockData );
		}

		public static void RegisterBlockHandler( uint type, ushort version, BlockReader handler )
		{
			m_handlers[ new Tuple<uint, ushort>( type, version ) ] = handler;
		}

		public static void UnregisterBlockHandler( uint type, ushort version )
		{
			m_handlers.Remove( new Tuple<uint, ushort>( type, version ) );
		}
	};


	/// <summary>
	/// Pairs a placeholder, written in braces, with a heading: headers get the heading, and each
	/// line gets a value chosen by the subclass.
	/// </summary>
	internal abstract class FormatHelper
	{
		protected string heading;
		protected string formatName;

		public FormatHelper( string formatName, string heading )
		{
			this.heading = heading;
			// Stored with its braces, so a name of "no" matches "{no}" in the text.
			this.formatName = "{" + formatName + "}";
		}

		public abstract string ReplaceValue( object o, string line );

		public string ReplaceHeader( string header )
		{
			return header.Replace( formatName, heading );
		}
	}


	internal class CounterFormatHelper : FormatHelper
	{
		int counter;

		public CounterFormatHelper( string formatName, string heading ) : base( formatName, heading ) { counter = 0; }

		/// <summary>
		/// The object argument is not used; the counter rises before use, so the first line gets 1
		/// and the next gets 2.
		/// </summary>
		public override string ReplaceValue( object o, string line )
		{
			counter++;
			return line.Replace( formatName, counter.ToString() );
		}
	}


	internal static class ExpressionHelper
	{
		/// <summary>
		/// Replaces %name% markers with values from each dictionary, joined by ";", and turns "%%"
		/// into "%". It returns null for an unclosed marker, or for a missing name unless
		/// ignoreMissings or missingToEmpty is set.
		/// </summary>
		public static string ReplaceValuesPercent( string expression, List<Dictionary<string, string>> arguments, bool ignoreMissings = false, bool missingToEmpty = false )
		{
			if( !expression.Contains( "%" ) ) { return expression; }
			var parameters = new HashSet<string>();
			// -2 means that no marker is open; otherwise the value is the index of the opening
			// '%'.
			int markpos = -2;
			for( int i = 0; i < expression.Length; i++ )
			{
				if( expression[ i ] == '%' )
				{
					if( markpos == -2 ) { markpos = i; continue; }
					// A '%' right after the opening one is the "%%" escape, so no empty name is
					// collected.
					if( markpos == i - 1 ) { markpos = -2; continue; }
					parameters.Add( expression.Substring( markpos + 1, i - 1 - markpos ) );
					markpos = -2;
				}
			}
			// An odd '%' left open at the end makes the whole expression invalid.
			if( markpos != -2 ) { return null; }
			foreach( var p in parameters )
			{
				var values = new List<string>();
				foreach( var arg in arguments )
				{
					if( arg.ContainsKey( p ) ) { values.Add( arg[ p ] ); continue; }
					if( missingToEmpty ) { values.Add( "" ); continue; }
					if( !ignoreMissings ) { return null; }
				}
				// When ignoreMissings leaves no values, the marker stays in the text. For
				// "a%x%b%%" with dictionaries giving x as 1 and as 2, the result is "a1;2b%".
				if( values.Count > 0 ) { expression = expression.Replace( "%" + p + "%", string.Join( ";", values ) ); }
			}
			// This runs after substitution, so "%%" inside inserted values is reduced too.
			expression = expression.Replace( "%%", "%" );
			return expression;
		}

		/// <summary>
		/// With a single dictionary, each marker gets at most one value, so no ";" is inserted.
		/// </summary>
		public static string ReplaceValuesPercent( this string expression, Dictionary<string, string> arguments, bool ignoreMissings = false, bool missingToEmpty = false )
		{
			return ReplaceValuesPercent( expression, new List<Dictionary<string, string>>{ arguments }, ignoreMissings, missingToEmpty );
		}
	}
}
