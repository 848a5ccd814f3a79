/*
 * Connects to an ANT USB receiver and runs up to two receive channels, one for a heart-rate strap
 * and one for a foot sensor. It turns their broadcast pages into beat intervals, heart rate, step
 * counts and cadence. The constructor opens the data files, Init gets the device and channels and
 * attaches handlers, and Start resets the receiver and configures and opens each channel; Start
 * relies on the channels Init fetched. The library then calls the two channel handlers and
 * DeviceResponse, which share start_time, the logs and the file writers and raise events. A
 * Windows Forms timer sums steps per interval, and Stop releases the device and closes the files.
 */
using System;
using System.Text;
using ANT_Managed_Library;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace Ant_HR_App
{    
    /// <summary>
    /// Holds all radio and counting state for one session. Each instance opens its own receiver,
    /// but the file writers are static, so a new instance replaces the writers of an earlier one.
    /// </summary>
    class ANTObject
    {
        /// <summary>
        /// Passed to getChannel for the heart-rate channel. It is never assigned in this class, so
        /// it keeps the default value zero; the foot channel is always fetched as channel 1.
        /// </summary>
        readonly byte USER_ANT_CHANNEL;

        readonly byte CHANNEL_TYPE_INVALID = 2;
        /// <summary>
        /// The period and the radio frequency below are shared by both channels and are sent
        /// unchanged in Start.
        /// </summary>
        ushort USER_CHANNEL_PERIOD = 8070;
        byte USER_RADIOFREQ = 57;                                            
        readonly ushort USER_DEVICENUM;                                            //user defined, specific to your sensor, check the user manual for the sensor that you're using
        readonly byte USER_DEVICETYPE;                                       //user defined, specific to your sensor
        readonly byte USER_TRANSTYPE;                                        //user defined, specific to your sensor
        /// <summary>
        /// Sent to the receiver under USER_NETWORK_NUM in Start, before any channel is assigned to
        /// that network.
        /// </summary>
        byte[] USER_NETWORK_KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Network number used both when setting the key and when assigning each channel, so the
        /// two must match.
        /// </summary>
        readonly byte USER_NETWORK_NUM;
        /// <summary>
        /// Log collects setup and heart-channel messages, LogFP foot-channel messages and LogDevice
        /// receiver-wide messages. Text is only ever appended and nothing here clears them.
        /// </summary>
        public string Log = "";
        public string LogFP = "";
        public string LogDevice = "";
        private ANT_Device device0;
        private ANT_Channel channel0;
        private ANT_Channel channel1;
        /// <summary>
        /// Both channels are assigned as receive-only slaves with this type; Start sets it again
        /// before use.
        /// </summary>
        private ANT_ReferenceLibrary.ChannelType channelType = ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00;
        /// <summary>
        /// When true, every broadcast payload is appended to the channel's log as hex bytes.
        /// </summary>
        private bool debug = false;
        /// <summary>
        /// Last sequence byte (payload byte 6) from the strap. It starts at 0, so a first packet
        /// with 0 is dropped as a repeat; the first packet kept only sets this byte and
        /// old_RR_peak, and no beat is accepted or counted as lost before it.
        /// </summary>
        private byte oldByte = 0;
        private DateTime current_time;
        private DateTime start_time;
        private double total_time;
        /// <summary>
        /// True until the first beat is accepted. Start has a parameter with the same name that
        /// hides this field, so only ChannelResponseHR clears it.
        /// </summary>
        private bool startRR = true;
        /// <summary>
        /// Strap event time in ms of the first accepted beat; every later belt time is measured
        /// from it.
        /// </summary>
        private double start_time_on_belt = 0;
        private int timerInterval = 10000;
        private double curTime = 0;
        /// <summary>
        /// Number of times the strap's 16-bit event time has wrapped. Each wrap is worth 64000 ms,
        /// that is 65536 ticks of 1/1024 s.
        /// </summary>
        private int belt_turn = 0;
        private double current_time_on_belt = 0;
        /// <summary>
        /// Raw strap event times in ms of the current and previous packet, before wrap correction;
        /// their difference is the beat interval.
        /// </summary>
        private double new_RR_peak = 0;
        private double old_RR_peak = 0;
        private double cur_RR_interval = 0;
        /// <summary>
        /// Heart rate as the strap reports it in payload byte 7.
        /// </summary>
        private int curHR = 0;
        /// <summary>
        /// Always true here, so the data files are opened in the constructor and written on every
        /// reading.
        /// </summary>
        bool storeDebugFile = true;
        static StreamWriter myFile_RR_intervals;
        static StreamWriter myFile_Steps;
        static StreamWriter myFile_Cadence;
        /// <summary>
        /// Running count of packets whose sequence byte skipped ahead; it is public and also sent
        /// with Missed_RR_Interval_Event.
        /// </summary>
        public int lost_packet = 0;
        int prev_belt_turn = 0;
        bool first_footpod_packet = true;
        /// <summary>
        /// Step state: the first stride byte seen, the last stride byte (-1 until the first page-1
        /// packet), the steps between two packets, their running sum, and the sum at the last timer
        /// tick.
        /// </summary>
        int init_num_of_steps = 0;
        int total_num_of_steps = 0;
        int curent_num_of_steps = -1;
        int num_of_steps = 0;
        int previous_num_of_steps = 0;
        /// <summary>
        /// Belt time in ms of the last accepted beat, used to detect a missed wrap and gaps over 3
        /// s.
        /// </summary>
        double previous_time = 0;
        /// <summary>
        /// Ticks on the UI thread's message loop. It is not started here; startTimer starts it.
        /// </summary>
        System.Windows.Forms.Timer timer_step_agregate = new System.Windows.Forms.Timer();
        string file_name;
        /// <summary>
        /// Remember which channels were requested so Stop closes only the writers that were opened.
        /// </summary>
        bool useRRgl = false;
        bool useFPgl = false;

        /// <summary>
        /// Each event is raised from within the handlers below, on the thread that calls them, and
        /// is checked for null before raising.
        /// </summary>
        public event EventHandler<RR_Interval_Detected> RR_Interval_Detected_Event;
        public event EventHandler<First_RR_Interval_Detected> First_RR_Interval_Detected_Event;
        public event EventHandler<Steps_Detected> Steps_Detected_Event;
        public event EventHandler<Steps_Agregated> Steps_Agregated_Event;
        public event EventHandler<Cadence_Detected> Cadence_Detected_Event;
        public event EventHandler<Missed_RR_Interval> Missed_RR_Interval_Event;
        public event EventHandler<Debug> Debug_Event;
        

        /// <summary>
        /// useRR and useFP choose the channels, and the two ids are the device numbers each channel
        /// searches for. The files are opened first, so their header lines come before any data and
        /// the writers exist when the first packet arrives.
        /// </summary>
        public ANTObject(bool useRR, bool useFP, ushort hr_device_id, ushort fp_device_id)
        {
            useRRgl = useRR;
            useFPgl = useFP;
            if (storeDebugFile)
            {
                // One timestamp is stored on MainForm and reused for every file name, so all files
                // of one session share a prefix. The data folder is relative to the working
                // directory and must exist, or the StreamWriter constructor throws.
                MainForm.dateForName = DateTime.Now;
                if (useRR)
                {
                    myFile_RR_intervals = new StreamWriter("data\\" + MainForm.dateForName.ToString("yyyyMMdd_HHmmss") + "_RR.txt");
                    // Columns: seconds since the first beat, and the beat interval in ms.
                    myFile_RR_intervals.WriteLine("t,rr");
                }

                if (useFP)
                {
                    myFile_Steps = new StreamWriter("data\\" + MainForm.dateForName.ToString("yyyyMMdd_HHmmss") + "_ST.txt");
                    // Columns: whole seconds since start_time, and the steps counted in one timer
                    // interval.
                    myFile_Steps.WriteLine("t,steps");
                    myFile_Cadence = new StreamWriter("data\\" + MainForm.dateForName.ToString("yyyyMMdd_HHmmss") + "_CD.txt");
                    // Columns: seconds since start_time, and the cadence byte.
                    myFile_Cadence.WriteLine("t,cadence");
                }
            }

            // Attached once here. Ticks begin only after startTimer.
            timer_step_agregate.Tick += new EventHandler(timer_step_agregate_Tick);

            // Init must come before Start because Start configures channel0 and channel1, which
            // Init fetches. Errors in either are written to Log and not thrown to the caller.
            Init(useRR, useFP);
            Start(useRR, useFP, hr_device_id, fp_device_id);
        }

        //Must be executed at the exit or when the ANT stick has to be reinitialized!
        public void Stop()
        {            
            // Resets the receiver and its USB link, then shuts the instance down through a
            // reference to device0, and only then closes the files. An exception at any step is
            // caught and discarded; the files are closed even when the receiver's steps fail.
            try
            {
                try
                {
                    device0.ResetSystem();
                    device0.ResetUSB();
                    ANT_Device.shutdownDeviceInstance(ref device0);
                }
                finally
                {
                    if (useRRgl)
                    {
                        myFile_RR_intervals.Close();
                    }
                    if (useFPgl)
                    {
                        myFile_Steps.Close();
                        myFile_Cadence.Close();
                    }
                }
            }
            catch (Exception)
            {

            }
        }        

        /// <summary>
        /// Creates the device if needed, fetches the requested channels and attaches their response
        /// handlers. Errors are written to Log.
        /// </summary>
        private void Init(bool initRR, bool initFP)
        {
            try
            {
                // An existing device is reused, so a second call does not open another receiver.
                // If the ANT_Device constructor throws, device0 stays null and the catch writes
                // the no-device message.
                if (device0 == null)
                {
                    device0 = new ANT_Device();
                }
                device0.deviceResponse += new ANT_Device.DeviceResponseHandler(DeviceResponse);

                if (initRR)
                {
                    channel0 = device0.getChannel(USER_ANT_CHANNEL);
                    channel0.channelResponse += new ANT_Channel.ChannelResponseHandler(ChannelResponseHR);
                    Log = Log + "\r\nInitialization was successful for channel0!";
                }
                if (initFP)
                {
                    // The foot channel is always receiver channel 1, whatever USER_ANT_CHANNEL
                    // holds.
                    channel1 = device0.getChannel(1);
                    channel1.channelResponse += new ANT_Channel.ChannelResponseHandler(ChannelResponseFP);
                    Log = Log + "\r\nInitialization was successful for channel1!";
                }
            }
            catch (Exception e)
            {
                if (device0 == null)
                    Log = Log + "Could not connect to any devices, ensure an ANT device is connected to your system and try again.";
                else
                    Log = Log + "Error connecting to ANT: " + e.Message;
            }
        }

        /// <summary>
        /// Each library call waits up to 500 ms for the receiver's reply and throws on failure. A
        /// single catch records the message, so the first failure also skips every later step,
        /// including the whole foot channel when the heart channel fails.
        /// </summary>
        private void Start(bool startRR, bool startFP, ushort hr_device_id, ushort fp_device_id)
        {
            channelType = ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00;
            start_time = DateTime.Now;

            try
            {
                //Reset the module for a clean start
                Log = Log + "\r\nResetting module...";
                device0.ResetSystem();                                          //soft reset
                //sleep for 500ms after a reset
                Thread.Sleep(500);
                //Set the network Key of the network
                if (device0.setNetworkKey(USER_NETWORK_NUM, USER_NETWORK_KEY, 500))
                    Log = Log + "\r\nNetwork Key Set";
                else
                    throw new Exception("Set Network Key operation failed");

                // startRR here is the parameter, not the field of the same name.
                if (startRR)
                {
                    //assign the channel channel as slave
                    if (channel0.assignChannel(channelType, USER_NETWORK_NUM, 500))
                        Log = Log + "\r\nChannel Assigned";
                    else
                        throw new Exception("Channel assignment operation failed.");
                    //set the device number and device Type of the device we want to receive from
                    if (channel0.setChannelID(hr_device_id, false, USER_DEVICETYPE, USER_TRANSTYPE, 500))
                        Log = Log + "\r\nChannel ID Set";
                    else
                        throw new Exception("Set Channel ID operation failed.");
                    //set Radio frequency
                    if (channel0.setChannelFreq(USER_RADIOFREQ, 500))
                        Log = Log + "\r\nRadio Frequency set";
                    else
                        throw new Exception("Set RF Frequency operation failed.");
                    //set channel period
                    if (channel0.setChannelPeriod(USER_CHANNEL_PERIOD, 500))
                        Log = Log + "\r\nChannel Period set";
                    else
                        throw new Exception("Set Channel Period operation failed.");
                    //open the channel
                    if (channel0.openChannel(500))
                        Log = Log + "\r\nChannel opened";
                    else
                        throw new Exception("Open Channel operation failed.");
                }
                

                // Same sequence as the heart channel, but with the foot sensor's device number.
                // Both channels share the network, frequency, period, device type and transmission
                // type.
                if (startFP)
                {
                    //assign the channel channel as slave
                    if (channel1.assignChannel(channelType, USER_NETWORK_NUM, 500))
                        Log = Log + "\r\nChannel Assigned";
                    else
                        throw new Exception("Channel assignment operation failed.");
                    //set the device number and device Type of the device we want to receive from
                    if (channel1.setChannelID(fp_device_id, false, USER_DEVICETYPE, USER_TRANSTYPE, 500))
                        Log = Log + "\r\nChannel ID Set";
                    else
                        throw new Exception("Set Channel ID operation failed.");
                    //set Radio frequency
                    if (channel1.setChannelFreq(USER_RADIOFREQ, 500))
                        Log = Log + "\r\nRadio Frequency set";
                    else
                        throw new Exception("Set RF Frequency operation failed.");
                    //set channel period
                    if (channel1.setChannelPeriod(USER_CHANNEL_PERIOD, 500))
                        Log = Log + "\r\nChannel Period set";
                    else
                        throw new Exception("Set Channel Period operation failed.");
                    //open the channel
                    if (channel1.openChannel(500))
                        Log = Log + "\r\nChannel opened";
                    else
                        throw new Exception("Open Channel operation failed.");
                }
            }
            catch (Exception e)
            {
                // The failure shows only in Log; the constructor still returns normally.
                Log = Log + e.Message + "\r\n";
            }
        }

        /**
         * If anything appears in the channel response, do something with it here
         **/
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void ChannelResponseHR(ANT_Response response)
        {
            // The Synchronized attribute locks this instance for the whole call, so
            // ChannelResponseHR and ChannelResponseFP never run at once. The outer try keeps
            // exceptions from reaching the library's callback.
            try
            {

                ANT_Response.ANT_ChannelID chanID;
                ANT_ReferenceLibrary.ANTMessageID msgId = (ANT_ReferenceLibrary.ANTMessageID)response.responseID;
                // Response events are channel status and are only logged, except a closed channel.
                // Data messages carry the strap's pages.
                switch (msgId)
                {
                    case ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                        {
                            switch (response.getChannelEventCode())
                            {
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_SEARCH_TIMEOUT_0x01:
                                    Log = Log + "\r\nSearch Timeout on channel " + response.antChannel.ToString();
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02:
                                    Log = Log + "Rx Fail on channel" + response.antChannel.ToString() + "\r\n";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_RX_FAILED_0x04:
                                    Log = Log + "Burst receive has failed\r\n";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05:
                                    Log = Log + "Transfer Completed\r\n";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_FAILED_0x06:
                                    Log = Log + "\r\nTransfer Failed";
                                    break;
                                // Reopens the channel in place: it closes it, waits 500 ms, then
                                // retries openChannel every 500 ms with no limit. The instance
                                // lock is held while this loops, so foot packets wait until the
                                // channel reopens.
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07:
                                    Log = Log + "\r\nChannel Closed";
                                    channel0.closeChannel();
                                    Thread.Sleep(500);
                                    Log = Log + "\r\nTrying to open channel again";
                                    while (!channel0.openChannel(500))
                                    {
                                        Thread.Sleep(500);
                                    }

                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08:
                                    Log = Log + "\r\nGo to Search";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_COLLISION_0x09:
                                    Log = Log + "\r\nChannel Collision";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_START_0x0A:
                                    Log = Log + "\r\nBurst Started";
                                    break;
                                default:
                                    Log = Log + "\r\nUnknown Channel(" + response.antChannel.ToString() + ") Event " + (byte)response.getChannelEventCode();
                                    break;
                            };
                            break;
                        }
                    case ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
                    case ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F:
                    case ANT_ReferenceLibrary.ANTMessageID.BURST_DATA_0x50:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_BURST_DATA_0x5F:
                        {
                            try
                            {
                                // Extended messages carry the sender's channel ID, which is only
                                // logged.
                                if (response.isExtended())
                                {
                                    chanID = response.getDeviceIDfromExt();
                                    Log = Log + "Chan ID(" + chanID.deviceNumber + "," + chanID.deviceTypeID + "," + chanID.transmissionTypeID + ") - ";
                                }
                                // Only the plain and extended broadcast messages are decoded;
                                // acknowledged and burst data are just logged.
                                if ((msgId == ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E) || (msgId == ANT_ReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D))
                                {
                                    if (debug)
                                    {
                                        Log = Log + "Rx:(" + response.antChannel.ToString() + "): ";
                                        Log = Log + BitConverter.ToString(response.getDataPayload()) + "\r\n";
                                    }

                                    // A packet repeating the last sequence byte is a rebroadcast
                                    // of the same beat. It is dropped without changing any state.
                                    if (oldByte != response.getDataPayload()[6])
                                    {
                                        // The byte cast keeps the sum in byte range, so 255
                                        // followed by 0 counts as consecutive. Any other jump, for
                                        // example 10 then 13, goes to the lost-packet branch
                                        // once a beat was accepted.
                                        if ((byte)(oldByte + 1) == response.getDataPayload()[6] && (!startRR || old_RR_peak > 0))
                                        {
                                            // The first accepted beat fixes both clocks: the strap
                                            // time that later belt times are measured from, and
                                            // the PC time used for curTime, cadence and the step
                                            // timer.
                                            if (startRR)
                                            {
                                                // Bytes 4 and 5 are a little-endian 16-bit event
                                                // time in 1/1024 s, and multiplying by 1000/1024
                                                // gives ms. For example, raw 2048 becomes 2000.0.
                                                start_time_on_belt = ((response.getDataPayload()[4] + (response.getDataPayload()[5] * 256)) * 1000.0) / 1024.0;
                                                // A wrap since the packet before adds a turn
                                                // below, so the start takes it too and this beat
                                                // is at 0.
                                                if (start_time_on_belt <= old_RR_peak)
                                                {
                                                    start_time_on_belt += 64000;
                                                }
                                                start_time = DateTime.Now;
                                                startRR = false;
                                                if (First_RR_Interval_Detected_Event != null)
                                                    First_RR_Interval_Detected_Event(this, new First_RR_Interval_Detected(start_time_on_belt, start_time));
                                            }


                                            current_time = DateTime.Now;
                                            new_RR_peak = ((response.getDataPayload()[4] + (response.getDataPayload()[5] * 256)) * 1000.0) / 1024.0;
                                            curHR = response.getDataPayload()[7];
                                            
                                            prev_belt_turn = belt_turn;
                                            // The 16-bit time rolls over after 64000 ms, so when
                                            // the new time is not larger than the old one, 64000
                                            // is added. Example: old 63500 and new 300 give 300 +
                                            // 64000 - 63500 = 800 ms, and belt_turn becomes 1.
                                            if (new_RR_peak > old_RR_peak)
                                            {
                                                cur_RR_interval = Math.Round(new_RR_peak - old_RR_peak);
                                            }
                                            else
                                            {
                                                cur_RR_interval = Math.Round(new_RR_peak + 64000.0 - old_RR_peak);
                                                belt_turn++;
                                            }

                                            // Belt time in ms since the first beat, unwrapped with
                                            // belt_turn. For example, a start of 1000 and a new
                                            // time of 500 after one wrap give 500 + 64000 - 1000 =
                                            // 63500.
                                            current_time_on_belt = new_RR_peak + belt_turn * 64000 - start_time_on_belt;
                                            // If the unwrapped time moved backwards, a wrap was
                                            // not counted, for instance after lost packets when
                                            // the new raw time happened to exceed the old one. One
                                            // more turn is added and the time is recomputed.
                                            if (current_time_on_belt < previous_time)
                                            {
                                                belt_turn++;
                                                current_time_on_belt = new_RR_peak + belt_turn * 64000 - start_time_on_belt;
                                            }

                                            // A gap over 3 s between accepted beats raises
                                            // Debug_Event with the raw values. The reading is
                                            // still recorded and reported.
                                            if ((current_time_on_belt - previous_time) / 1000.0 > 3)
                                            {
                                                if (Debug_Event != null)
                                                {
                                                    Debug_Event(this, new Debug("\r\nOld time = " + previous_time + "  New time = " +
                                                                                current_time_on_belt + "   new_RR_peak = " + new_RR_peak + "  belt_turn=" +
                                                                                belt_turn + "  old seq num=" + oldByte + "   new seq num = " + response.getDataPayload()[6] +
                                                                                "  responseID=" + response.responseID));
                                                }
                                            }

                                            if (storeDebugFile)
                                            {
                                                // Writes seconds since the first beat, rounded to
                                                // whole ms, and the interval. For example, 63500.4
                                                // ms is written as 63.5.
                                                myFile_RR_intervals.WriteLine(Math.Round(current_time_on_belt) / 1000.0 + ", " + cur_RR_interval.ToString());
                                            }

                                            current_time = DateTime.Now;

                                            // Seconds since start_time, built from the TimeSpan
                                            // parts. For example, 1 min 2.5 s gives 0.5 + 2 + 60 =
                                            // 62.5.
                                            curTime = (current_time.Subtract(start_time).Milliseconds / 1000.0 + current_time.Subtract(start_time).Seconds + 
                                                       current_time.Subtract(start_time).Minutes * 60 + current_time.Subtract(start_time).Hours * 3600 +
                                                       current_time.Subtract(start_time).Days * 86400);

                                            if (RR_Interval_Detected_Event != null)
                                                RR_Interval_Detected_Event(this, new RR_Interval_Detected(Math.Round(current_time_on_belt) / 1000.0, cur_RR_interval, curTime, curHR));
                                            
                                            // Updated after the event so that the next beat is
                                            // compared with this one.
                                            previous_time = current_time_on_belt;
                                        }
                                        else if (!startRR)
                                        {
                                            // On a skipped sequence the beat is not reported and
                                            // the belt time is not updated. old_RR_peak below
                                            // still moves to this packet, so the next interval is
                                            // measured from it.
                                            lost_packet++;
                                            if (Missed_RR_Interval_Event != null)
                                                Missed_RR_Interval_Event(this, new Missed_RR_Interval(lost_packet, oldByte, response.getDataPayload()[6]));
                                        }

                                        // Runs for both branches, so the next packet is checked
                                        // against this one.
                                        oldByte = response.getDataPayload()[6];
                                        old_RR_peak = ((response.getDataPayload()[4] + (response.getDataPayload()[5] * 256)) * 1000.0) / 1024.0;
                                    }
                                    
                                }
                                else if ((msgId == ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F) || (msgId == ANT_ReferenceLibrary.ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E))
                                {
                                    Log = Log + "Acked Rx:(" + response.antChannel.ToString() + "): ";
                                    
                                }
                                else
                                {
                                    Log = Log + "Burst(" + response.getBurstSequenceNumber().ToString("X2") + ") Rx:(" + response.antChannel.ToString() + "): ";
                                    
                                }
                            }
                            catch (Exception e)
                            {
                                // The inner catch keeps one bad packet, such as a short payload,
                                // from ending processing of later ones.
                                Log = Log + e.Message;
                            }
                            break;
                        }
                    default:
                        {
                            Log = Log + "\r\nUnknown Channel(" + response.antChannel.ToString() + ") Message " + response.responseID;
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                Log = Log + "\r\nChannel response processing failed with exception: " + e.Message;
            }
        }

        /// <summary>
        /// Decodes the foot sensor's data pages. It uses the same lock, message routing and reopen
        /// logic as ChannelResponseHR, but logs to LogFP and works on channel1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void ChannelResponseFP(ANT_Response response)
        {
            try
            {

                ANT_Response.ANT_ChannelID chanID;
                ANT_ReferenceLibrary.ANTMessageID msgId = (ANT_ReferenceLibrary.ANTMessageID)response.responseID;
                switch (msgId)
                {
                    case ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                        {
                            switch (response.getChannelEventCode())
                            {
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_SEARCH_TIMEOUT_0x01:
                                    LogFP = LogFP + "\r\nSearch Timeout on channel " + response.antChannel.ToString();
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02:
                                    LogFP = LogFP + "Rx Fail on channel" + response.antChannel.ToString() + "\r\n";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_RX_FAILED_0x04:
                                    LogFP = LogFP + "Burst receive has failed\r\n";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05:
                                    LogFP = LogFP + "Transfer Completed\r\n";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_FAILED_0x06:
                                    LogFP = LogFP + "\r\nTransfer Failed";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07:
                                    LogFP = LogFP + "\r\nChannel Closed";
                                    // Same unbounded reopen loop as the heart channel, holding the
                                    // instance lock while it runs.
                                    channel1.closeChannel();
                                    Thread.Sleep(500);
                                    LogFP = LogFP + "\r\nTrying to open channel again";
                                    while (!channel1.openChannel(500))
                                    {
                                        Thread.Sleep(500);
                                    }

                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08:
                                    LogFP = LogFP + "\r\nGo to Search";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_COLLISION_0x09:
                                    LogFP = LogFP + "\r\nChannel Collision";
                                    break;
                                case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_START_0x0A:
                                    LogFP = LogFP + "\r\nBurst Started";
                                    break;
                                default:
                                    LogFP = LogFP + "\r\nUnknown Channel(" + response.antChannel.ToString() + ") Event " + (byte)response.getChannelEventCode();
                                    break;
                            };
                            break;
                        }
                    case ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
                    case ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F:
                    case ANT_ReferenceLibrary.ANTMessageID.BURST_DATA_0x50:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_BURST_DATA_0x5F:
                        {
                            try
                            {
                                if (response.isExtended())
                                {
                                    chanID = response.getDeviceIDfromExt();
                                    LogFP = LogFP + "Chan ID(" + chanID.deviceNumber + "," + chanID.deviceTypeID + "," + chanID.transmissionTypeID + ") - ";
                                }
                                if ((msgId == ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E) || (msgId == ANT_ReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D))
                                {
                                    if (debug)
                                    {
                                        LogFP = LogFP + "Rx:(" + response.antChannel.ToString() + "): ";
                                        LogFP = LogFP + BitConverter.ToString(response.getDataPayload()) + "\r\n";
                                    }

                                    // Byte 0 is the page number. Page 1 has a stride counter in
                                    // byte 6 and page 2 has a cadence in byte 3; other pages are
                                    // ignored.
                                    if (response.getDataPayload()[0] == 1)
                                    {
                                        // The first page-1 packet only sets the baseline, so steps
                                        // counted before the session starts are not added.
                                        if (first_footpod_packet)
                                        {
                                            init_num_of_steps = response.getDataPayload()[6];
                                            first_footpod_packet = false;
                                            curent_num_of_steps = init_num_of_steps;
                                        }
                                        else
                                        {
                                            // Byte 6 counts modulo 256. For example, 250 then 3
                                            // gives 256 + 3 - 250 = 9 steps. An unchanged value
                                            // gives 0, and the event is still raised.
                                            if (response.getDataPayload()[6] < curent_num_of_steps)
                                            {
                                                num_of_steps = (256 + response.getDataPayload()[6]) - curent_num_of_steps;
                                            }
                                            else
                                            {
                                                num_of_steps = response.getDataPayload()[6] - curent_num_of_steps;
                                            }

                                            total_num_of_steps += num_of_steps;
                                            curent_num_of_steps = response.getDataPayload()[6];
                                            if (Steps_Detected_Event != null)
                                            {
                                                // The first argument is always 0, followed by the
                                                // steps since the last packet, the running total and
                                                // the PC time.
                                                Steps_Detected_Event(this, new Steps_Detected(0, num_of_steps, total_num_of_steps, DateTime.Now));
                                            }
                                        }                                        
                                    }
                                    else if (response.getDataPayload()[0] == 2)
                                    {                                        
                                        if (storeDebugFile)
                                        {
                                        	// Elapsed seconds from start_time, which Start sets
                                        	// and the first accepted heart-rate beat sets again.
                                        	current_time = DateTime.Now;
                                        	curTime = (current_time.Subtract(start_time).Milliseconds / 1000.0 + current_time.Subtract(start_time).Seconds + 
                                                       current_time.Subtract(start_time).Minutes * 60 + current_time.Subtract(start_time).Hours * 3600 +
                                                       current_time.Subtract(start_time).Days * 86400);
                                            // Writes the cadence byte as an integer after the
                                            // elapsed seconds.
                                            myFile_Cadence.WriteLine(curTime + ", " + response.getDataPayload()[3]);
                                        }
                                        if (Cadence_Detected_Event != null)
                                        {
                                            Cadence_Detected_Event(this, new Cadence_Detected(response.getDataPayload()[3], DateTime.Now));
                                        }
                                    }

                                }
                                else if ((msgId == ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F) || (msgId == ANT_ReferenceLibrary.ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E))
                                {
                                    LogFP = LogFP + "Acked Rx:(" + response.antChannel.ToString() + "): ";

                                }
                                else
                                {
                                    LogFP = LogFP + "Burst(" + response.getBurstSequenceNumber().ToString("X2") + ") Rx:(" + response.antChannel.ToString() + "): ";

                                }
                            }
                            catch (Exception e)
                            {
                                LogFP = LogFP + e.Message;
                            }
                            break;
                        }
                    default:
                        {
                            LogFP = LogFP + "\r\nUnknown Channel(" + response.antChannel.ToString() + ") Message " + response.responseID;
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                LogFP = LogFP + "\r\nChannel response processing failed with exception: " + e.Message;
            }
        }

        /// <summary>
        /// Logs receiver-wide messages to LogDevice: the startup reset cause, the version string
        /// and replies to commands. Among successful replies only the extended-messages
        /// confirmation is logged.
        /// </summary>
        public void DeviceResponse(ANT_Response response)
        {
            switch ((ANT_ReferenceLibrary.ANTMessageID)response.responseID)
            {
                case ANT_ReferenceLibrary.ANTMessageID.STARTUP_MESG_0x6F:
                    // The first content byte names the reset cause. Each known cause is logged by
                    // name, and other values add nothing.
                    byte startupMessage = response.messageContents[0];
                    if (startupMessage == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_POR)
                        LogDevice = LogDevice + "\r\nRESET_POR";
                    if (startupMessage == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_RST)
                        LogDevice = LogDevice + "\r\nRESET_RST";
                    if (startupMessage == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_WDT)
                        LogDevice = LogDevice + "\r\nRESET_WDT";
                    if (startupMessage == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_CMD)
                        LogDevice = LogDevice + "\r\nRESET_CMD";
                    if (startupMessage == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_SYNC)
                        LogDevice = LogDevice + "\r\nRESET_SYNC";
                    if (startupMessage == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_SUSPEND)
                        LogDevice = LogDevice + "\r\nRESET_SUSPEND";
                    break;
                case ANT_ReferenceLibrary.ANTMessageID.VERSION_0x3E:
                    // The version message bytes are decoded as ASCII text.
                    LogDevice = LogDevice + "\r\nVERSION: " + new ASCIIEncoding().GetString(response.messageContents);
                    break;
                case ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                    switch (response.getChannelEventCode())
                    {
                        case ANT_ReferenceLibrary.ANTEventID.RESPONSE_NO_ERROR_0x00:
                            // Successful replies to any other command are ignored.
                            switch (response.getMessageID())
                            {
                                case ANT_ReferenceLibrary.ANTMessageID.RX_EXT_MESGS_ENABLE_0x66:
                                    LogDevice = LogDevice + "\r\nExtended messages enabled";
                                    break;
                            };
                            break;

                        case ANT_ReferenceLibrary.ANTEventID.CHANNEL_IN_WRONG_STATE_0x15:
                            LogDevice = LogDevice + "\r\nChannel in wrong state";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.CHANNEL_NOT_OPENED_0x16:
                            LogDevice = LogDevice + "\r\nChannel not opened";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.CHANNEL_ID_NOT_SET_0x18:
                            LogDevice = LogDevice + "\r\nChannel ID not set";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.CLOSE_ALL_CHANNELS_0x19:
                            LogDevice = LogDevice + "\r\nClose all channels";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.TRANSFER_IN_PROGRESS_0x1F:
                            LogDevice = LogDevice + "\r\nTransfer in progress";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.TRANSFER_SEQUENCE_NUMBER_ERROR_0x20:
                            LogDevice = LogDevice + "\r\nTransfer sequence number error";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.TRANSFER_IN_ERROR_0x21:
                            LogDevice = LogDevice + "\r\nTransfer in error";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.INVALID_MESSAGE_0x28:
                            LogDevice = LogDevice + "\r\nInvalid message";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.INVALID_LIST_ID_0x30:
                            LogDevice = LogDevice + "\r\nInvalid list ID";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.INVALID_SCAN_TX_CHANNEL_0x31:
                            LogDevice = LogDevice + "\r\nInvalid scanning transmit channel";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.INVALID_PARAMETER_PROVIDED_0x33:
                            LogDevice = LogDevice + "\r\nInvalid parameter provided";
                            break;
                        case ANT_ReferenceLibrary.ANTEventID.EVENT_QUE_OVERFLOW_0x35:
                            LogDevice = LogDevice + "\r\nQueue overflow";
                            break;
                        default:
                            // Logs both the unknown code and the message it answers, as byte
                            // values.
                            LogDevice = LogDevice + "\r\nUnkonwn Error Code " + ((byte)response.getChannelEventCode()).ToString()
                                                + "to message " + ((byte)response.getMessageID()).ToString();
                            break;
                    };
                    break;
            }
        }

        /// <summary>
        /// Every tick reports the steps added since the last tick. The time uses whole seconds
        /// only, unlike curTime; for example, 62.9 s is written as 62.
        /// </summary>
        private void timer_step_agregate_Tick(object sender, EventArgs e)
        {
            DateTime current_time_local = DateTime.Now;
            double current_time_step = (current_time_local.Subtract(start_time).Seconds + current_time_local.Subtract(start_time).Minutes * 60 +
                                       current_time_local.Subtract(start_time).Hours * 3600 + current_time_local.Subtract(start_time).Days * 86400);
            if (storeDebugFile)
            {
                // The delta is the running total minus the total at the last tick. For example,
                // totals 120 then 135 write 15.
                myFile_Steps.WriteLine(current_time_step + ", " + (total_num_of_steps - previous_num_of_steps));
            }
            if (Steps_Agregated_Event != null)
            {
                Steps_Agregated_Event(this, new Steps_Agregated(current_time_step, total_num_of_steps - previous_num_of_steps));
            }
            // Saved after writing and raising, so the next tick counts from here.
            previous_num_of_steps = total_num_of_steps;
        }

        /// <summary>
        /// The interval is in ms. The timer keeps its default interval until this runs, because
        /// timerInterval's starting value is never copied to it.
        /// </summary>
        public void setTimerInterval(int time)
        {
            timerInterval = time;
            timer_step_agregate.Interval = time;
        }
        /// <summary>
        /// Call after setTimerInterval so that the first tick uses the chosen interval.
        /// </summary>
        public void startTimer()
        {
            timer_step_agregate.Start();
        }
        /// <summary>
        /// Stops ticks only. Packets keep adding to the total, so the first tick after a restart
        /// includes steps taken while stopped.
        /// </summary>
        public void stopTimer()
        {
            timer_step_agregate.Stop();
        }
    }
}
