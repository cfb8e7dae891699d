/*
 * Tests building and decoding packets of the Smart, Nonin, flow and BLE Nonin formats, as well as
 * electrode bit arrays, referent modes, info channel arrays and pulse datagrams. Received frames
 * are built by hand, with SmartFrame for Smart and PulseDatagram for pulse data, so each test
 * controls the bytes at every offset the packet classes read. Sent packets are checked the other
 * way round: a command or operation object is built and its Contents or GetBytes output is
 * compared byte by byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvidor.CommonData;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Format.Nonin;
using Ralvidor.Essentials.Smart;
using Flow = Ralvidor.Essentials.Flow;
using Nonin = Ralvidor.Essentials.Nonin;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// Packet decoding of the Smart, Nonin and flow protocols, the electrode bit arrays and the info
	/// channel.
	/// </summary>
	public class EssentialsTests
	{
		// A received Smart frame: 0xA5, type, address, count, checksum, data, 0x5A.
		static byte[] SmartFrame(SmartConst.PacketType type, params byte[] data)
		{
			// The checksum is the low byte of type plus address 1 plus count; for a frame with 2
			// data bytes it is type + 3.
			var f = new List<byte> { 0xA5, (byte)type, 1, (byte)data.Length, (byte)(((byte)type + 1 + data.Length) & 0xFF) };
			f.AddRange(data);
			f.Add(0x5A);
			return f.ToArray();
		}

		[Fact]
		public void SmartCommandFrame_HasChecksumAndDelimiters_AndConfirmReadsCommandAndStatus()
		{
			var cmd = new PacketCommand(SmartConst.DeviceCommand.WRITE_REFERENTS, new byte[] { 7, 8 });
			byte[] c = cmd.Contents;
			// A sent command uses address 0 and the same checksum rule over command, address and
			// count.
			Assert.Equal(new byte[] { 0xA5, (byte)SmartConst.DeviceCommand.WRITE_REFERENTS, 0, 2 }, c.Take(4).ToArray());
			Assert.Equal((byte)((c[1] + c[2] + c[3]) & 0xFF), c[4]);
			Assert.Equal(new byte[] { 7, 8, 0x5A }, c.Skip(5).ToArray());
			Assert.Equal(c.Length, cmd.ContentsLength);

			// The two data bytes of a confirmation are the confirmed command and its status.
			var confirm = new PacketConfirm(SmartFrame(SmartConst.PacketType.Confirm, (byte)SmartConst.DeviceCommand.WRITE_REFERENTS, (byte)SmartConst.ConfirmStatus.BUSY));
			Assert.Equal(SmartConst.DeviceCommand.WRITE_REFERENTS, confirm.Command);
			Assert.Equal(SmartConst.ConfirmStatus.BUSY, confirm.Status);
			// The core tests the type code of queued packets, and a confirmation read as CONFIRM.
			Assert.Equal((int)SmartConst.PacketType.CONFIRM, confirm.GetPacketTypeCode());
		}

		[Fact]
		public void SmartSignals_ServiceWordsLittleEndian_SamplesLeftAligned24Bit()
		{
			var data = new List<byte>();
			data.AddRange(BitConverter.GetBytes(0x12345678));
			data.AddRange(new byte[12]);
			data.AddRange(new byte[] { 0xFF, 0xFF, 0xFE, 0x00, 0x01, 0x00 }); // -2, then 256
			var p = new PacketSignals(SmartFrame(SmartConst.PacketType.SIGNAL_D1X2, data.ToArray()));
			// Service words are little-endian 32-bit values. Samples are 3 big-endian bytes placed
			// in the top of an int, so shifting right by 8 recovers the signed value: FF FF FE
			// gives 0xFFFFFE00, which shifts to -2.
			Assert.Equal(0x12345678, p.GetServiceData(0));
			Assert.Equal(-2, p.GetSignalData(0) >> 8);
			Assert.Equal(256, p.GetSignalData(1) >> 8);
			// A sample index past the data reads as 0.
			Assert.Equal(0, p.GetSignalData(2));

			// D2X2 frames carry a fifth service word, the packet counter, before the samples.
			data.InsertRange(16, BitConverter.GetBytes(99));
			// Inserting the counter at byte 16 moves the samples by 4 bytes, and they still decode
			// the same.
			var p2 = new PacketSignals(SmartFrame(SmartConst.PacketType.SIGNAL_D2X2, data.ToArray()));
			Assert.Equal(99, p2.GetServiceData(4));
			Assert.Equal(-2, p2.GetSignalData(0) >> 8);
			Assert.True(SmartConst.IsSignalPacket(SmartConst.PacketType.SIGNAL_D2X2));
			Assert.False(SmartConst.IsSignalPacket(SmartConst.PacketType.Event));
		}

		[Fact]
		public void SmartInfoAndEvent_FieldsAtTheirOffsets_ShortFrameLeavesArraysNull()
		{
			// The frame is just long enough to reach the second ADS gain byte. Byte 0 is the
			// sub-type, the ID is at 1, the version and sub-version are at 3 and 4, and the serial
			// starts at 7.
			var d = new byte[PacketInfoEx.ADSGainsOffset + 2];
			d[0] = (byte)SmartConst.InfoType.IDS;
			d[1] = 98; d[2] = 0;
			d[3] = 4; d[4] = 2;
			BitConverter.GetBytes(123456u).CopyTo(d, 7);
			// Battery is at 12, SD state at 13 and free clusters at 20.
			d[12] = 55;
			d[13] = (byte)SDCardState.Record;
			BitConverter.GetBytes(-1).CopyTo(d, 20);
			d[37] = 12;
			d[PacketInfoEx.RefBytesOffset] = 0x81;
			d[PacketInfoEx.ADSGainsOffset + 1] = 6;
			var info = new PacketInfoEx(SmartFrame(SmartConst.PacketType.Info, d));
			Assert.Equal((int)SmartConst.InfoType.IDS, info.GetPacketSubTypeCode());
			Assert.Equal(98, info.DeviceID);
			Assert.Equal(4, info.ProgramVersion);
			Assert.Equal(2, info.ProgramSubVersion);
			Assert.Equal(123456u, info.DeviceSerialNumber);
			Assert.Equal(55, info.BatteryPercents);
			Assert.Equal(SDCardState.RECORDING, info.SDState);
			Assert.Equal(-1, info.FreeClusters);
			// The value at byte 37 is returned for 500, while 1000 gives 0 here.
			Assert.Equal(12, info.GetBytesPerSample(500));
			Assert.Equal(0, info.GetBytesPerSample(1000));
			Assert.Equal(0x81, info.RefBytes[0]);
			Assert.Equal(new byte[] { 0, 6 }, info.ADSGains);
			// A three-byte info frame ends before the reference bytes, so RefBytes stays null.
			Assert.Null(new PacketInfoEx(SmartFrame(SmartConst.PacketType.Info, 1, 98, 0)).RefBytes);

			var e = new byte[16];
			e[0] = (byte)SmartConst.EventType.BatteryUsage;
			// Main and stimulator battery are at 2 and 3 and the stimulator state is at 4. Bytes 6
			// and 7 set to 1 make UdpateMode true, and the record length is a 32-bit value at 8.
			e[2] = 40; e[3] = 70; e[4] = (byte)StimulatorState.B; e[6] = 1; e[7] = 1;
			BitConverter.GetBytes(300).CopyTo(e, 8);
			var ev = new PacketEvent(SmartFrame(SmartConst.PacketType.Event, e));
			Assert.Equal(SmartConst.EventType.BatteryUsage, ev.EventType);
			Assert.Equal(40, ev.BatteryPercents);
			Assert.Equal(70, ev.StimBatteryPercents);
			Assert.Equal(StimulatorState.B, ev.StimState);
			Assert.True(ev.UdpateMode);
			Assert.Equal(300, ev.RecordLengthSeconds);
		}

		[Fact]
		public void SmartProtocolModes_FromVersionAndEnumeratedName()
		{
			// The mapping does not follow version order: 92, 98 and 97 give V1, V2 and V3.
			Assert.Equal(ProtocolMode.NetworkV1, SmartConst.GetProtocolModeForVersion(92));
			Assert.Equal(ProtocolMode.NetworkV3, SmartConst.GetProtocolModeForVersion(97));
			Assert.Equal(ProtocolMode.NetworkV2, SmartConst.GetProtocolModeForVersion(98));
			// A Smart device with this enumerated name operates as SmartBCI. Another name gives
			// Unknown, and another protocol class gives NOTHING.
			Assert.Equal(ProtocolMode.OPERATE_SMART_BCI, SmartConst.GetProtocolModeForCommonSmartDevice(Ralvidor.Hardware.ProtocolClassID.Smart, "sbci 0012|00:11"));
			Assert.Equal(ProtocolMode.Unknown, SmartConst.GetProtocolModeForCommonSmartDevice(Ralvidor.Hardware.ProtocolClassID.Smart, "printer"));
			Assert.Equal(ProtocolMode.NOTHING, SmartConst.GetProtocolModeForCommonSmartDevice(Ralvidor.Hardware.ProtocolClassID.CL_SmartCL, "printer"));
			// Units per sample at gain code 0 exceed those at 6.
			Assert.True(SmartConst.GetStandardUnitsPerSample(0) > SmartConst.GetStandardUnitsPerSample(6));
		}

		[Fact]
		public void NoninOperationAndAnswer_FramedWithStxEtx_AnswerTextAndRevision()
		{
			var op = new Nonin.PacketOperation(Nonin.NoninConst.OperationCode.GetModel, new byte[] { 5 });
			// An operation frame is STX, code, data length, data, ETX.
			Assert.Equal(new byte[] { Nonin.NoninConst.STX, (byte)Nonin.NoninConst.OperationCode.GetModel, 1, 5, Nonin.NoninConst.ETX }, op.Contents);
			Assert.True(Nonin.NoninConst.OperationCodeValid((byte)Nonin.NoninConst.OperationCode.GetModel));
			Assert.False(Nonin.NoninConst.OperationCodeValid(0x01));

			var model = new Nonin.PacketOperationAnswer(new byte[] { Nonin.NoninConst.STX, 0x72, 5, 5, (byte)'3', (byte)'1', (byte)'5', 0, Nonin.NoninConst.ETX });
			// The name is read from the byte after the length up to the zero byte, giving "315".
			Assert.Equal("315", model.GetModelName());
			Assert.Equal(Nonin.NoninConst.PacketType.OperationAnswer, model.packetType);
			var rev = new Nonin.PacketOperationAnswer(new byte[] { Nonin.NoninConst.STX, 0x73, 3, 4, 11, 2, Nonin.NoninConst.ETX });
			byte major = 0, minor = 0, build = 0;
			// The three payload bytes after the length give major, minor and build.
			rev.GetRevisionInfo(ref major, ref minor, ref build);
			Assert.Equal(new byte[] { 4, 11, 2 }, new[] { major, minor, build });
			// An ACK-only answer carries no timeout result and returns -1.
			Assert.Equal(-1, new Nonin.PacketOperationAnswer(Nonin.NoninConst.PacketType.ACK).BlueToothTimeoutResult());
		}

		[Fact]
		public void NoninStreaming_BluetoothSignalsIsTheFormatTheParserFrames_PrecisionAndServiceWord()
		{
			// The core frames sample packets only in format 7; the Bluetooth stream must be it.
			Assert.Equal(Nonin.NoninConst.StreamingDataFormat.TimestampPDF7, Nonin.NoninConst.StreamingDataFormat.BluetoothSignals);
			// Bluetooth streams carry 16-bit pleth values; the parsed 8-bit format carries 8-bit
			// ones.
			Assert.Equal(Nonin.NoninConst.SignalPacketPrecision.Bit16, Nonin.NoninConst.GetPrecision(Nonin.NoninConst.StreamingDataFormat.BluetoothSignals));
			Assert.Equal(Nonin.NoninConst.SignalPacketPrecision.Bit8, Nonin.NoninConst.GetPrecision(Nonin.NoninConst.StreamingDataFormat.PARSED_8BIT));

			byte[] frame = { 0x81, 0x12, 0x34, 0x4B, 0 };
			var p16 = new Nonin.PacketSignals(frame, Nonin.NoninConst.SignalPacketPrecision.Bit16);
			// In 16-bit mode the pleth value is bytes 1 and 2, big-endian (0x1234). The service
			// word takes byte 3 as high and byte 0 as low (0x4B81). In 8-bit mode only byte 1 is
			// pleth.
			Assert.Equal(0x1234, p16.PlethData);
			Assert.Equal(0x4B81, p16.ServiceData);
			Assert.Equal(0x12, new Nonin.PacketSignals(frame, Nonin.NoninConst.SignalPacketPrecision.Bit8).PlethData);
		}

		[Fact]
		public void PulseOxyData_SplitValuesJoinHighLow_BunchPublishedOnActualize()
		{
			var po = new Nonin.PulseOxyData();
			po.ResetShort(6, 5, 25);
			po.HR.SetHigh(1);
			po.HR.SetLow(2);
			// HR joins its parts as high·256 + low, so 1 and 2 give 258.
			Assert.Equal(258, po.HR.Value);
			po.GetCHRBunchValueShort().SetValue(po.BunchEValueIndex, (short)po.HR.Value);
			// A value set in the bunch is not read back until Actualize publishes it.
			Assert.Equal(0, po.GetCHRBunchValueShort().GetActiveIntervalValue(2));
			po.GetCHRBunchValueShort().Actualize();
			Assert.Equal(258, po.GetCHRBunchValueShort().GetActiveIntervalValue(2));
		}

		[Fact]
		public void FlowControlPacket_SerializesHeader_AckAndStreamParseBack()
		{
			var ctl = new Flow.PacketControl();
			ctl.packetdata.header.Marker = Flow.PacketBase.Marker;
			ctl.packetdata.header.PackType = Flow.PacketType.Control;
			ctl.packetdata.header.ReceiveNodeID = Flow.NodeID.BROADCAST;
			// PacketSize counts the structure plus the one data byte, and GetBytes writes it at
			// offset 4, where the assertion below finds it equal to the length.
			ctl.packetdata.header.PacketSize = (ushort)(ctl.GetStructureSize() + 1);
			ctl.packetdata.CmdCtr = 9;
			ctl.packetdata.CmdID = (byte)Flow.CmdID.BLTCON_SW_START;
			ctl.Data.SetSize(1);
			ctl.Data.Bytes[0] = 0x33;
			byte[] b = ctl.GetBytes();
			// In the serialized layout the marker is at 0, the size at 4, the type at 14, and the
			// command counter and ID at 16 and 17, followed by the data.
			Assert.True(Flow.PacketBase.IsMarker(BitConverter.ToUInt32(b, 0)));
			Assert.Equal(b.Length, BitConverter.ToUInt16(b, 4));
			Assert.True(Flow.PacketBase.PacketTypeValid(b[14]));
			Assert.Equal(new byte[] { 9, (byte)Flow.CmdID.BLTCON_SW_START, 0x33 }, b.Skip(16).ToArray());

			// An acknowledgement of that command, CRC at 6..9, result ACK, one answer byte.
			var ackBytes = new byte[20];
			BitConverter.GetBytes(Flow.PacketBase.Marker).CopyTo(ackBytes, 0);
			BitConverter.GetBytes((ushort)20).CopyTo(ackBytes, 4);
			BitConverter.GetBytes(0xCAFEu).CopyTo(ackBytes, 6);
			ackBytes[14] = (byte)Flow.PacketType.ACK;
			ackBytes[16] = 9; ackBytes[18] = (byte)Flow.AckResult.ACK; ackBytes[19] = 0x44;
			var ack = new Flow.PacketAck();
			ack.SetBytes(ackBytes);
			// SetBytes takes the raw bytes and UpdateHeaderData parses header and body from them;
			// the fields are read only after both calls.
			ack.UpdateHeaderData();
			Assert.Equal(0xCAFEu, ack.packetdata.header.Crc32);
			Assert.Equal(9, ack.packetdata.CmdCtr);
			Assert.Equal(Flow.AckResult.ACK, ack.Result);
			Assert.Equal(new byte[] { 0x44 }, ack.Data.Bytes);

			// Stream packet: the type is at 14, the stream ID at 16, the sample counter at 18, and
			// 32-bit data from 22 onward, here 0 and -5.
			var st = new byte[30];
			st[14] = (byte)Flow.PacketType.PACK_ASYNC_PERIODIC;
			st[16] = (byte)ChannelStreamID.EEG;
			BitConverter.GetBytes(77u).CopyTo(st, 18);
			BitConverter.GetBytes(-5).CopyTo(st, 26);
			var stream = new Flow.PacketStream();
			stream.SetBytes(st);
			stream.UpdateHeaderData();
			// The periodic type reads back as Stream.
			Assert.Equal(Flow.PacketType.Stream, stream.packetdata.header.PackType);
			Assert.Equal(ChannelStreamID.EEG, stream.StreamID);
			Assert.Equal(77u, stream.packetdata.SampleCtr);
			Assert.Equal(new[] { 0, -5 }, stream.Data.Ints);
		}

		[Fact]
		public void BleNoninPackets_StatusBitsAndDeepClone()
		{
			var c = new PacketBleContinuous(DateTimeOffset.MinValue, 3) { Status = 0x0C, Battery = 30, Sat = 97, Pulse = 61 };
			// Status 0x0C sets the sensor alarm and weak signal bits but not searching.
			Assert.False(c.Searching);
			Assert.True(c.SensorAlarm);
			Assert.True(c.WeakSignal);
			var plesm = new PacketBlePlesm(DateTimeOffset.MinValue, 1);
			plesm.SetData(new short[] { 1, 2 });
			// Clone copies pdata, so writing the copy leaves the original at 1.
			var copy = (PacketBlePlesm)plesm.Clone();
			copy.pdata[0] = 9;
			Assert.Equal(1, plesm.pdata[0]);
			Assert.Equal(Ralvidor.Essentials.Format.BLEPacketType.ExtendedSignal, copy.PacketType);
		}

		[Fact]
		public void ElectrodeBitArrays_InputBitsPerVersion_InvalidOffInputs_ShortsInverted()
		{
			var rba = new ReferentBitArray(new[] { UID.FP1, UID.CZ }, 100);
			Assert.True(rba.Valid);
			// With version 100, FP1 sets bit 0 of byte 0 and CZ sets bit 1 of byte 1 in a 4-byte
			// array.
			Assert.Equal(new byte[] { 0x01, 0x02, 0x00, 0x00 }, rba.GetByteArray());
			// The byte count depends on the version: 8 for 98 and 1 for 0x79.
			Assert.Equal(8, new ElectrodeBitArray().GetByteCount(98));
			Assert.Equal(1, new ElectrodeBitArray().GetByteCount(0x79));
			Assert.Equal(32, rba.GetChannelsForAll(96).Count);
			// A1 is not valid as a referent, and EMPTY gives all zero bytes.
			Assert.False(new ReferentBitArray(UID.A1, 100).Valid);
			Assert.Equal(new byte[4], new ReferentBitArray(UID.EMPTY, 100).GetByteArray());
			Assert.True(rba.TheSameAs((ElectrodeBitArray)rba.Clone()));
			Assert.False(rba.TheSameAs(new ReferentBitArray(UID.FP1, 100)));
			// Shorts are inverted: FP1 alone clears bit 0 and leaves every other bit set.
			Assert.Equal(new byte[] { 0xFE, 0xFF, 0xFF, 0xFF }, new ShortsBitArray(new[] { UID.FP1 }, 96).GetInvertedByteArray());
		}

		[Fact]
		public void CustomReferent_CarriesElectrodeInLowBits_MappedThroughMontage()
		{
			ReferentOperationMode m = ReferentForge.CreateCustomReferentOperationMode(UID.CZ);
			Assert.Equal(ReferentOperationMode.CustomElectrodeCz, m);
			// The custom CZ referent is processed as SPECIAL, and GetUID recovers CZ from it.
			Assert.Equal(ReferentOperationMode.SPECIAL, m.ProcessingMode());
			Assert.Equal(UID.CZ, m.GetUID());

			var montage = new List<Electrode> { new Electrode(UID.EEG_Ch_3, UID.CZ, 0) };
			// The montage maps physical EEG_Ch_3 to logical CZ, so the custom CZ referent resolves
			// to that input, and AVERAGE resolves to null.
			Assert.Equal(new List<UID> { UID.EEG_Ch_3 }, ReferentForge.GetPhysicalUIDListForReferentOperationMode(m, montage, 0));
			Assert.Null(ReferentForge.GetPhysicalUIDListForReferentOperationMode(ReferentOperationMode.AVERAGE, montage, 0));
			Assert.Equal(UID.CZ, Electrode.GetElectrodeInstanceForPhysical(montage, UID.EEG_Ch_3, 0, true).LogicalUID);
			// A physical input absent from the montage maps to itself when the last argument is
			// true.
			Assert.Equal(UID.EEG_Ch_4, Electrode.GetElectrodeInstanceForPhysical(montage, UID.EEG_Ch_4, 0, true).LogicalUID);
			// Shorted UIDs map through the montage where they are listed; O1, not listed, passes
			// through unchanged.
			Assert.Equal(new List<UID> { UID.EEG_Ch_3, UID.O1 }, ShortedForge.GetPhysicalUIDList(new List<UID> { UID.CZ, UID.O1 }, montage, 0));
		}

		[Fact]
		public void InfoChannel_SlotWordsCarrySlotFlagsAndValue_CycleOverPeriod()
		{
			var arr = new ImpedanceElementArray(null, null, 4);
			arr.Add(new ImpedanceElement(UID.FP1, 0, -1, 1));
			var placed = new ImpedanceElement(UID.FP2, 1, -1, 2) { ArrangeIndex = 2 };
			arr.Add(placed);
			arr.PrepareIndices();
			// PrepareIndices gives the first element index 3, after the placed element's 2.
			Assert.Equal(3, arr.First().ArrangeIndex);

			arr.SetValue(12.4f, 2, true, true);
			Assert.Equal(12.4, placed.ResultValue, 3);
			// The word read at 6 packs slot 2 in the top byte, the active flag, and the value 12.4
			// rounded to 12.
			Assert.Equal((2u << 24) | InfoChannelElementArrayOutData.ActiveFlag | 12u, arr.GetOutData(6));
			arr.SetAllValues(-1, false);
			// SetAllValues(-1, false) keeps the slot byte, clears the active flag and stores
			// 0xFFFF.
			Assert.Equal((2u << 24) | 0xFFFFu, arr.GetOutData(2));

			var bat = new InfoBatteryElement { ArrangeIndex = 1, Active = true, Charging = true, ResultValue = 80 };
			// The DCElementArray writes into the same out data, so the battery word for slot 1 is
			// read back through arr.
			new DCElementArray(arr.GetOutData(), 4).UpdateOutData(bat.ArrangeIndex, bat.GetHighPartData() | bat.GetLowPartData());
			Assert.Equal((1u << 24) | InfoChannelElementArrayOutData.ActiveFlag | InfoChannelElementArrayOutData.ChargingFlag | 80u, arr.GetOutData(1));
		}

		// A pulse datagram of the given body: header type 1, number 0, and its flag byte last, so
		// that it is popped first.
		static Ralvidor.Hardware.Datagram PulseDatagram(params byte[] body)
		{
			var s = new Stack<byte>();
			// The body is pushed first and the header after it, so popping yields the flag byte
			// (the negated 1 + length, as a byte), then 1, 0, the length, two zeros and the body
			// in reverse.
			foreach (byte b in body.Concat(new byte[] { 0, 0, (byte)body.Length, 0, 1, (byte)-(1 + body.Length) }))
				s.Push(b);
			return new Ralvidor.Hardware.Datagram(s);
		}

		[Fact]
		public void PulseDatagram_SkipsReservedEntries_AndKeepsFullSaturation()
		{
			var cache = new Ralvidor.Hardware.FTDI_Pulse_DataCache();
			// A trend entry, then a reserved one, which the trend extractor must not read.
			Ralvidor.Hardware.Datagram d = PulseDatagram(0xD0, 1, 2, 3, 4, 0xF0, 0x00);
			Assert.True(d.isValid);
			d.Extract(cache);
			// PARAM_SPO2_VAL of 100 %.
			PulseDatagram(0xE1, 100).Extract(cache);
			Assert.Equal((byte)100, cache.Oxymetry);
		}
	}
}
