using System;
using System.Text;
using System.Runtime.InteropServices;


namespace MySensorsDriver
{

    public class MyMessage
    {
        /// <summary>
        /// The ordinal of each member is what gets packed into the three-bit command field.
        /// </summary>
        public enum CommandType
        {
            C_PRESENTATION,
            C_SET,
            C_REQ,
            C_INTERNAL,
            C_STREAM
        }
        // must match MySensors type definitions
        public enum SensorType
        {
            S_DOOR,             // Door sensor, V_TRIPPED, V_ARMED
            S_MOTION,           // Motion sensor, V_TRIPPED, V_ARMED
            S_SMOKE,            // Smoke sensor, V_TRIPPED, V_ARMED
            S_LIGHT,            // Light Actuator (on/off), V_STATUS (or V_LIGHT), V_WATT
            S_DIMMER,           // Dimmable light Actuator, V_STATUS, V_PERCENTAGE 
            S_COVER,            // Window covers or shades, V_UP, V_DOWN, V_STOP, V_DIMMER
            S_TEMP,             // Temperature sensor, V_TEMP
            S_HUM,              // Humidity sensor, V_HUM
            S_BARO,             // Barometer sensor, V_PRESSURE, V_FORECAST
            S_WIND,             // Wind sensor, V_WIND, V_GUST
            S_RAIN,             // Rain sensor, V_RAIN, V_RAINRATE
            S_UV,               // UV sensor, V_UV
            S_WEIGHT,           // Weight senor for scales etc. V_WEIGHT
            S_POWER,            // Power measuring device, like power meters, V_WATT, V_KWH
            S_HEATER,           // Heater device, V_HVAC_SETUP, V_HVAC_FLOW_STATE, V_TEMP
            S_DISTANCE,         // Distance sensor, V_DISTANCE
            S_LIGHT_LEVEL,      // Light sensor, V_LIGHT_LEVEL (uncalibrated in percentage), V_LEVEL (light level in lux)
            S_ARDUINO_NODE,     // Used (internally) for Arduino nodes
            S_ARDUINO_REPEATER_NODE, // Used (internally) for Arduino repeater nodes
            S_LOCK,             // Lock device, V_LOCK_STATUS      
            S_IR,               // Ir sender/receiver device, V_IR_SEND, V_IR_RECEIVE
            S_WATER,            // Water meter, V_FLOW, V_VOLUME
            S_AIR_QUALITY,      // Air quality sensor, V_DUST_LEVEL, V_VOC_LEVEL, V_LEVEL 
            S_CUSTOM,           // Custom sensor
            S_DUST,             // Dust senor, V_DUST_LEVEL
            S_SCENE_CONTROLLER  // Scene controller device, V_SCENE_ON, V_SCENE_OFF.
        };
        /// <summary>
        /// The ordinal goes into the three-bit payload-type field and selects the decoder in
        /// getMessageString.
        /// </summary>
        public enum PayloadType
        {
            P_STRING,   // zero terminated string payload.
            P_BYTE,     // Byte payload.
            P_INT16,    // Integer payload.
            P_UINT16,   // Integer payload.
            P_LONG32,   // Long payload.
            P_ULONG32,  // Long payload.
            P_CUSTOM,   // Custom Binary payload.
            P_FLOAT32,  // Float32 payload.
        }
        public enum InternalType
        {
            I_BATTERY_LEVEL,            // Sent by the sensor when reporting its battery level (0-100%). Value is sent in percentage (0-100).
            I_TIME,                     // Used by sensors to request the time of day. The reply will contain current timestamp
            I_VERSION,                  // Sent by sensors to request the library version of the gateway. Used mainly for debugging.
            I_ID_REQUEST,               // Use this to request a unique node id from the controller.
            I_ID_RESPONSE,              // Id response back to sensor. Payload contains sensor id.
            I_INCLUSION_MODE,           // Start/stop inclusion mode of the Controller (1=start, 0=stop). 
            I_CONFIG,                   // Config request from node. Reply with M (metric) or I (imperial).
            I_PING,                     // When a sensor starts up, it broadcast a search request to all neighboring nodes. They reply with a I_PING_ACK message upon which the sensor knows the "distance" to the gateway   
            I_PING_ACK,                 // See I_PING
            I_LOG_MESSAGE,              // Debug message
            I_CHILDREN,                 // Sent by a (repeating) node when it finds its suitable parent node. Payload contains parent’s node id and its distance to the gateway (i.e. number of hops). This message can be used for network topology discovery.
            I_SKETCH_NAME,              // Optional sketch name that can be used to identify sensor in the Controller GUI
            I_SKETCH_VERSION,           // Optional sketch version that can be reported to keep track of the version of sensor in the Controller GUI.
            I_REBOOT
        };
        public enum DataType
        {
            V_TEMP,            // Temperature
            V_HUM,             // Humidity
            V_LIGHT,           // Light status. 0=off 1=on
            V_DIMMER,          // Dimmer value. 0 (off) -100 (on)
            V_PRESSURE,        // Atmospheric Pressure
            V_FORECAST,        // Whether forecast. One of "stable", "sunny", "cloudy", "unstable", "thunderstorm" or "unknown"
            V_RAIN,            // Amount of rain
            V_RAINRATE,        // Rate of rain
            V_WIND,            // Windspeed
            V_GUST,            // Gust
            V_DIRECTION,       // Wind direction
            V_UV,              // UV light level
            V_WEIGHT,          // Weight (for scales etc)
            V_DISTANCE,        // Distance
            V_IMPEDANCE,       // Impedance value
            V_ARMED,           // Armed status of a security sensor. 1=Armed, 0=Bypassed
            V_TRIPPED,         // Tripped status of a security sensor. 1=Tripped, 0=Untripped
            V_WATT,            // Watt value for power meters
            V_KWH,             // Accumulated number of KWH for a power meter
            V_SCENE_ON,        // Turn on a scene
            V_SCENE_OFF,       // Turn off a scene
            V_HEATER,          // Mode of header. One of "Off", "HeatOn", "CoolOn", or "AutoChangeOver"
            V_HEATER_SW,       // Heater switch power. 1=On, 0=Off
            V_LIGHT_LEVEL,     // Light level. 0-100%
            V_VAR1,            // Custom value
            V_VAR2,            // Custom value
            V_VAR3,            // Custom value
            V_VAR4,            // Custom value
            V_VAR5,            // Custom value
            V_UP,              // Window covering. Up.
            V_DOWN,            // Window covering. Down.
            V_STOP,            // Window covering. Stop.
            V_IR_SEND,         // Send out an IR-command
            V_IR_RECEIVE,      // This message contains a received IR-command
            V_FLOW,            // Flow of water (in meter)
            V_VOLUME,          // Water volume
            V_LOCK_STATUS,     // Set or get lock status. 1=Locked, 0=Unlocked
            V_DUST_LEVEL,      // Dust level
            V_VOLTAGE,         // Voltage level
            V_CURRENT          // Current level
        }

