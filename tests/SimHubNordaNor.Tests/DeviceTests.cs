using NordaNorController;
using SimHubNordaNor;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

// HidSharp's DeviceList.Local is shared, so these tests run one at a time, each with its own list.
public sealed class DeviceTests : IDisposable
{
    readonly StandInDeviceList list = StandInDeviceList.Install();
    readonly NordaNorDeviceManager manager = new NordaNorDeviceManager();
    /// <summary>
    /// These fill from the manager's events, which may be raised on another thread. The blocking
    /// queues let Next wait for an event without polling.
    /// </summary>
    readonly BlockingCollection<NordaNorDevice> connected = new BlockingCollection<NordaNorDevice>();
    readonly BlockingCollection<NordaNorDevice> disconnected = new BlockingCollection<NordaNorDevice>();

    public DeviceTests()
    {
        manager.DeviceConnected += connected.Add;
        manager.DeviceDisconnected += disconnected.Add;
    }

    public void Dispose() => manager.Dispose();

    /// <summary>
    /// Waits up to 5000 ms for the next event in the queue. If none comes, the test fails with "no
    /// device event" rather than hanging.
    /// </summary>
    static NordaNorDevice Next(BlockingCollection<NordaNorDevice> events)
    {
        Assert.True(events.TryTake(out NordaNorDevice device, 5000), "no device event");
        return device;
    }

