/*
 * Static radio calls that take an IntPtr handle and ignore every argument: the void calls do
 * nothing, and the rest return fixed values, so callers see setup and writes succeed but never see
 * incoming data.
 */
using System;

namespace MySensorsDriver
{
   public class RF24_wrap {
  
    /// <summary>
    /// Returns the handle value 1 whatever pins and speed are given; no other call checks the
    /// handle it receives.
    /// </summary>
    public static IntPtr new_RF24_2(byte _cepin, byte _cspin, uint spispeed) {
      return (IntPtr)1;
    }

    public static void RF24_begin(IntPtr jarg1) {
    }

    public static void RF24_startListening(IntPtr jarg1) {

    }

    public static void RF24_stopListening(IntPtr jarg1) {

    }

    /// <summary>
    /// Reports success for any buffer, length and multicast flag without reading them.
    /// </summary>
    public static bool RF24_write_1(IntPtr jarg1, byte[] jarg2, byte jarg3, bool multicast) {
        return true;
    }

    public static bool RF24_available_0(IntPtr jarg1) {
        // No radio, so nothing is ever received: the queue is always empty.
        return false;
    }

    /// <summary>
    /// Returns true but leaves the buffer unchanged, so a caller that reads anyway keeps the bytes
    /// it already held.
    /// </summary>
    public static bool RF24_read(IntPtr jarg1, byte[] jarg2, byte jarg3) {
        return true;
    }

    public static void RF24_openWritingPipe(IntPtr jarg1, long jarg2) {

    }

    public static void RF24_openReadingPipe(IntPtr jarg1, byte jarg2, long jarg3) {

    }

    public static void RF24_closeReadingPipe(IntPtr jarg1, byte jarg2) {

    }

    public static void RF24_setRetries(IntPtr jarg1, byte jarg2, byte jarg3) {

    }

    public static void RF24_setChannel(IntPtr jarg1, byte jarg2) {

    }

    /// <summary>
    /// Always 0, which fits the empty queue the availability checks report.
    /// </summary>
    public static byte RF24_getDynamicPayloadSize(IntPtr jarg1) {
        return 0;
    }

    public static void RF24_enableAckPayload(IntPtr jarg1) {

    }

    public static void RF24_enableDynamicPayloads(IntPtr jarg1) {

    }

    public static bool RF24_isPVariant(IntPtr jarg1) {
        return true;
    }
    
    public static void RF24_setAutoAck_0(IntPtr jarg1, bool jarg2) {

    }

    public static void RF24_setPALevel(IntPtr jarg1, int jarg2) {

    }

    public static bool RF24_setDataRate(IntPtr jarg1, int jarg2) {
      return true;
    }

    public static void RF24_setCRCLength(IntPtr jarg1, int jarg2) {

    }

    public static void RF24_printDetails(IntPtr jarg1) {

    }

    /// <summary>
    /// The pipe number passed by reference is left unchanged.
    /// </summary>
    public static bool RF24_available_1(IntPtr jarg1, ref byte jarg2) {
      return false;
    }

    public static void RF24_writeAckPayload(IntPtr jarg1, byte jarg2, ref byte jarg3, byte jarg4) {
 
    }

    public static bool RF24_testCarrier(IntPtr jarg1) {
      return false;
    }

    public static void delete_RF24(IntPtr jarg1) {
 
    }

    public static void RF24_setAutoAck_1(IntPtr jarg1, byte jarg2, bool jarg3) {
 
    }
  }
}