        public enum StreamType { ST_FIRMWARE_CONFIG_REQUEST, ST_FIRMWARE_CONFIG_RESPONSE, ST_FIRMWARE_REQUEST, ST_FIRMWARE_RESPONSE, ST_SOUND, ST_IMAGE }
        public const int PROTOCOL_VERSION = 2;
     
        public MyMessage()
        {
        }
        public const int MAX_MESSAGE_LENGTH = 32;
        public const int HEADER_SIZE = 7;
        public const int MAX_PAYLOAD = 25;
        /// <summary>
        /// The explicit offsets lay the fields out in wire order: node bytes 0-2, version/length 3,
        /// command/ack/payload type 4, type 5, sensor 6.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi)] 
        public struct HeaderStruct
        {
            // sender_node(8) | sender(8) | destination(8)
            [FieldOffset(0)]
            byte last;                          // 8bit
            [FieldOffset(1)]
            byte sender;                        // 8bit
            [FieldOffset(2)]
            byte destination;                   // 8bit
 
            // version(3) | length(5)
            [FieldOffset(3)]
            byte version_length;                // (8bit version(3bit) + length(5bit))
            [FieldOffset(4)]
            // command(3) | reqestAck(1) | Ack(1) | payloadtype(3)
            byte command_ack_payload;           // (8bit command(3bit) + RequestAck(1bit) + Ack(1bit) + payloadtype(3bit)) 
            [FieldOffset(5)]
            byte type;                          // 8bit

