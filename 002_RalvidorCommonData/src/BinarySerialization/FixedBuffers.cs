using System;
using System.Text;
using System.Globalization;

namespace Ralvidor.CommonData.BinarySerialization
{
	/// <summary>
	/// Reads or writes fixed-size strings and values from/into buffer.
	/// </summary>
	public static class FixedBuffers
	{
		#region Writing to the buffers
		/// <summary>
		/// Writes zeros from the given address for the count of bytes.
		/// </summary>
		public static unsafe void NullifyRange( byte* Start, int Length )
		{
			for ( int I = 0; I < Length; I++ )
				Start[I] = 0;
		}

		/// <summary>
		/// Writes space (32) characters from the given address for the count of bytes.
		/// </summary>
		public static unsafe void NullifyEDFRange( byte* Start, int Length )
		{
			for ( int I = 0; I < Length; I++ )
				Start[I] = 32;
		}

		/// <summary>
		/// Writes 0-terminated text to pointer.
		/// </summary>
		public static unsafe void WriteCPPString( byte* Start, string Text, int Length, Encoding encoding = null)
		{
			var b = (encoding ?? Encoding.Default).GetBytes( Text );
			int I;

			// Text longer than the field is cut to Length bytes with no terminating 0; shorter
			// text is padded with 0 bytes to the full length.
			for ( I = 0; I < Math.Min( b.Length, Length ); I++ )
				Start[I] = b[I];

			for ( int J = I; J < Length; J++ )
				Start[J] = 0;
		}

		/// <summary>
		/// Writes space-padded text to pointer.
		/// </summary>
		public static unsafe void WriteEDFString( byte* Start, string Text, int Length )
		{
			var b = Encoding.Default.GetBytes( Text );
			int I;

			int K = b.Length;
			if ( K > Length )
				K = Length;

			for ( I = 0; I < K; I++ )
				Start[I] = b[I];
			
			// Padding is with spaces instead of 0, and text longer than Length is cut to Length
			// bytes.
			if ( K < Length )
				for ( int J = I; J < Length; J++ )
					Start[J] = 32;	// Space
		}

		/// <summary>
		/// Writes the bytes of an integer to pointer, 0-padded.
		/// </summary>
		public static unsafe void WriteCPPChar( byte* Start, int Char, int Length )
		{
			// The bytes of the int are written in machine byte order. A Length below 4 keeps only
			// the first bytes and a larger one pads with 0.
			var bytes = BitConverter.GetBytes(Char);
			int I;

			int K = bytes.Length;
			if ( K > Length )
				K = Length;

			for ( I = 0; I < K; I++ )
				Start[I] = bytes[I];
			
			if ( K < Length )
				for ( int J = I; J < Length; J++ )
					Start[J] = 0;
		}
		#endregion Writing to the buffers

		#region Reading Text

		/// <summary>
		/// Retrieves a 0-terminated text from the location and composes a string.
		/// </summary>
		public static unsafe string ReadCPPString(byte* buffer, int StartIndex, int StopIndex, Encoding encoding = null)
		{
			int I = 0;
			// The scan stops at StopIndex even when no 0 byte is found, so an unterminated field
			// yields all the bytes up to that index.
			while ( StartIndex + I < StopIndex && buffer[StartIndex + I] != 0 )
				I++;
			byte[] b = new byte[I];
			System.Runtime.InteropServices.Marshal.Copy( new IntPtr(buffer + StartIndex), b, 0, I );
			encoding = encoding ?? Encoding.Default;
			return new string(encoding.GetChars(b));
		}

		/// <summary>
		/// Retrieves a 0-terminated text from the location and composes a string.
		/// </summary>
		public static unsafe string ReadCPPString(byte* buffer, Encoding encoding = null)
		{
			int I = 0;
			// There is no bound here: the buffer must contain a 0 byte, or reading runs past its
			// end.
			while ( buffer[I] != 0 )
				I++;
			byte[] b = new byte[I];
			System.Runtime.InteropServices.Marshal.Copy( new IntPtr(buffer), b, 0, I );
			encoding = encoding ?? Encoding.Default;
			return new string(encoding.GetChars(b));
		}
		
		/// <summary>
		/// Retrieves an EDF integer.
		/// </summary>
		public static unsafe bool ReadEDFInt( byte* Start, out int Result, int Length )
		{
			byte[] b = new byte[Length];
			for ( int I = 0; I < Length; I++ )
				b[I] = Start[I];

			// EDF numbers are padded with spaces; TryParse with the default style accepts leading
			// and trailing white space.
			if ( Int32.TryParse( Encoding.Default.GetString( b ), out Result ) )
				return true;
			else
				return false;		// False because cannot convert
		}

