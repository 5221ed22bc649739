/*
 * Checks MyMessage's byte layout in both directions: composing and serializing a message, parsing
 * raw frames, decoding each payload type to text, and the packed header bit fields. The helpers
 * build frames by hand. They parse a frame by copying it into Bytemsg before calling
 * ByteArrayToMessage, and they compose a fixed report from node 5 to node 0. Byte 3 holds the
 * version in its low three bits and the length above them. Byte 4 holds the command in its low
 * three bits, the request-ack and ack flags in bits 3 and 4, and the payload type in its top three
 * bits.
 */
using System;
using System.Globalization;
using System.Linq;
using MySensorsDriver;
using Xunit;

namespace MySensorsDriver.Tests
{
    public class MyMessageTests
    {
        // A 33-byte frame as it comes off the radio: version 2, command C_SET.
        static byte[] Frame(MyMessage.PayloadType type, int length, byte[] payload)
        {
            byte[] frame = new byte[MyMessage.MAX_MESSAGE_LENGTH + 1];
            // The length sits above the 3-bit version, so length 4 with version 2 gives 0x22.
            frame[3] = (byte)((length << 3) | MyMessage.PROTOCOL_VERSION);
            // The payload type goes in the top three bits and the command in the low three, which
            // leaves both ack bits clear.
            frame[4] = (byte)(((int)type << 5) | (int)MyMessage.CommandType.C_SET);
            // The payload starts after the seven header bytes: last, sender, destination, the two
            // packed bytes, type and sensor.
            Array.Copy(payload, 0, frame, MyMessage.HEADER_SIZE, payload.Length);
            return frame;
        }

        static MyMessage Parse(byte[] frame)
        {
            MyMessage message = new MyMessage();
            // Bytemsg must be at least as long as the frame, and the 33-byte frames built by Frame
            // fit.
            Array.Copy(frame, message.Bytemsg, frame.Length);
            message.ByteArrayToMessage();
            return message;
        }

        static MyMessage Compose()
        {
            MyMessage message = new MyMessage();
            message.Msg.header.Last = 5;
            message.Msg.header.Sender = 5;
            message.Msg.header.Destination = 0;
            message.Msg.header.Version = MyMessage.PROTOCOL_VERSION;
            message.Msg.header.Commad = (byte)MyMessage.CommandType.C_SET;
            message.Msg.header.Type = (byte)MyMessage.DataType.V_TEMP;
            message.Msg.header.Sensor = 1;
            return message;
        }

        [Fact]
        public void ComposedMessageSerializesInWireOrder()
        {
            byte[] bytes = Compose().Set(0x12345678u).MessageToByteArray();

            byte[] expected = new byte[33];
            // Setting a uint makes the payload type 5, so 0xA0 in the top bits plus command 1
            // gives 0xA1. It also sets length 4, which gives 0x22. The value follows in
            // little-endian order, and every remaining byte up to 33 stays zero.
            new byte[] { 0x05, 0x05, 0x00, 0x22, 0xA1, 0x00, 0x01, 0x78, 0x56, 0x34, 0x12 }.CopyTo(expected, 0);
            Assert.Equal(expected, bytes);
        }

        [Fact]
        public void SetStoresPayloadAndType()
        {
            // A 30-character string is cut to MAX_PAYLOAD, and decoding it gives back 25
            // characters.
            MyMessage message = Compose().Set(new string('x', 30));
            Assert.Equal(MyMessage.MAX_PAYLOAD, message.Msg.header.Length);
            Assert.Equal(new string('x', 25), message.getMessageString());

            byte[] bytes = message.Set("ab").MessageToByteArray();
            Assert.Equal(2, message.Msg.header.Length);
            Assert.Equal((byte)MyMessage.PayloadType.P_STRING, message.Msg.header.PayloadType);
            Assert.Equal(new byte[] { (byte)'a', (byte)'b' }, bytes.Skip(MyMessage.HEADER_SIZE).Take(2));
            // Bytes after the new two-byte payload are zero, so the earlier 25 characters do not
            // remain in the frame.
            Assert.All(bytes.Skip(MyMessage.HEADER_SIZE + 2), b => Assert.Equal(0, b));

            // A byte value switches the payload type to P_BYTE and shrinks the length to 1.
            message.Set((byte)200);
            Assert.Equal((byte)MyMessage.PayloadType.P_BYTE, message.Msg.header.PayloadType);
            Assert.Equal(1, message.Msg.header.Length);
            Assert.Equal("200", message.getMessageString());
        }

