/*
 * Tests the binary serializer extension methods on streams. Attributed classes are written at
 * fixed byte offsets inside a declared size, and sequential structs are copied as raw bytes. The
 * file also tests the FixedBuffers helpers for space-padded EDF fields and zero-terminated
 * strings, and the XML serializer and clone services. Trickle stands in for a stream that returns
 * short reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Ralvidor.CommonData.BinarySerialization;
using Ralvidor.CommonData.XmlSerialization;
using Xunit;

namespace CommonData.Tests
{
	/// <summary>
	/// An 8-byte layout: an int at 0 and a float at 4. A property is laid out the same way as a
	/// field.
	/// </summary>
	[BinaryLayout(8)]
	public class Stamp
	{
		[BinaryField(0)] public int Tick;
		[BinaryField(4)] public float Gain { get; set; }
	}

	/// <summary>
	/// The fields tile all 48 bytes with no gaps: short 0-2, name 2-8, three ints 8-20, a Stamp
	/// 20-28, two Stamps 28-44, and code 44-48.
	/// </summary>
	[BinaryLayout(48)]
	public class Record
	{
		[BinaryField(0)] public short Version;
		/// <summary>
		/// The two strings differ in the second attribute argument. When both are left unset, the
		/// tests expect Name to read back as "" and Code as null.
		/// </summary>
		[BinaryField(2), BinaryString(6, false, 0)] public string Name;
		[BinaryField(8), BinaryArray(3)] public int[] Levels;
		[BinaryField(20)] public Stamp First = new Stamp();
		[BinaryField(28), BinaryArray(2)] public Stamp[] More;
		[BinaryField(44), BinaryString(4, true, 0)] public string Code;
	}

	/// <summary>
	/// Pack = 1 removes padding, so the struct takes 1 + 4 + 8 = 13 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Header
	{
		public byte Kind;
		public int Length;
		public double Rate;
	}

	/// <summary>
	/// An int at offset 2 needs bytes up to 6, which exceeds the 4-byte layout.
	/// </summary>
	[BinaryLayout(4)] public class TooSmall { [BinaryField(2)] public int Value; }
	[BinaryLayout(8)] public class NoStringLength { [BinaryField(0)] public string Text; }
	public class NoLayout { [BinaryField(0)] public int Value; }

	public class Note { public string Text; public int[] Marks; }

	// A stream that hands out at most five bytes per read, as network streams may.
	class Trickle : MemoryStream
	{
		public Trickle(byte[] data) : base(data) { }
		/// <summary>
		/// Readers must keep reading until a record is full, because each call yields at most 5
		/// bytes.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 5)); }
	}

	public class SerializationTests
	{
		[Fact]
		public void BinarySerializer_RecordAndStructRoundTripThroughStream()
		{
			var rec = new Record { Version = 3, Name = "Fp1", Levels = new[] { 1, -2, 3 },
				First = new Stamp { Tick = 7, Gain = 0.5f }, More = new[] { new Stamp { Tick = 8 }, new Stamp { Tick = 9, Gain = 2 } }, Code = "AB" };
			var ms = new MemoryStream();
			ms.WriteClass(rec, Encoding.ASCII);
			ms.WriteStruct(new Header { Kind = 2, Length = 1000, Rate = 250.5 });
			byte[] bytes = ms.ToArray();
			Assert.Equal(48 + 13, bytes.Length);
			Assert.Equal(3, BitConverter.ToInt16(bytes, 0));
			// A short name is padded with zero bytes to the field's 6 bytes.
			Assert.Equal("Fp1\0\0\0", Encoding.ASCII.GetString(bytes, 2, 6));
			// Levels starts at 8, so the second element is at 12.
			Assert.Equal(-2, BitConverter.ToInt32(bytes, 12));
			// More starts at 28, so the second Stamp and its Tick are at 36.
			Assert.Equal(9, BitConverter.ToInt32(bytes, 36));

			ms.Position = 0;
			Record back = ms.ReadClass<Record>(Encoding.ASCII);
			Header h = ms.ReadStruct<Header>();
			Assert.Equal(3, back.Version);
			Assert.Equal("Fp1", back.Name);
			Assert.Equal(new[] { 1, -2, 3 }, back.Levels);
			Assert.Equal(0.5f, back.First.Gain);
			Assert.Equal(2f, back.More[1].Gain);
			Assert.Equal("AB", back.Code);
			Assert.Equal(1000, h.Length);
			Assert.Equal(250.5, h.Rate);

			// Records and structures arrive whole from a stream that returns them in parts.
			var parts = new Trickle(bytes.Take(48).Concat(bytes).ToArray());
			// The stream holds the first Record, then the full output, which is a Record followed
			// by a Header. So two Records come out and a Header follows.
			Assert.Equal(new[] { "Fp1", "Fp1" }, parts.ReadClasses<Record>(2, Encoding.ASCII).Select(r => r.Name));
			Assert.Equal(250.5, parts.ReadStruct<Header>().Rate);
		}

		[Fact]
		public void BinarySerializer_StringFieldsFillTruncateOrStayEmpty()
		{
			var ms = new MemoryStream();
			// "Sixchr" fills all 6 bytes with no terminator and still reads back. "TOOLONG" is cut
			// to 4. A one-element Levels array is zero-filled to 3.
			ms.WriteClass(new Record { Name = "Sixchr", Code = "TOOLONG", Levels = new[] { 5 }, More = new Stamp[0] }, Encoding.ASCII);
			ms.Position = 0;
			Record back = ms.ReadClass<Record>(Encoding.ASCII);
			Assert.Equal("Sixchr", back.Name);
			Assert.Equal("TOOL", back.Code);
			Assert.Equal(new[] { 5, 0, 0 }, back.Levels);

			ms = new MemoryStream();
			ms.WriteClass(new Record { Levels = new int[0], More = new Stamp[0] }, Encoding.ASCII);
			ms.Position = 0;
			back = ms.ReadClass<Record>(Encoding.ASCII);
			Assert.Equal("", back.Name);
			Assert.Null(back.Code);

			// A null array, nested record or array entry is written as missing: its bytes stay zero.
			ms = new MemoryStream();
			ms.WriteClass(new Record { Name = "Fp1", First = null, More = new[] { null, new Stamp { Tick = 9 } } }, Encoding.ASCII);
			ms.Position = 0;
			back = ms.ReadClass<Record>(Encoding.ASCII);
			Assert.Equal(new[] { 0, 0, 0 }, back.Levels);
			Assert.Equal(0, back.First.Tick);
			Assert.Equal(new[] { 0, 9 }, back.More.Select(m => m.Tick));
			Assert.Equal("Fp1", back.Name);

			// A multi-byte encoding writes only the characters whose bytes fit the field.
			ms = new MemoryStream();
			// In UTF-8 each "Ж" takes 2 bytes, so the 4-byte Code field holds two of them.
			ms.WriteClass(new Record { Name = "Ж", Code = "ЖЖЖ", Levels = new int[0], More = new Stamp[0] }, Encoding.UTF8);
			ms.Position = 0;
			back = ms.ReadClass<Record>(Encoding.UTF8);
			Assert.Equal("ЖЖ", back.Code);
		}

		[Fact]
		public void BinarySerializer_RejectsBadLayoutsAndShortStreams()
		{
			var ms = new MemoryStream(new byte[10]);
			// Each bad layout is rejected with an error naming its cause: the missing layout
			// attribute, the size 4, or the missing string attribute.
			Assert.Contains("LayoutAttribute", Assert.Throws<Exception>(() => ms.ReadClass<NoLayout>()).Message);
			Assert.Contains("4", Assert.Throws<Exception>(() => ms.ReadClass<TooSmall>()).Message);
			Assert.Contains("StringAttribute", Assert.Throws<Exception>(() => new MemoryStream().WriteClass(new NoStringLength())).Message);
			// Each stream here is one record short: 47 bytes against 48, 12 against 13, and 20
			// against the 26 needed for two Headers.
			Assert.Throws<Exception>(() => new MemoryStream(new byte[47]).ReadClass<Record>());
			Assert.Throws<Exception>(() => new MemoryStream(new byte[12]).ReadStruct<Header>());
			Assert.Throws<Exception>(() => new MemoryStream(new byte[20]).ReadStructs<Header>(2));
		}

		[Fact]
		public unsafe void FixedBuffers_EdfFieldsAreSpacePaddedAndCStringsCut()
		{
			byte[] buf = new byte[24];
			fixed (byte* p = buf)
			{
				// EDF fields are left-aligned and padded with spaces to their width.
				FixedBuffers.WriteEDFString(p, "12", 8);
				FixedBuffers.WriteEDFString(p + 8, "-3.25", 8);
				Assert.Equal("12      -3.25   ", Encoding.ASCII.GetString(buf, 0, 16));
				Assert.True(FixedBuffers.ReadEDFInt(p, out int i, 8));
				Assert.Equal(12, i);
				Assert.True(FixedBuffers.ReadEDFloat(p + 8, out float f, 8));
				Assert.Equal(-3.25f, f);
				Assert.False(FixedBuffers.ReadEDFInt(p + 8, out i, 8));
				// A field that is not an int reads as 0 in the channel list.
				Assert.Equal(new[] { 12, 0 }, FixedBuffers.ReadEDFChannelInts(p, 8, 2));
				Assert.Equal(new[] { "12", "-3.25" }, FixedBuffers.ReadEDFChannelStrings(p, 8, 2));

				// "Electrode" is cut to the 8-byte width with no room for a zero byte. The bounded
				// read then returns all eight characters.
				FixedBuffers.WriteCPPString(p + 16, "Electrode", 8);
				Assert.Equal("Electrod", FixedBuffers.ReadCPPString(p, 16, 24));
				FixedBuffers.WriteCPPString(p + 16, "Ref", 8);
				Assert.Equal("Ref", FixedBuffers.ReadCPPString(p + 16));
				// Writing "Ref" clears the last byte, which held 'd', so the rest of the field is
				// zero-filled.
				Assert.Equal(0, buf[23]);
			}
		}

		[Fact]
		public void XmlServices_RoundTripCloneDeeplyAndFailCleanly()
		{
			var note = new Note { Text = "Cz <ref>", Marks = new[] { 1, 2 } };
			// The angle brackets in Text survive the round trip through XML escaping.
			Assert.True(XmlSerializerService.TryDeserialize(note.SerializeObject(), out Note back));
			Assert.Equal("Cz <ref>", back.Text);

			Assert.True(CloneService.Clone(note, out Note copy));
			copy.Marks[0] = 9;
			// Changing the clone's array leaves the original unchanged, so the copy is deep.
			Assert.Equal(1, note.Marks[0]);

			Assert.False(XmlSerializerService.TryDeserialize("<Note><Text>", out back));
			Assert.Null(back);
			// A two-dimensional array cannot go through the XML serializer, so Clone fails and
			// outputs null.
			Assert.False(CloneService.Clone(new Stamp[,] { { null } }, out Stamp[,] none));
			Assert.Null(none);
		}
	}
}
