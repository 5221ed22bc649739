/*
 * Builds one sensor report, serializes it into a radio frame, sends it through an RF24 radio
 * handle, then decodes the same bytes into a second message to show the round trip. The handle
 * returned by new_RF24_2 is passed to every RF24_wrap call and is released at the end.
 */
using System;
using MySensorsDriver;

namespace Example
{
    class Program
    {
        static void Main()
        {
            IntPtr radio = RF24_wrap.new_RF24_2(22, 0, 8000000);
            RF24_wrap.RF24_begin(radio);
            RF24_wrap.RF24_openWritingPipe(radio, 0xABCDABC100L);

            // Node 5 reports 21.5 degrees from its sensor 1 to the gateway (node 0).
            MyMessage message = new MyMessage();
            message.Msg.header.Last = 5;
            message.Msg.header.Sender = 5;
            message.Msg.header.Destination = 0;
            message.Msg.header.Version = MyMessage.PROTOCOL_VERSION;
            message.Msg.header.Commad = (byte)MyMessage.CommandType.C_SET;
            message.Msg.header.Type = (byte)MyMessage.DataType.V_TEMP;
            message.Msg.header.Sensor = 1;
            // Set stores the text as a string payload and updates the header's length field, and
            // the send below depends on that length.
            message.Set("21.5");

            byte[] frame = message.MessageToByteArray();
            Console.WriteLine("frame: " + BitConverter.ToString(frame));
            // Only the header and the used payload bytes are sent, not the whole frame buffer. For
            // "21.5" that is 7 header bytes plus 4 payload bytes.
            bool sent = RF24_wrap.RF24_write_1(radio, frame, (byte)(MyMessage.HEADER_SIZE + message.Msg.header.Length), false);
            Console.WriteLine("sent: " + sent);

            // The receiving side decodes the same bytes.
            MyMessage received = new MyMessage();
            // ByteArrayToMessage decodes from Bytemsg, so the raw frame has to be copied in first.
            Array.Copy(frame, received.Bytemsg, frame.Length);
            received.ByteArrayToMessage();
            Console.WriteLine("sender {0}, sensor {1}, type {2}: {3}",
                received.Msg.header.Sender,
                received.Msg.header.Sensor,
                (MyMessage.DataType)received.Msg.header.Type,
                received.getMessageString());

            RF24_wrap.delete_RF24(radio);
        }
    }
}