		/// <summary>
		/// Retrieves an EDF floating-pointer number.
		/// </summary>
		public static unsafe bool ReadEDFloat( byte* Start, out float Result, int Length )
		{
			byte[] b = new byte[Length];
			for ( int I = 0; I < Length; I++ )
				b[I] = Start[I];

			const NumberStyles Style = NumberStyles.Float;
			// A fixed culture keeps the decimal point as '.', whatever the current locale uses.
			var culture = CultureInfo.CreateSpecificCulture( "en-GB" );	// Since there can be Russian, Ukranian etc. locale with comma
			if ( Single.TryParse( Encoding.Default.GetString( b ), Style, culture, out Result ) )
				return true;
			else
				return false;		// False because cannot convert
		}

		/// <summary>
		/// Retrieves an EDF text sting.
		/// </summary>
		public static unsafe string ReadEDFString( byte* Start, int Length )
		{
			byte[] b = new byte[Length];
			for ( int I = 0; I < Length; I++ )
				b[I] = Start[I];

			return Encoding.Default.GetString( b ).Trim();
		}

		/// <summary>
		/// Retrieves a REC text sting.
		/// </summary>
		public static unsafe string ReadRECString( byte* Start, int Length )
		{
			byte[] b = new byte[Length];
			for ( int I = 0; I < Length; I++ )
			{
				b[I] = Start[I];
				// 0 bytes are turned into spaces so that the final Trim removes 0 padding as well.
				if ( b[I] == 0 )
					b[I] = 32;		// Space
			}
			// REC text is always read with code page 866, unlike the EDF readers, which use
			// Encoding.Default.
			return Encoding.GetEncoding(866).GetString(b).Trim();
		}

		public static unsafe string[] ReadEDFChannelStrings( byte* Start, int Length, int Count )
		{
			// Field J of Count starts at J * Length; the temporary array is reused for each field.
			byte[] b = new byte[Length];
			string[] out_s = new string[Count];
			for ( int J = 0; J < Count; J++ )
			{
				for ( int I = 0; I < Length; I++ )
					b[I] = Start[J * Length + I];

				out_s[J] = Encoding.Default.GetString( b ).Trim();
			}
			return out_s;
		}

		public static unsafe int[] ReadEDFChannelInts( byte* Start, int Length, int Count )
		{
			byte[] b = new byte[Length];
			int[] out_i = new int[Count];
			for ( int J = 0; J < Count; J++ )
			{
				for ( int I = 0; I < Length; I++ )
					b[I] = Start[J * Length + I];

				// A field that cannot be parsed comes out as 0.
				Int32.TryParse( Encoding.Default.GetString( b ), out out_i[J] );
			}
			return out_i;
		}

		#endregion Reading Text
	}

	/// <summary>
	/// Use with classes to set the size of the binary buffer that maps the entire class. Require <see cref="BinaryFieldAttribute"/>.
	/// </summary>
	/// <remarks>
	/// Variable size and sizeof is not available, so we use this value, which is declared for all binary structures 
	/// directly.
	/// </remarks>
	[AttributeUsage( AttributeTargets.Class )]
	public class BinaryLayoutAttribute : Attribute
	{
		public int Size { get; set; }

		public BinaryLayoutAttribute( int size ) { Size = size; }

		public BinaryLayoutAttribute() { Size = 0; }
	};

	/// <summary>
	/// Mark a class member with this attribute to allow it to be serialized in fixed length format. Also use <see cref="BinaryLayoutAttribute"/>.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
	public class BinaryFieldAttribute : Attribute
	{
		public int Offset { get; set; }

		public BinaryFieldAttribute( int offset ) {	Offset = offset; }

		public BinaryFieldAttribute() { Offset = 0; }
	};

	/// <summary>
	/// Apply this attribute to <see cref="String"/> members to serialize as a fixed-length c-style 0-terminating string. You also have to use <see cref="BinaryFieldAttribute"/> attribute.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
	public class BinaryStringAttribute : Attribute
	{
		public int MaxLength { get; set; }

		/// <summary>
		/// If set to true, will read or write as if 0-padded, terminating at the first 0 found, 
		/// skipping (<see cref="LastBytes"/>) bytes at the end of the buffer (for algorigms sensitive to binary end-of-file) .
		/// </summary>
		public bool Nullable { get; set; }

		/// <summary>
		/// Counts the number of trailing bytes in the buffer to leave unused (value to the right of 0-char but within 
		/// <see cref="MaxLength"/>), for algorithms that require certain number of 0 bytes at the end.
		/// </summary>
		/// <remarks>Experimental, may work or not under different conditions.</remarks>
		public byte LastBytes { get; set; }

		public BinaryStringAttribute( int maxLength, bool nullable, byte lastBytes )
		{
			this.MaxLength = maxLength;
			this.Nullable = nullable;
			this.LastBytes = lastBytes;
		}

		public BinaryStringAttribute()
		{
			MaxLength = 0;
			Nullable = false;
			LastBytes = 0;
		}
	};

	/// <summary>
	/// Serializes a fixed length array embedded into the binary format.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
	public class BinaryArrayAttribute : Attribute
	{
		/// <summary>
		/// The count of items in the array.
		/// </summary>
		public int Length { get; set; }

		public BinaryArrayAttribute( int length ) 	{ Length = length; }

		public BinaryArrayAttribute() { Length = 0; }
	};
}