            // sensor(8) 
            [FieldOffset(6)]
            byte sensor;                        // 8bit
 
            /// <summary>
            /// Version is the low three bits of byte 3, so values above 7 lose their upper bits.
            /// The length bits are preserved on write.
            /// </summary>
            public byte Version{ get { return (byte)((this.version_length & 0x7)); } set { this.version_length = (byte)((this.version_length & ~0x7) | (value & 0x7)); } }
            /// <summary>
            /// Length occupies the upper five bits of byte 3 above the three-bit version. Version 2
            /// with length 4 packs as (4 &lt;&lt; 3) | 2 = 0x22. The setter masks to 0x1F, so 33
            /// would store as 1. MAX_PAYLOAD (25) fits.
            /// </summary>
            public byte Length { get { return (byte)((this.version_length & ~0x7) >> 3 & 0x1F); } set { this.version_length = (byte)((this.version_length & ~0xF8) | ((value & 0x1F) << 3)); } }
            /// <summary>
            /// Byte 4 layout, low to high: command in bits 0-2, request-ack in bit 3, ack in bit 4,
            /// payload type in bits 5-7. C_SET (1) with P_ULONG32 (5) packs as (5 &lt;&lt; 5) | 1 =
            /// 0xA1.
            /// </summary>
            public byte Commad { get { return (byte)((this.command_ack_payload & 0x7)); } set { this.command_ack_payload = (byte)((this.command_ack_payload & ~0x7) | (value & 7)); } }
            /// <summary>
            /// Only bit 3 is read or written; any nonzero even value stored here becomes 0 because
            /// only its lowest bit is kept.
            /// </summary>
            public byte RequestAck{get{return (byte)((this.command_ack_payload & ~0x7) >> 3 & 0x1);}   set { this.command_ack_payload = (byte)((this.command_ack_payload & ~0x8) |( (value & 0x01)<<3)); } }
            /// <summary>
            /// Only bit 4 is read or written; like RequestAck, just the lowest bit of the value is
            /// kept.
            /// </summary>
            public byte Ack { get { return (byte)((this.command_ack_payload & ~0xF) >> 4 & 0x1); }    set { this.command_ack_payload = (byte)((this.command_ack_payload & ~0x10) | ((value & 0x01) << 4)); } }
            /// <summary>
            /// The payload type takes the top three bits, so all eight PayloadType members (0-7)
            /// fit exactly.
            /// </summary>
            public byte PayloadType { get { return (byte)((this.command_ack_payload & ~0x1F) >> 5 & 0x7); } set { this.command_ack_payload = (byte)((this.command_ack_payload & ~0xE0) | ( (value & 0x7)<<5)); } }
            public byte Sender { get { return this.sender; } set { this.sender = value; } }
            public byte Last { get { return this.last; } set { this.last = value; } }
            public byte Destination { get { return this.destination; } set { this.destination = value; } }
            public byte Type { get { return this.type; } set { this.type = value; } }
            public byte Sensor { get { return this.sensor; } set { this.sensor = value; } }

        };

