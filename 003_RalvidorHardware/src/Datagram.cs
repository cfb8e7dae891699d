/*
 * Parses one received datagram held in a stack, with the six header bytes on top and the body
 * below them. The constructor splits off the header and checks the body length and a header
 * checksum. Extract then walks the body, picks an extractor from the top nibble of the next byte,
 * and lets it pop its fields into a FTDI_Pulse_DataCache. Every extractor pops at least one byte
 * or clears the stack, which is what lets the loop end.
 */
using System;
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    internal class Datagram
    {
        private DatagramTag CurrentSequenceTag;
        private Stack<byte> Data;

        private DatagramExtractor Extractor;
        internal bool isValid = true;
        private byte Flag { get { return Header[0]; } }
        private byte Type { get { return Header[1]; } }
        internal byte Number { get { return Header[2]; } }
        internal byte Length { get { return Header[3]; } }
        private byte DataCheckSum { get { return Header[4]; } } //Not Used
        private byte EnderCheckSum { get { return Header[5]; } }
        private byte[] Header = new byte[6];

        internal Datagram(Stack<byte> Data)
        {
            // Bytes are popped in order, so Header[0] is the byte that was on top; with fewer than
            // six bytes the missing entries stay zero. The caller's stack loses these bytes but
            // keeps its body.
            for (int i = 0; i < 6; i++)
            {
                if (Data.Count > 0)
                {
                    Header[i] = Data.Pop();
                }
            }

            // Copying a Stack reverses its order, so the body is read in the order it arrived,
            // starting from the byte farthest from the trailing header.
            this.Data = new Stack<byte>(Data);

            // Length is Header[3]; a mismatch marks the datagram invalid, and Extract then does
            // nothing.
            if (this.Data.Count != Length)
            {
                isValid = false;
            }
            if (!GetIsEnderValid())
            {
                isValid = false;
            }
        }

        private bool GetIsEnderValid()
        {
            // Holds when all six header bytes sum to zero modulo 256; if bytes 1 to 5 add up to
            // 0x1A, Header[0] must be 0xE6.
            if (Header[0] != controlSum(Header, 1, 5))
            {
                return false;
            }
            return true;
        }

        private byte controlSum(byte[] buf, int index, int count)
        {
            byte CheckSum = 0;
            for (int j = 0; j < count; j++)
            {
                CheckSum += buf[index + j];
            }
            CheckSum = (byte)(-CheckSum);
            return CheckSum;
        }

        private DatagramTag GetCurrentSequenceTag()
        {
            byte PeekedData = Data.Peek();

            // A top nibble of 0x0–0xB means a channel value, 0xC system info, 0xD trend, 0xE
            // register and 0xF reserved.
            if (PeekedData >> 4 < 0xC) { return DatagramTag.ACPchannel; }
            if (PeekedData >> 4 < 0xD) { return DatagramTag.SystemInfo; }
            if (PeekedData >> 4 < 0xE) { return DatagramTag.Trend; }
            if (PeekedData >> 4 < 0xF) { return DatagramTag.Register; }

            return DatagramTag.Reserved;
        }

        internal void Extract(FTDI_Pulse_DataCache DataStorage)
        {
            if (!isValid) { return; }
            // A single leftover byte is never parsed; an extractor that finds too few bytes clears
            // the stack, which also ends the loop.
            while (Data.Count > 1)
            {
                CurrentSequenceTag = GetCurrentSequenceTag();
                switch (CurrentSequenceTag)
                {
                    case DatagramTag.ACPchannel:
                        Extractor = new ACPextractor();
                        break;

                    case DatagramTag.SystemInfo:
                        Extractor = new SysInfoExtractor();
                        break;

                    case DatagramTag.Register:
                        Extractor = new RegisterExtractor();
                        break;

                    case DatagramTag.Trend:
                        Extractor = new TrendExtractor();
                        break;

                    default:
                        Extractor = null;
                        // Reserved entries are skipped two bytes at a time; the loop condition
                        // guarantees a byte for both pops.
                        Data.Pop();
                        Data.Pop();
                        break;
                }
                if (Extractor != null)
                {
                    Extractor.Extract(Data, DataStorage);
                }
            }
        }
    }
}
