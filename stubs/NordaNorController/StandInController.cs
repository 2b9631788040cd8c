// Stand-in for a NORDANOR controller on USB: a HidDevice that HidSharp lists, answering the firmware
// query and keeping the brightness and the segment and blink memory of its 4 banks of 16 displays as
// the reports the plug-in writes leave them. It is no device driver and talks to no hardware.
using HidSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NordaNorController
{
    public sealed class StandInController : HidDevice
    {
        public const int ReportLength = 65;
        const int DisplaysPerBank = 16;

        readonly string serialNumber;
        readonly string devicePath;
        readonly object sync = new object();
        readonly List<byte[]> received = new List<byte[]>();
        StandInStream stream;

        public StandInController(string serialNumber, string devicePath, int firmwareVersion = 1)
        {
            this.serialNumber = serialNumber;
            this.devicePath = devicePath;
            FirmwareVersion = firmwareVersion;
        }

        public int FirmwareVersion { get; }
        internal bool Attached { get; set; }

        /// <summary>Display memory per command, 4 to 7 (segments, slow, normal and fast blink),
        /// 16 bytes a bank in the order the reports carry them.</summary>
        public byte[] Segments { get; } = new byte[4 * DisplaysPerBank];
        public byte[] BlinkSlow { get; } = new byte[4 * DisplaysPerBank];
        public byte[] BlinkNormal { get; } = new byte[4 * DisplaysPerBank];
        public byte[] BlinkFast { get; } = new byte[4 * DisplaysPerBank];
        public int[] Brightness { get; } = new int[4];

        /// <summary>Every report written to the controller, report id first.</summary>
        public byte[][] Received { get { lock (sync) return received.ToArray(); } }

        /// <summary>Breaks the open stream as a USB fault would; the controller stays attached.</summary>
        public void BreakStream() => stream.Broken = true;

        public override string DevicePath => devicePath;
        public override int VendorID => 0x04D8;
        public override int ProductID => 0xA75C;
        public override int ReleaseNumberBcd => 0x0100;
        public override int GetMaxInputReportLength() => ReportLength;
        public override int GetMaxOutputReportLength() => ReportLength;
        public override int GetMaxFeatureReportLength() => 0;
        public override string GetFileSystemName() => devicePath;
        public override string GetFriendlyName() => "NORDANOR";
        public override string GetSerialNumber(GetStringFlags flags) => serialNumber;

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            if (!Attached)
                throw new IOException("The controller is unplugged.");
            return stream = new StandInStream(this);
        }

        /// <summary>Applies one report; returns the answer it asks for, or null.</summary>
        internal byte[] Apply(byte[] report)
        {
            lock (sync)
            {
                received.Add(report);
                byte command = report[1];
                if (command == 0)
                    return new byte[] { 0, 0, (byte)FirmwareVersion };
                if (command == 3)
                {
                    for (int pair = 0; pair < 4; pair++)
                        Brightness[report[2 + pair * 2]] = report[3 + pair * 2];
                }
                else if (command >= 4 && command <= 7)
                {
                    byte[] memory = new[] { Segments, BlinkSlow, BlinkNormal, BlinkFast }[command - 4];
                    // [cmd][16 bytes bank A][A][16 bytes bank B][B]
                    for (int half = 0; half < 2; half++)
                    {
                        int start = 2 + half * (DisplaysPerBank + 1);
                        int bank = report[start + DisplaysPerBank];
                        Array.Copy(report, start, memory, bank * DisplaysPerBank, DisplaysPerBank);
                    }
                }
                return null;
            }
        }
    }

    sealed class StandInStream : HidStream
    {
        readonly StandInController controller;
        readonly BlockingCollection<byte[]> answers = new BlockingCollection<byte[]>();

        internal StandInStream(StandInController controller) : base(controller)
        {
            this.controller = controller;
        }

        internal volatile bool Broken;
        public override int ReadTimeout { get; set; } = -1;
        public override int WriteTimeout { get; set; } = -1;

        void CheckUsable()
        {
            if (Broken || !controller.Attached)
                throw new IOException("The controller does not answer.");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckUsable();
            if (!answers.TryTake(out byte[] answer, ReadTimeout))
                throw new TimeoutException();
            byte[] report = new byte[StandInController.ReportLength];
            answer.CopyTo(report, 0);
            int length = Math.Min(count, report.Length);
            Array.Copy(report, 0, buffer, offset, length);
            return length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckUsable();
            byte[] report = new byte[StandInController.ReportLength];
            Array.Copy(buffer, offset, report, 0, Math.Min(count, report.Length));
            byte[] answer = controller.Apply(report);
            if (answer != null)
                answers.Add(answer);
        }

        public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    /// <summary>The attached stand-ins, installed as HidSharp's DeviceList.Local.</summary>
    public sealed class StandInDeviceList : DeviceList
    {
        readonly List<StandInController> attached = new List<StandInController>();

        /// <summary>Makes a new, empty list HidSharp's DeviceList.Local. HidSharp has no public way
        /// to add a device, so the property's non-public setter is used.</summary>
        public static StandInDeviceList Install()
        {
            var list = new StandInDeviceList();
            typeof(DeviceList).GetProperty(nameof(Local)).SetValue(null, list);
            return list;
        }

        public void Plug(StandInController controller)
        {
            lock (attached) attached.Add(controller);
            controller.Attached = true;
            RaiseChanged();
        }

        public void Unplug(StandInController controller)
        {
            lock (attached) attached.Remove(controller);
            controller.Attached = false;
            RaiseChanged();
        }

        public override IEnumerable<Device> GetAllDevices()
        {
            lock (attached) return attached.ToList<Device>();
        }

        public override bool AreDriversBeingInstalled => false;
    }
}