        [Fact]
        public void ParseReadsHeaderAndPayload()
        {
            // 0x1A gives version 2 and length 3. 0xBB gives command 3 (C_INTERNAL), both ack bits
            // set and payload type 5 (P_ULONG32). The payload bytes 0x11 0x22 0x33, followed by
            // the still-zero next buffer byte, decode little-endian to 0x332211.
            byte[] frame = { 3, 7, 9, 0x1A, 0xBB, 4, 2, 0x11, 0x22, 0x33 };
            MyMessage message = Parse(frame);
            MyMessage.HeaderStruct header = message.Msg.Header;
            Assert.Equal(7, header.Sender);
            Assert.Equal(9, header.Destination);
            Assert.Equal(3, header.Last);
            Assert.Equal(2, header.Version);
            Assert.Equal(3, header.Length);
            Assert.Equal((byte)MyMessage.CommandType.C_INTERNAL, header.Commad);
            Assert.Equal(1, header.RequestAck);
            Assert.Equal(1, header.Ack);
            Assert.Equal((byte)MyMessage.PayloadType.P_ULONG32, header.PayloadType);
            Assert.Equal(4, header.Type);
            Assert.Equal(2, header.Sensor);
            Assert.Equal(0x332211u.ToString(), message.getMessageString());

            byte[] sent = Compose().Set("21.5").MessageToByteArray();
            MyMessage received = Parse(sent);
            // Serializing a parsed frame reproduces the sent bytes exactly.
            Assert.Equal(sent, received.MessageToByteArray());
            Assert.Equal(5, received.Msg.header.Sender);
            Assert.Equal("21.5", received.getMessageString());
        }

        /// <summary>
        /// Each row gives a payload type, a header length, the payload bytes and the expected text.
        /// Integers are little-endian and signed types keep their sign, so 0xFFFF reads as -1. A
        /// float payload is four bytes followed by a byte giving the number of decimal places, and
        /// that byte is used even when the length field says 3. Strings decode as UTF-8, where 0xC2
        /// 0xB0 is the degree sign, and stop at 25 characters even when the length is 31.
        /// </summary>
        public static TheoryData<MyMessage.PayloadType, int, byte[], string> Decodings => new TheoryData<MyMessage.PayloadType, int, byte[], string>
        {
            { MyMessage.PayloadType.P_STRING, 4, new byte[] { (byte)'2', (byte)'1', (byte)'.', (byte)'5' }, "21.5" },
            { MyMessage.PayloadType.P_BYTE, 1, new byte[] { 42 }, "42" },
            { MyMessage.PayloadType.P_INT16, 2, new byte[] { 0xFF, 0xFF }, "-1" },
            { MyMessage.PayloadType.P_UINT16, 2, new byte[] { 0x34, 0x12 }, "4660" },
            { MyMessage.PayloadType.P_LONG32, 4, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, "-1" },
            { MyMessage.PayloadType.P_ULONG32, 4, new byte[] { 0x78, 0x56, 0x34, 0x12 }, "305419896" },
            { MyMessage.PayloadType.P_FLOAT32, 5, BitConverter.GetBytes(21.5f).Concat(new byte[] { 2 }).ToArray(), "21.50" },
            { MyMessage.PayloadType.P_FLOAT32, 3, BitConverter.GetBytes(21.5f).Concat(new byte[] { 1 }).ToArray(), "21.5" },
            { MyMessage.PayloadType.P_CUSTOM, 2, new byte[] { 1, 2 }, "unsuported" },
            { MyMessage.PayloadType.P_STRING, 4, new byte[] { (byte)'5', 0xC2, 0xB0, (byte)'C' }, "5\u00B0C" },
            { MyMessage.PayloadType.P_STRING, 31, Enumerable.Range('a', 26).Select(c => (byte)c).ToArray(), "abcdefghijklmnopqrstuvwxy" },
        };

        [Theory]
        [MemberData(nameof(Decodings))]
        public void GetMessageStringDecodesEachPayloadType(MyMessage.PayloadType type, int length, byte[] payload, string expected)
        {
            if (type == MyMessage.PayloadType.P_FLOAT32)
            {
                // Float text uses the current culture's decimal separator, and the invariant
                // culture makes it '.' to match the expected rows.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            }
            Assert.Equal(expected, Parse(Frame(type, length, payload)).getMessageString());
        }

        [Fact]
        public void HeaderBitFieldsKeepTheirNeighbours()
        {
            MyMessage.HeaderStruct header = new MyMessage.HeaderStruct();
            header.Version = 7;
            header.Length = 31;
            header.Commad = 7;
            header.RequestAck = 1;
            header.Ack = 1;
            header.PayloadType = 7;

            // Each setter may change only its own bits, so clearing the length keeps the version
            // and clearing the version keeps the length.
            header.Length = 0;
            Assert.Equal(7, header.Version);
            header.Version = 0;
            Assert.Equal(0, header.Length);
            header.Length = 31;
            Assert.Equal(0, header.Version);

            // The four fields that share the second packed byte are cleared one at a time, and
            // each check confirms the others kept their values.
            header.Commad = 0;
            Assert.Equal((1, 1, 7), (header.RequestAck, header.Ack, header.PayloadType));
            header.RequestAck = 0;
            Assert.Equal((0, 1, 7), (header.Commad, header.Ack, header.PayloadType));
            header.Ack = 0;
            Assert.Equal((0, 0, 7), (header.Commad, header.RequestAck, header.PayloadType));
            header.PayloadType = 0;
            header.Commad = 5;
            Assert.Equal((5, 0, 0, 0), (header.Commad, header.RequestAck, header.Ack, header.PayloadType));
            Assert.Equal(31, header.Length);

            // The setters mask values that are out of range: 9 & 7 is 1 and 33 & 31 is 1, so
            // neither spills into the neighbouring field.
            header.Version = 9;
            header.Length = 33;
            Assert.Equal((1, 1), (header.Version, header.Length));
        }
    }
}