    /// <summary>
    /// Polls the condition every 10 ms and fails the test once 5 seconds have passed. The tests use
    /// it to wait for reports that are written in the background.
    /// </summary>
    static void WaitFor(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Takes byte 1 of each report the controller has received, in arrival order. The asserts treat
    /// that byte as the report's command.
    /// </summary>
    static byte[] Commands(StandInController controller) => controller.Received.Select(r => r[1]).ToArray();

    /// <summary>
    /// The controller is put on the list before Start. The first DeviceConnected event after that
    /// yields the device object.
    /// </summary>
    NordaNorDevice Plug(StandInController controller)
    {
        list.Plug(controller);
        manager.Start();
        return Next(connected);
    }

    [Fact]
    public void PluggedControllerConnectsAndShowsQueuedFrames()
    {
        var controller = new StandInController("N100", "stand-in/1");
        NordaNorDevice device = Plug(controller);
        var frame = NordaNorFrame.Test(1, 11);
        frame.BlinkSlow[NordaNorProtocol.FrameIndex(0, 2)] = 0x01;
        frame.BlinkNormal[NordaNorProtocol.FrameIndex(2, 12)] = 0x02;
        frame.BlinkFast[NordaNorProtocol.FrameIndex(3, 15)] = 0x80;

        device.QueueBrightness(new[] { 1, 2, 9, 7 });
        device.QueueFrame(frame);
        // Ten reports are expected: one command 0, one command 3, and two each of commands 4 to 7.
        WaitFor(() => controller.Received.Length == 10);

        Assert.Equal("N100", device.SerialNumber);
        Assert.Equal(1, device.FirmwareVersion);
        Assert.Same(device, manager.FindAll("n100").Single());
        Assert.Equal(new byte[] { 0, 3, 4, 4, 5, 5, 6, 6, 7, 7 }, Commands(controller));
        // The brightness values 1, 2, 9 and 7 arrive as 1, 2, 7, 7, so 9 is expected to be capped
        // at 7.
        Assert.Equal(new[] { 1, 2, 7, 7 }, controller.Brightness);
        // Index 16 + 15 is bank 1, display 15 when a bank holds 16 displays.
        Assert.Equal(0xFF, controller.Segments[16 + 15]);
        Assert.Equal(frame.Segments, controller.Segments);
        Assert.Equal(frame.BlinkSlow, controller.BlinkSlow);
        Assert.Equal(frame.BlinkNormal, controller.BlinkNormal);
        Assert.Equal(frame.BlinkFast, controller.BlinkFast);
    }

    [Fact]
    public void OnlyChangedBankPairsAreWrittenAgain()
    {
        var controller = new StandInController("N100", "stand-in/1");
        NordaNorDevice device = Plug(controller);

        device.QueueFrame(NordaNorFrame.Test(0, 3));
        WaitFor(() => controller.Received.Length == 9);
        device.QueueFrame(NordaNorFrame.Test(0, 3));
        device.QueueBrightness(new[] { 4, 4, 4, 4 });
        // Resending the same frame adds no report. Only the brightness change adds one, command 3,
        // which brings the count from 9 to 10.
        WaitFor(() => controller.Received.Length == 10);
        device.QueueFrame(NordaNorFrame.Test(0, 3).WithBankLit(3));
        // Lighting bank 3 changes one bank pair, so exactly one more command 4 report is expected.
        WaitFor(() => controller.Received.Length == 11);
        // The wait above stops at 11 reports. This pause lets any extra, unexpected report arrive
        // before the exact sequence is checked.
        Thread.Sleep(100);

        Assert.Equal(new byte[] { 0, 4, 4, 5, 5, 6, 6, 7, 7, 3, 4 }, Commands(controller));
        // Bytes 18 and 35 of the last report are expected to hold 2 and 3, the banks of the pair
        // that changed.
        Assert.Equal(new byte[] { 2, 3 }, new[] { controller.Received[10][18], controller.Received[10][35] });
        Assert.Equal(NordaNorFont.AllOn, controller.Segments[63]);
    }

    [Fact]
    public void ControllerWithOtherFirmwareIsReportedAndGetsNoFrames()
    {
        var controller = new StandInController("N200", "stand-in/2", firmwareVersion: 2);
        NordaNorDevice device = Plug(controller);

        device.QueueBrightness(new[] { 7, 7, 7, 7 });
        device.QueueFrame(NordaNorFrame.Test(0, 0));
        // Here the check is that nothing more arrives, so a fixed pause stands in for a condition
        // to wait on.
        Thread.Sleep(300);

        Assert.Equal(2, device.FirmwareVersion);
        Assert.False(device.FirmwareOk);
        // Only the command 0 report reaches a controller whose firmware version is not 1. The
        // queued brightness and frame are never written.
        Assert.Equal(new byte[] { 0 }, Commands(controller));
    }

    [Fact]
    public void UnpluggedOrBrokenControllerIsReportedDisconnected()
    {
        var controller = new StandInController("N100", "stand-in/1");
        NordaNorDevice first = Plug(controller);

        // With the stream broken, writing the queued frame fails and the first device is reported
        // disconnected. The controller is still on the list, so a new device object connects for
        // it.
        controller.BreakStream();
        first.QueueFrame(NordaNorFrame.Test(0, 0));
        Assert.Same(first, Next(disconnected));
        NordaNorDevice second = Next(connected);
        second.QueueFrame(NordaNorFrame.Test(2, 5));
        WaitFor(() => controller.Segments[NordaNorProtocol.FrameIndex(2, 5)] == NordaNorFont.AllOn);
        list.Unplug(controller);

        Assert.Same(second, Next(disconnected));
        // After unplugging, the disconnect event fires and the manager keeps no device.
        Assert.Empty(manager.Devices);
    }

    [Fact]
    public void DisposingTheManagerBlanksEveryBank()
    {
        var controller = new StandInController("N100", "stand-in/1");
        NordaNorDevice device = Plug(controller);
        NordaNorFrame lit = NordaNorFrame.Blank().WithBankLit(0).WithBankLit(1).WithBankLit(2).WithBankLit(3);
        device.QueueFrame(lit);
        WaitFor(() => controller.Segments.All(s => s == NordaNorFont.AllOn));

        // Disposing is expected to write zeros to all 64 segment bytes, clearing the banks that
        // were fully lit.
        manager.Dispose();

        Assert.Equal(new byte[64], controller.Segments);
    }
}