        // max payload unionised with other types
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi, Pack = 1)]
        public unsafe struct MessageStruct {
            [FieldOffset(0)]
            public HeaderStruct header; // size 7
            /// <summary>
            /// The payload starts right after the seven header bytes and holds 26 bytes. The extra
            /// byte past MAX_PAYLOAD lets a full string keep a trailing zero; 7 + 26 = 33 bytes,
            /// which matches dataall.
            /// </summary>
            [FieldOffset(HEADER_SIZE)]
            public fixed byte data[MAX_PAYLOAD + 1];
            /// <summary>
            /// This overlays the header and payload from offset 0, so the same 33 bytes can be seen
            /// as one flat buffer.
            /// </summary>
            [FieldOffset(0)]
            public fixed byte dataall[MAX_MESSAGE_LENGTH + 1];
            public HeaderStruct Header { get { return this.header; } set { this.header = value; } }

        }
        public MessageStruct Msg;
        /// <summary>
        /// Bytemsg is pinned so the collector cannot move it while PtrToStructure reads from its
        /// address. The handle is freed right after the copy, and the whole Msg is replaced by the
        /// bytes in Bytemsg.
        /// </summary>
        public void ByteArrayToMessage()
        {
            GCHandle pinnedPacket = GCHandle.Alloc(Bytemsg, GCHandleType.Pinned);
            Msg = (MessageStruct)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(MessageStruct));
            pinnedPacket.Free();
        
        }
        /// <summary>
        /// The struct is marshalled into unmanaged memory and then copied to a new managed array of
        /// Marshal.SizeOf bytes. The buffer is freed before returning, so the caller owns only the
        /// array.
        /// </summary>
        public byte[] MessageToByteArray()
        {
            int rawsize = Marshal.SizeOf(Msg);
            byte[] rawdatas = new byte[rawsize];

            IntPtr ptr = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(Msg, ptr, true);
            Marshal.Copy(ptr, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(ptr);
            return rawdatas;


        }
        public string getMessageString() 
        {
            // This text is returned for P_CUSTOM and for any type value not handled below.
            string s="unsuported";
           
            switch(this.Msg.Header.PayloadType)
            {
                case (byte)PayloadType.P_STRING:
                    unsafe
                    {
                        fixed (byte* pbyte = this.Msg.data)
                        {

                            // The header length is capped at MAX_PAYLOAD, so a corrupt length can
                            // never read past the payload buffer.
                            int len = Math.Min((int)this.Msg.header.Length, MAX_PAYLOAD);
                            // Get a byte array that contains the char data.
                            byte[] data = new byte[len];
                            Marshal.Copy(
                                (IntPtr)pbyte,
                                data, // Dest
                                0, // Starting index in the Dest array.
                                len  // Number of bytes to copy
                                );
                            // Convert the byte array to a string.
                            s = Encoding.UTF8.GetString(data, 0, data.Length);
                        }
                    }
                    break;
                case (byte)PayloadType.P_BYTE:
                    unsafe
                    {
                        fixed (byte* pbyte = this.Msg.data)
                        {
                            s = (*pbyte).ToString();
                        }
                    }
                    
                    break;
                case (byte)PayloadType.P_INT16:
                    unsafe
                    {
                        fixed (byte* pbyte = this.Msg.data)
                        {
                            // The payload is little-endian. The Int16 cast reinterprets the sign
                            // bit, so bytes FF FF give -1, not 65535.
                            s = ((Int16)(*(pbyte) | (*(pbyte + 1) << 8))).ToString();
                        }
                    }
                    break;
                case (byte)PayloadType.P_UINT16:
                    unsafe
                    {
                        fixed (byte* pbyte = this.Msg.data)
                        {
                            // Little-endian unsigned value: bytes 34 12 give 0x1234 = 4660.
                            UInt16 payload = (UInt16)((*(pbyte + 1) << 8) + (*(pbyte)));

                            s = payload.ToString();
                        }
                    }
                    break;
                case (byte)PayloadType.P_ULONG32:
                    unsafe
                    {
                        fixed (byte* pbyte = this.Msg.data)
                        {
                            // The low byte comes first: bytes 78 56 34 12 give 0x12345678.
                            UInt32 payload =
                                ((UInt32)(*(pbyte + 3)) << 24) +
                                ((UInt32)(*(pbyte + 2)) << 16) +
                                ((UInt32)(*(pbyte + 1)) << 8) +
                                (*(pbyte));
                            s = payload.ToString();
                        }
                    }
                    break;
                case (byte)PayloadType.P_LONG32:
                    unsafe
                    {
                        fixed (byte* pbyte = this.Msg.data)
                        {
                            // Shifting the top byte by 24 into an int sets the sign bit, so bytes
                            // FF FF FF FF give -1.
                            Int32 payload =
                                ((*(pbyte + 3)) << 24) +
                                ((*(pbyte + 2)) << 16) +
                                ((*(pbyte + 1)) << 8) +
                                (*(pbyte));
                            s = payload.ToString();
                        }
                    }
                    break;
                case (byte)PayloadType.P_FLOAT32:

                    unsafe
                    {
                        fixed (byte* pbyte = this.Msg.data)
                        {

                            // Get a byte array that contains the float data.
                            byte[] data = new byte[4];
                            Marshal.Copy(
                                (IntPtr)pbyte,
                                data, // Dest
                                0, // Starting index in the Dest array.
                                4  // Number of bytes to copy
                                );

                            // Convert the byte array to a float.
                            float[] payload = new float[1];
                            // The four raw bytes are reinterpreted in the machine's byte order as
                            // a single float.
                            Buffer.BlockCopy(data, 0, payload, 0, 4);

                            // The byte after the float gives the number of decimals. For example,
                            // 2 yields format "n2", so 21.5 prints as "21.50" with group
                            // separators for the current culture.
                            byte fractions = *(pbyte + 4);
                            string format = string.Format("n{0}", fractions);

                            s = payload[0].ToString(format);
                        }
                    }
                    break;
                default:
                    break;
                
            }
            return s;
        }

        // calls for supported messages
        public unsafe MyMessage Set(byte value) //UInt8
        {
            
            // Only the first payload byte is written; any bytes left by an earlier payload stay in
            // the buffer.
            this.Msg.header.Length = 1;
            this.Msg.header.PayloadType = (byte)PayloadType.P_BYTE;
            fixed (byte* pbyte = this.Msg.data)
            {
                *pbyte = value;
            }
            return this;
        }
        public unsafe MyMessage Set(string value)
        {
            // Strings longer than MAX_PAYLOAD are cut to 25 characters. A null value throws on
            // .Length.
            this.Msg.header.Length = (byte)Math.Min(value.Length, MAX_PAYLOAD);
            this.Msg.header.PayloadType = (byte)PayloadType.P_STRING;
            fixed (byte* pbyte = this.Msg.data)
            {
                for (byte i = 0; i < this.Msg.header.Length;i++ )
                {
                    // Each char is cast to byte, so only its low eight bits are stored; characters
                    // above 255 lose their upper bits.
                    pbyte[i] = (byte)(value[i]);
                }
                // The rest of the 26-byte payload is zeroed, including the final byte, so no stale
                // data follows the text.
                for (byte i = this.Msg.header.Length; i < MAX_PAYLOAD+1; i++)
                {
                    pbyte[i] = 0;
                }
            }
            return this;
        }
         public unsafe MyMessage Set(UInt32 value) //UInt32
        {
            // These return this so that settings can be chained. Bytes after the first four are
            // left untouched.
            this.Msg.header.Length = 4;
            this.Msg.header.PayloadType = (byte)PayloadType.P_ULONG32;
            fixed (byte* pbyte = this.Msg.data)
            {
                *(pbyte + 0) =(byte)(value & 0xFF);
                *(pbyte + 1) = (byte)(value >> 8 & 0xFF);
                *(pbyte + 2) = (byte)(value >> 16 & 0xFF);
                *(pbyte + 3) = (byte)(value >> 24 & 0xFF);
            }
            return this;
        }
         /// <summary>
         /// This is the 33-byte raw buffer that ByteArrayToMessage reads; it is the same size as
         /// dataall.
         /// </summary>
         public byte[] Bytemsg = new byte[MAX_MESSAGE_LENGTH + 1];
    }
    
}
