/*
 * Stand-in for the ANT USB receiver and its managed .NET library (a device, not rebuilt here).
 * It holds only the members that ANTObject calls. The radio is replaced by a replay file named by
 * the environment variable ANT_REPLAY; without it, or when the file does not exist, the device
 * constructor throws as the real one does when no receiver is plugged in.
 *
 * Replay file: one message a line, "DELAY_MS CHANNEL MESSAGE_ID BYTES...", DELAY_MS in decimal
 * milliseconds to wait after the previous line, CHANNEL a channel number or "dev", MESSAGE_ID and
 * BYTES in hex; "#" starts a comment. A channel's message gets the channel number followed by BYTES
 * as its contents; a "dev" message goes to deviceResponse with BYTES as its contents. Lines for a
 * channel that is not open are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace ANT_Managed_Library
{
    public static class ANT_ReferenceLibrary
    {
        public enum ChannelType : byte
        {
            BASE_Slave_Receive_0x00 = 0x00,
        }

        public enum ANTMessageID : byte
        {
            VERSION_0x3E = 0x3E,
            RESPONSE_EVENT_0x40 = 0x40,
            BROADCAST_DATA_0x4E = 0x4E,
            ACKNOWLEDGED_DATA_0x4F = 0x4F,
            BURST_DATA_0x50 = 0x50,
            EXT_BROADCAST_DATA_0x5D = 0x5D,
            EXT_ACKNOWLEDGED_DATA_0x5E = 0x5E,
            EXT_BURST_DATA_0x5F = 0x5F,
            RX_EXT_MESGS_ENABLE_0x66 = 0x66,
            STARTUP_MESG_0x6F = 0x6F,
        }

        public enum ANTEventID : byte
        {
            RESPONSE_NO_ERROR_0x00 = 0x00,
            EVENT_RX_SEARCH_TIMEOUT_0x01 = 0x01,
            EVENT_RX_FAIL_0x02 = 0x02,
            EVENT_TRANSFER_RX_FAILED_0x04 = 0x04,
            EVENT_TRANSFER_TX_COMPLETED_0x05 = 0x05,
            EVENT_TRANSFER_TX_FAILED_0x06 = 0x06,
            EVENT_CHANNEL_CLOSED_0x07 = 0x07,
            EVENT_RX_FAIL_GO_TO_SEARCH_0x08 = 0x08,
            EVENT_CHANNEL_COLLISION_0x09 = 0x09,
            EVENT_TRANSFER_TX_START_0x0A = 0x0A,
            CHANNEL_IN_WRONG_STATE_0x15 = 0x15,
            CHANNEL_NOT_OPENED_0x16 = 0x16,
            CHANNEL_ID_NOT_SET_0x18 = 0x18,
            CLOSE_ALL_CHANNELS_0x19 = 0x19,
            TRANSFER_IN_PROGRESS_0x1F = 0x1F,
            TRANSFER_SEQUENCE_NUMBER_ERROR_0x20 = 0x20,
            TRANSFER_IN_ERROR_0x21 = 0x21,
            INVALID_MESSAGE_0x28 = 0x28,
            INVALID_LIST_ID_0x30 = 0x30,
            INVALID_SCAN_TX_CHANNEL_0x31 = 0x31,
            INVALID_PARAMETER_PROVIDED_0x33 = 0x33,
            EVENT_QUE_OVERFLOW_0x35 = 0x35,
        }

        // Reset causes of the startup message, as bits of its first byte (0 is a power-on reset).
        public enum StartupMessage : byte
        {
            RESET_POR = 0x00,
            RESET_RST = 0x01,
            RESET_WDT = 0x02,
            RESET_CMD = 0x20,
            RESET_SYNC = 0x40,
            RESET_SUSPEND = 0x80,
        }
    }

    public class ANT_Response
    {
        public struct ANT_ChannelID
        {
            public ushort deviceNumber;
            public byte deviceTypeID;
            public byte transmissionTypeID;
        }

        public byte responseID;
        public byte antChannel;
        public byte[] messageContents;

        public ANT_Response(byte responseID_arg, byte antChannel_arg, byte[] messageContents_arg)
        {
            responseID = responseID_arg;
            antChannel = antChannel_arg;
            messageContents = messageContents_arg;
        }

        // The 8 data bytes after the channel byte.
        public byte[] getDataPayload()
        {
            byte[] payload = new byte[8];
            Array.Copy(messageContents, 1, payload, 0, Math.Min(8, messageContents.Length - 1));
            return payload;
        }

        public ANT_ReferenceLibrary.ANTMessageID getMessageID()
        {
            return (ANT_ReferenceLibrary.ANTMessageID)messageContents[1];
        }

        public ANT_ReferenceLibrary.ANTEventID getChannelEventCode()
        {
            return (ANT_ReferenceLibrary.ANTEventID)messageContents[2];
        }

        // An extended data message carries a flag byte and the sender's channel ID after the payload.
        public bool isExtended()
        {
            return messageContents.Length > 9 && (messageContents[9] & 0x80) != 0;
        }

        public ANT_ChannelID getDeviceIDfromExt()
        {
            ANT_ChannelID id = new ANT_ChannelID();
            id.deviceNumber = (ushort)(messageContents[10] + messageContents[11] * 256);
            id.deviceTypeID = messageContents[12];
            id.transmissionTypeID = messageContents[13];
            return id;
        }

        // The sequence number sits in the upper three bits of a burst message's channel byte.
        public byte getBurstSequenceNumber()
        {
            return (byte)((messageContents[0] & 0xE0) >> 5);
        }
    }

    public class ANT_Channel
    {
        public delegate void ChannelResponseHandler(ANT_Response response);
        public event ChannelResponseHandler channelResponse;

        private readonly ANT_Device device;
        internal readonly byte number;
        internal volatile bool open;

        internal ANT_Channel(ANT_Device device_arg, byte number_arg)
        {
            device = device_arg;
            number = number_arg;
        }

        public bool assignChannel(ANT_ReferenceLibrary.ChannelType channelType, byte networkNumber, uint responseWaitTime)
        {
            return true;
        }

        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceTypeID, byte transmissionTypeID, uint responseWaitTime)
        {
            return true;
        }

        public bool setChannelFreq(byte RFFreqOffset, uint responseWaitTime)
        {
            return true;
        }

        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime)
        {
            return true;
        }

        public bool openChannel(uint responseWaitTime)
        {
            open = true;
            device.startReplay();
            return true;
        }

        public bool closeChannel()
        {
            open = false;
            return true;
        }

        internal void raise(ANT_Response response)
        {
            ChannelResponseHandler handler = channelResponse;
            if (handler != null) handler(response);
        }
    }

    public class ANT_Device
    {
        public delegate void DeviceResponseHandler(ANT_Response response);
        public event DeviceResponseHandler deviceResponse;

        private readonly string replayFile;
        private readonly Dictionary<byte, ANT_Channel> channels = new Dictionary<byte, ANT_Channel>();
        private Thread replayThread;
        private volatile bool shutDown;

        public ANT_Device()
        {
            replayFile = Environment.GetEnvironmentVariable("ANT_REPLAY");
            if (string.IsNullOrEmpty(replayFile) || !File.Exists(replayFile))
                throw new InvalidOperationException("No ANT USB device found");
        }

        public ANT_Channel getChannel(int num)
        {
            lock (channels)
            {
                ANT_Channel channel;
                if (!channels.TryGetValue((byte)num, out channel))
                {
                    channel = new ANT_Channel(this, (byte)num);
                    channels[(byte)num] = channel;
                }
                return channel;
            }
        }

        public void ResetSystem()
        {
            raise(new ANT_Response((byte)ANT_ReferenceLibrary.ANTMessageID.STARTUP_MESG_0x6F, 0,
                new byte[] { (byte)ANT_ReferenceLibrary.StartupMessage.RESET_CMD }));
        }

        public void ResetUSB()
        {
        }

        public bool setNetworkKey(byte netNumber, byte[] networkKey, uint responseWaitTime)
        {
            return true;
        }

        public static void shutdownDeviceInstance(ref ANT_Device deviceToShutdown)
        {
            if (deviceToShutdown != null) deviceToShutdown.shutDown = true;
            deviceToShutdown = null;
        }

        internal void startReplay()
        {
            lock (channels)
            {
                if (replayThread != null) return;
                replayThread = new Thread(replay);
                replayThread.IsBackground = true;
                replayThread.Start();
            }
        }

        private void raise(ANT_Response response)
        {
            DeviceResponseHandler handler = deviceResponse;
            if (handler != null) handler(response);
        }

        private void replay()
        {
            foreach (string rawLine in File.ReadLines(replayFile))
            {
                string line = rawLine.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                Thread.Sleep(int.Parse(parts[0], CultureInfo.InvariantCulture));
                if (shutDown) return;

                byte messageID = byte.Parse(parts[2], NumberStyles.HexNumber);
                List<byte> bytes = new List<byte>();
                for (int i = 3; i < parts.Length; i++)
                    bytes.Add(byte.Parse(parts[i], NumberStyles.HexNumber));

                if (parts[1] == "dev")
                {
                    raise(new ANT_Response(messageID, 0, bytes.ToArray()));
                    continue;
                }
                ANT_Channel channel;
                lock (channels)
                {
                    channels.TryGetValue(byte.Parse(parts[1], CultureInfo.InvariantCulture), out channel);
                }
                if (channel == null || !channel.open) continue;
                bytes.Insert(0, channel.number);
                channel.raise(new ANT_Response(messageID, channel.number, bytes.ToArray()));
            }
        }
    }
}
