/*
 * Drives one HID display unit: Open queries the firmware version, then starts a background writer
 * thread that takes the latest queued frame and brightness and turns them into fixed-length output
 * reports. Callers only hand data to QueueFrame and QueueBrightness, which store it under a lock
 * and wake the worker. The worker sends frames as per-path, two-bank reports, skipping pairs that
 * match what was last written. Any I/O failure stops the worker and raises Faulted once. Dispose
 * stops the worker and, if it was still running with the right firmware, blanks the display.
 */
using HidSharp;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SimHubNordaNor
{
    // One NORDANOR. Opens the HID interface, checks the firmware version and writes
    // frames from a dedicated thread. Writes are non blocking, only the most recent
    // state per path is sent and unchanged content is skipped, so a slow or busy
    // device can never stall the SimHub game loop.
    sealed class NordaNorDevice : IDisposable
    {
        readonly HidDevice hidDevice;
        HidStream stream;
        Thread worker;
        /// <summary>
        /// Cleared by Dispose or by the first write failure; WriterLoop and the catch block use it
        /// to tell a shutdown from a fault.
        /// </summary>
        volatile bool running;
        int reportLength;

        /// <summary>
        /// Guards pendingFrame and pendingBrightness, which the game loop sets and the writer
        /// thread takes and clears.
        /// </summary>
        readonly object sync = new object();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        NordaNorFrame pendingFrame;
        int[] pendingBrightness;

        // Last content written per path (frame commands 4..7). The device keeps
        // unwritten banks, so a path is only sent again when it changed.
        readonly byte[][] lastSent = new byte[FrameCommands.Length][];

        static readonly byte[] FrameCommands = { NordaNorProtocol.CmdSetSegments,
                                                 NordaNorProtocol.CmdSetBlinkingSlow,
                                                 NordaNorProtocol.CmdSetBlinkingNormal,
                                                 NordaNorProtocol.CmdSetBlinkingFast };

        /// <summary>
        /// Raised at most once per device, on the writer thread, when a write fails while the
        /// device is still running.
        /// </summary>
        public event Action<NordaNorDevice> Faulted;

        public int FirmwareVersion { get; private set; } = -1;

        public NordaNorDevice(HidDevice hidDevice)
        {
            this.hidDevice = hidDevice;
            DevicePath = hidDevice.DevicePath;
            SerialNumber = ReadSerial(hidDevice);
        }

        public string DevicePath { get; private set; }
        public string SerialNumber { get; private set; }
        public bool FirmwareOk => FirmwareVersion == NordaNorProtocol.RequiredFirmwareVersion;

        // Must not block for long: it runs on the device poller thread.
        public bool Open()
        {
            // On failure nothing is started, and the caller is expected to dispose the device.
            if (!hidDevice.TryOpen(out stream)) return false;
            stream.ReadTimeout = 300;
            stream.WriteTimeout = 500;

            // The floor of 37 leaves room for the largest payload built here, the 35 bytes of
            // WriteTwoBanks, plus the leading report id byte.
            reportLength = Math.Max(hidDevice.GetMaxOutputReportLength(), 37);
            // Queried before the worker starts, so WriterLoop's FirmwareOk check already sees the
            // result. A mismatched version still gets a worker, but it drops everything queued.
            FirmwareVersion = QueryFirmwareVersion();

            running = true;
            worker = new Thread(WriterLoop) { IsBackground = true, Name = "NORDANOR writer " + SerialNumber };
            worker.Start();
            return true;
        }

        public void QueueFrame(NordaNorFrame frame)
        {
            // Replaces any frame the worker has not taken yet, so only the newest is sent. The
            // reference itself is stored, so the worker sends what the frame holds when it takes
            // it.
            lock (sync) { pendingFrame = frame; }
            signal.Set();
        }

        public void QueueBrightness(int[] levels)
        {
            // Cloned so later changes to the caller's array cannot reach the worker.
            lock (sync) { pendingBrightness = (int[])levels.Clone(); }
            signal.Set();
        }

        int QueryFirmwareVersion()
        {
            byte[] buffer = new byte[Math.Max(hidDevice.GetMaxInputReportLength(), 3)];
            // Up to three attempts. Each one writes the request and reads for up to 600 ms. A read
            // that hits the 300 ms ReadTimeout throws TimeoutException, which ends that attempt.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    // the read version command, an all-zero report: the device answers
                    // with the same command and the firmware version
                    Write(new[] { NordaNorProtocol.CmdReadVersion });
                    var deadline = DateTime.UtcNow.AddMilliseconds(600);
                    while (DateTime.UtcNow < deadline)
                    {
                        int readCount = stream.Read(buffer, 0, buffer.Length);
                        // buffer[0] is the report id, so the echoed command is checked at [1] and
                        // the version is read from [2].
                        if (readCount >= 3 && buffer[1] == NordaNorProtocol.CmdReadVersion)
                        {
                            return buffer[2];
                        }
                    }
                }
                catch (TimeoutException)
                {
                    // try again
                }
                catch (IOException ex)
                {
                    // no usable read side: report the version as unknown
                    Current.Warn("NORDANOR " + SerialNumber + ": firmware query failed: " + ex.Message);
                    return -1;
                }
            }
            // All three attempts timed out or got no matching answer.
            return -1;
        }

        void WriterLoop()
        {
            while (running)
            {
                // The one second timeout lets the loop notice running going false even without a
                // signal.
                signal.WaitOne(1000);
                if (!running) break;

                NordaNorFrame frame;
                int[] brightness;
                lock (sync)
                {
                    frame = pendingFrame;
                    pendingFrame = null;
                    brightness = pendingBrightness;
                    pendingBrightness = null;
                }

                try
                {
                    // With the wrong or unknown firmware, the pending data taken above is
                    // discarded.
                    if (!FirmwareOk) continue;
                    // Brightness goes before the frame, so both changes queued together are
                    // applied in that order.
                    if (brightness != null) WriteBrightness(brightness);
                    if (frame != null) WriteFrame(frame);
                }
                catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is ObjectDisposedException)
                {
                    // When running is already false, Dispose caused the exception, so it is not
                    // reported as a fault.
                    if (running)
                    {
                        Current.Warn("NORDANOR " + SerialNumber + ": write failed: " + ex.Message);
                        running = false;
                        if (Faulted != null) Faulted(this);
                    }
                    return;
                }
            }
        }

        void WriteBrightness(int[] levels)
        {
            // The payload is the command plus four (bank, level) pairs. levels needs at least
            // BankCount entries. Each level is clamped to 0..MaxBrightness, so 12 is sent as 7 and
            // -3 as 0.
            byte[] payload = new byte[9];
            payload[0] = NordaNorProtocol.CmdSetBrightness;
            for (int bank = 0; bank < NordaNorProtocol.BankCount; bank++)
            {
                payload[1 + bank * 2] = (byte)bank;
                payload[2 + bank * 2] = (byte)Math.Max(0, Math.Min(NordaNorProtocol.MaxBrightness, levels[bank]));
            }
            Write(payload);
        }

        void WriteFrame(NordaNorFrame frame)
        {
            byte[][] contents = { frame.Segments, frame.BlinkSlow, frame.BlinkNormal, frame.BlinkFast };

            for (int path = 0; path < FrameCommands.Length; path++)
            {
                // Read once per path, before the first pair fills lastSent, so a path with no
                // history sends both pairs.
                bool noHistory = lastSent[path] == null;
                // Segment and blink commands carry two banks, so the banks are
                // visited in pairs (0+1, 2+3).
                for (int firstBank = 0; firstBank < NordaNorProtocol.BankCount; firstBank += 2)
                {
                    // Example: if only a display in bank 2 changed in Segments, pair 0+1 is
                    // skipped and only the 2+3 report is sent for that path.
                    if (!noHistory &&
                        SameBanks(lastSent[path], contents[path], firstBank, 2)) continue;

                    WriteTwoBanks(FrameCommands[path], contents[path], firstBank, firstBank + 1);
                    // lastSent is updated only after Write returns, so a pair whose write threw is
                    // not recorded as sent.
                    if (lastSent[path] == null) lastSent[path] = new byte[NordaNorProtocol.DisplayCount];
                    Array.Copy(contents[path], firstBank * NordaNorProtocol.DisplaysPerBank,
                               lastSent[path], firstBank * NordaNorProtocol.DisplaysPerBank,
                               2 * NordaNorProtocol.DisplaysPerBank);
                }
            }
        }

        static bool SameBanks(byte[] a, byte[] b, int firstBank, int bankCount)
        {
            int start = firstBank * NordaNorProtocol.DisplaysPerBank;
            // Compares bankCount * 16 bytes starting at firstBank * 16. firstBank 2 with two banks
            // covers indices 32..63.
            for (int i = start, end = start + bankCount * NordaNorProtocol.DisplaysPerBank; i < end; i++)
            {
                if (a[i] != b[i]) return false;
            }
            return true;
        }

        void WriteTwoBanks(byte command, byte[] data, int bankA, int bankB)
        {
            // Layout is command, 16 bytes of bankA, bankA's number, 16 bytes of bankB, bankB's
            // number: 35 bytes.
            byte[] payload = new byte[2 * NordaNorProtocol.DisplaysPerBank + 3];
            payload[0] = command;
            Array.Copy(data, bankA * NordaNorProtocol.DisplaysPerBank, payload, 1, NordaNorProtocol.DisplaysPerBank);
            payload[1 + NordaNorProtocol.DisplaysPerBank] = (byte)bankA;
            Array.Copy(data, bankB * NordaNorProtocol.DisplaysPerBank, payload, 2 + NordaNorProtocol.DisplaysPerBank, NordaNorProtocol.DisplaysPerBank);
            payload[2 + 2 * NordaNorProtocol.DisplaysPerBank] = (byte)bankB;
            Write(payload);
        }

        // HidStream.Write takes the report with its report id byte in [0], a device
        // without report ids ignores it.
        void Write(IList<byte> payload)
        {
            byte[] report = new byte[reportLength];
            report[0] = 0x00;
            // Bytes past reportLength - 1 are dropped, and the rest of the report stays zero.
            for (int i = 0; i < payload.Count && i + 1 < report.Length; i++) report[i + 1] = payload[i];
            stream.Write(report);
        }

        static string ReadSerial(HidDevice device)
        {
            try
            {
                string serial = device.GetSerialNumber();
                if (!string.IsNullOrWhiteSpace(serial)) return serial.Trim();
            }
            catch (Exception)
            {
                // fall through to the device path
            }
            // Used as SerialNumber when the device reports no serial or the query throws.
            return device.DevicePath;
        }

        public void Dispose()
        {
            // Captured before clearing, because a faulted device already has running false and
            // gets no blanking frame.
            bool wasRunning = running;
            running = false;
            signal.Set();
            if (worker != null) worker.Join(1000);

            // leave the display dark on a well behaved shutdown, also after a reload
            if (wasRunning && FirmwareOk)
            {
                try
                {
                    // Clearing the history makes WriteFrame send every pair, so the blank frame
                    // overwrites all banks on all four paths.
                    for (int i = 0; i < lastSent.Length; i++) lastSent[i] = null;
                    WriteFrame(NordaNorFrame.Blank());
                }
                catch (Exception)
                {
                    // shutting down anyway
                }
            }

            try { stream?.Dispose(); } catch (Exception) { }
            signal.Dispose();
        }
    }
}
