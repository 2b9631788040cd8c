// Does SimHub's part and no more: creates the plug-in, starts it, hands it made-up telemetry about
// 60 times a second (a car speeding up through the gears, its lap clock running), then ends it.
using GameReaderCommon;
using SimHub.Plugins;
using SimHubNordaNor;
using System;
using System.Diagnostics;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        // The run length in seconds comes from the first argument and defaults to 30. double.Parse
        // throws on anything that is not a number.
        double runSeconds = args.Length > 0 ? double.Parse(args[0]) : 30;
        var manager = new PluginManager();
        // PluginManager is set before Init, as the host sets it.
        var plugin = new NordaNorPlugin { PluginManager = manager };
        plugin.Init(manager);

        var status = new StatusDataBase { MaxRpm = 8000, Rpms = 3000, Gear = "1", CurrentLap = 1, TemperatureUnit = "C" };
        var clock = Stopwatch.StartNew();
        double lastTick = 0, lapStart = 0, nextReport = 0;
        int gear = 1;
        while (clock.Elapsed.TotalSeconds < runSeconds)
        {
            double now = clock.Elapsed.TotalSeconds, dt = now - lastTick;
            lastTick = now;
            // RPM climbs by 4000 per second divided by the gear. For example, in gear 2 a 16 ms
            // tick adds 4000 × 0.016 / 2 = 32.
            status.Rpms += 4000 * dt / gear;
            // Above 7600 rpm it shifts up and drops to 5000 rpm, up to sixth gear. In sixth, RPM
            // stops at MaxRpm.
            if (status.Rpms > 7600 && gear < 6)
            {
                gear++;
                status.Gear = gear.ToString();
                status.Rpms = 5000;
            }
            status.Rpms = Math.Min(status.Rpms, status.MaxRpm);
            // Speed is the RPM fraction × 50 × gear, so 8000 rpm in gear 6 gives 300 km/h.
            status.SpeedKmh = status.Rpms / status.MaxRpm * 50 * gear;
            status.SpeedMph = status.SpeedKmh / 1.609344;
            status.CarSettings_RPMRedLineReached = status.Rpms > 7500 ? 1 : 0;
            // A lap ends every 20 seconds and its time becomes LastLapTime.
            if (now - lapStart >= 20)
            {
                status.LastLapTime = TimeSpan.FromSeconds(now - lapStart);
                status.CurrentLap++;
                lapStart = now;
            }
            status.CurrentLapTime = TimeSpan.FromSeconds(now - lapStart);

            // A new GameData is made each tick, but it wraps the same status object.
            var data = new GameData { GameRunning = true, NewData = status };
            plugin.DataUpdate(manager, ref data);
            if (now >= nextReport)
            {
                Console.WriteLine("lap {0} {1:mm\\:ss\\.fff}  gear {2}  {3:0} rpm  {4:0} km/h",
                    status.CurrentLap, status.CurrentLapTime, status.Gear, status.Rpms, status.SpeedKmh);
                // Adding 1 rather than setting nextReport to now keeps the printout on whole
                // seconds, one line per second.
                nextReport += 1;
            }
            // 16 ms between updates gives roughly 60 updates a second.
            Thread.Sleep(16);
        }

        plugin.End(manager);
    }
}
