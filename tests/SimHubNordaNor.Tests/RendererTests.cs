/*
 * Tests NordaNorRenderer.Render, which turns game telemetry and one controller's settings into a
 * frame. A frame holds segment bytes plus slow, normal and fast blink bytes for every display.
 * Each test builds its groups through Controller, renders a StatusDataBase, and reads back the
 * displays of one bank with Shown. It then compares them with NordaNorFont.Text of the expected
 * string, so the asserts are written as text. A fixed start time and explicit render times make
 * the time-dependent behaviour repeatable.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHubNordaNor;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RendererTests
{
    /// <summary>
    /// Render times are offsets from this fixed moment, so the lap-time hold test does not depend
    /// on the real clock.
    /// </summary>
    static readonly DateTime Start = new DateTime(2026, 1, 1);

    // Each group gets a bank of its own, its digits on that bank's first displays, left to right, as
    // the settings page assigns them.
    static NordaNorControllerSettings Controller(params Action<NordaNorGroup>[] setups)
    {
        // Normalize runs before AddGroup and before Banks is indexed, because the tests rely on it
        // to build the banks and their displays.
        var controller = new NordaNorControllerSettings { SerialNumber = "T1" };
        controller.Normalize();
        for (int bank = 0; bank < setups.Length; bank++)
        {
            NordaNorGroup group = controller.AddGroup();
            setups[bank](group);
            for (int i = 0; i < group.DigitCount; i++)
            {
                controller.Banks[bank].Displays[i].GroupId = group.Id;
                // The leftmost display gets the highest digit number, so digit 1 is the rightmost.
                // With DigitCount 3, displays 0, 1 and 2 get digits 3, 2 and 1.
                controller.Banks[bank].Displays[i].Digit = group.DigitCount - i;
            }
        }
        return controller;
    }

    /// <summary>
    /// A new NCalcEngineBase is created for every render. Without an explicit time, the render uses
    /// Start.
    /// </summary>
    static NordaNorFrame Render(NordaNorControllerSettings controller, StatusDataBase data, DateTime? now = null)
        => NordaNorRenderer.Render(data, controller, new NCalcEngineBase(), now ?? Start);

    /// <summary>
    /// Reads the first `digits` displays of one bank from any of the frame's byte arrays, whether
    /// segments or a blink array, in left-to-right order.
    /// </summary>
    static byte[] Shown(byte[] frameArray, int bank, int digits)
        => Enumerable.Range(0, digits).Select(i => frameArray[NordaNorProtocol.FrameIndex(bank, i)]).ToArray();

    static byte[] Text(string text, int digits) => NordaNorFont.Text(text, digits);

    static byte[] All(byte value, int digits) => Enumerable.Repeat(value, digits).ToArray();

    [Fact]
    public void SpeedGroupShowsTheChosenUnit()
    {
        // Neither group sets Data, so the asserts show that a new group shows speed on three
        // digits.
        var controller = Controller(g => g.Unit = NordaNorUnit.Kmh, g => g.Unit = NordaNorUnit.Mph);

        NordaNorFrame frame = Render(controller, new StatusDataBase { SpeedKmh = 123.9, SpeedMph = 77 });

        // 123.9 km/h shows as "123", so the value is truncated, not rounded. 77 mph is
        // right-aligned as " 77". No blink bytes are set by default.
        Assert.Equal(Text("123", 3), Shown(frame.Segments, 0, 3));
        Assert.Equal(Text(" 77", 3), Shown(frame.Segments, 1, 3));
        Assert.Equal(new byte[3], Shown(frame.BlinkSlow, 0, 3));
    }

    [Fact]
    public void NumbersAreConvertedFromTheGameUnit()
    {
        var controller = Controller(
            g => { g.Data = NordaNorData.WaterTemperature; g.Unit = NordaNorUnit.Celsius; },
            g => { g.Data = NordaNorData.TyrePressureFL; g.Unit = NordaNorUnit.Bar; g.Integers = 1; g.Decimals = 2; g.ShowDecimalPoint = true; },
            g => { g.Data = NordaNorData.TyrePressureFL; g.Unit = NordaNorUnit.KPa; },
            g => { g.Data = NordaNorData.Fuel; g.Unit = NordaNorUnit.Gallons; g.Integers = 2; g.Decimals = 1; g.ShowDecimalPoint = true; });

        // Worked conversions: 212 °F is 100 °C. 29.1 psi is about 2.006 bar, shown as "2.00", and
        // about 200.6 kPa, shown as "200". 40 l is about 10.57 gallons, shown as "10.5". All are
        // truncated.
        NordaNorFrame frame = Render(controller, new StatusDataBase
        {
            WaterTemperature = 212, TemperatureUnit = "°F",
            TyrePressureFrontLeft = 29.1, TyrePressureUnit = "psi",
            Fuel = 40, FuelUnit = "l",
        });

        Assert.Equal(Text("100", 3), Shown(frame.Segments, 0, 3));
        // The decimal point does not take a digit of its own, so "2.00" fills three displays.
        Assert.Equal(Text("2.00", 3), Shown(frame.Segments, 1, 3));
        Assert.Equal(Text("200", 3), Shown(frame.Segments, 2, 3));
        Assert.Equal(Text("10.5", 3), Shown(frame.Segments, 3, 3));
    }

    [Fact]
    public void NumberFormatTruncatesPadsAndKeepsTheRightmostDigits()
    {
        var controller = Controller(
            g => { g.Data = NordaNorData.Rpm; g.Integers = 2; g.Decimals = 2; g.ShowDecimalPoint = true; },
            g => { g.Data = NordaNorData.Rpm; g.Integers = 2; g.Decimals = 2; g.ShowLeadingZeros = true; },
            g => { g.Data = NordaNorData.Position; g.Integers = 4; },
            g => { g.Data = NordaNorData.CurrentLap; g.Integers = 2; });

        NordaNorFrame frame = Render(controller, new StatusDataBase { Rpms = 0.059, Position = 7, CurrentLap = 123 });

        // Take 0.059 with two integer digits and two decimals: it truncates to 0.05, and the
        // unused tens digit stays blank.
        Assert.Equal(Text(" 0.05", 4), Shown(frame.Segments, 0, 4));
        // Without a decimal point the same 0.05 shows as "0005", because leading zeros are on.
        Assert.Equal(Text("0005", 4), Shown(frame.Segments, 1, 4));
        Assert.Equal(Text("   7", 4), Shown(frame.Segments, 2, 4));
        // Lap 123 on two integer digits keeps only the rightmost digits, giving "23".
        Assert.Equal(Text("23", 2), Shown(frame.Segments, 3, 2));

        // Leading zeros leave the sign its digit.
        NordaNorFrame negative = Render(controller, new StatusDataBase { Rpms = -1.5 });
        // Here -1.5 shows as "-150". The sign takes the leftmost digit and the decimals follow
        // without a point.
        Assert.Equal(Text("-150", 4), Shown(negative.Segments, 1, 4));
    }

    [Fact]
    public void NumberBlinkConditionTestsTheIntegerPart()
    {
        Action<NordaNorGroup> blinkAbove99 = g =>
        {
            g.Data = NordaNorData.Rpm;
            g.Decimals = 1;
            g.BlinkSpeed = NordaNorBlinkSpeed.Normal;
            g.BlinkCondition.Criteria1 = NordaNorCriteria.GreaterThan;
            g.BlinkCondition.Value1 = 99;
        };
        // The second group uses the same condition but has blinking off, so it is expected never
        // to blink.
        var controller = Controller(blinkAbove99, g => { blinkAbove99(g); g.BlinkSpeed = NordaNorBlinkSpeed.Off; });

        // 99.9 has integer part 99, which is not greater than 99. 100.2 has integer part 100,
        // which is, so only the second render blinks.
        NordaNorFrame below = Render(controller, new StatusDataBase { Rpms = 99.9 });
        NordaNorFrame above = Render(controller, new StatusDataBase { Rpms = 100.2 });

        Assert.Equal(new byte[4], Shown(below.BlinkNormal, 0, 4));
        // Three default integer digits plus one decimal give four displays, and all four blink
        // normally with every segment set.
        Assert.Equal(All(0xFF, 4), Shown(above.BlinkNormal, 0, 4));
        Assert.Equal(new byte[4], Shown(above.BlinkNormal, 1, 4));
        Assert.Equal(new byte[4], Shown(above.BlinkSlow, 0, 4));
    }

    [Fact]
    public void GearGroupShowsGearsAndTruckLabels()
    {
        var controller = Controller(
            g => g.Data = NordaNorData.Gear,
            g => { g.Data = NordaNorData.Gear; g.TruckGearbox = true; g.TruckGears.Single(t => t.Gear == -2).Text = "R-LO"; });
        string Shows(string gear, int bank) => string.Join(",", Shown(Render(controller, new StatusDataBase { Gear = gear }).Segments, bank, 3));
        string Expected(string text) => string.Join(",", Text(text, 3));

        Assert.Equal(Expected("4"), Shows("4", 0));
        Assert.Equal(Expected("n"), Shows("N", 0));
        Assert.Equal(Expected("r"), Shows("R", 0));
        // With the normal gearbox, gear "R2" shows as "-". The truck group shows its label
        // instead.
        Assert.Equal(Expected("-"), Shows("R2", 0));
        Assert.Equal(Expected("-LO"), Shows("R2", 1));
        // With the truck gearbox, gear 3 shows nothing, because its label is left at the default.
        Assert.Equal(Expected(""), Shows("3", 1));
        Assert.Equal(Expected("---"), Shows("P", 1));
    }

    [Fact]
    public void GearShiftLightBlinksByRpmPercentOrGameUntilTheChosenGear()
    {
        var controller = Controller(
            g => { g.Data = NordaNorData.Gear; g.BlinkAtRpmEnabled = true; g.BlinkAtRpm = 7000; },
            g => { g.Data = NordaNorData.Gear; g.BlinkAtPercentEnabled = true; g.BlinkAtPercent = 90; },
            g => { g.Data = NordaNorData.Gear; g.ShiftLightFromGame = true; g.BlinkAtRpmEnabled = true; g.BlinkAtRpm = 100; },
            g => { g.Data = NordaNorData.Gear; g.BlinkAtRpmEnabled = true; g.BlinkAtRpm = 7000; g.NoBlinkFromGearEnabled = true; g.NoBlinkFromGear = 5; });
        bool[] Blinking(string gear, double rpm, double redLine)
        {
            // MaxRpm is 8000, so the 90 percent group blinks from 7200 rpm.
            NordaNorFrame frame = Render(controller, new StatusDataBase { Gear = gear, Rpms = rpm, MaxRpm = 8000, CarSettings_RPMRedLineReached = redLine });
            // Each entry is true when all three displays of that bank blink fast.
            return Enumerable.Range(0, 4).Select(bank => Shown(frame.BlinkFast, bank, 3).SequenceEqual(All(0xFF, 3))).ToArray();
        }

        // At 6900 rpm nothing blinks. At 7000 the two 7000 rpm groups blink, so the threshold is
        // inclusive. The game-flag group ignores its own 100 rpm threshold while the red-line flag
        // is 0.
        Assert.Equal(new[] { false, false, false, false }, Blinking("4", 6900, 0));
        Assert.Equal(new[] { true, false, false, true }, Blinking("4", 7000, 0));
        Assert.Equal(new[] { true, true, true, true }, Blinking("4", 7200, 1));
        // In gear 5 the last group stops blinking, because blinking is off from gear 5 upward.
        Assert.Equal(new[] { true, true, true, false }, Blinking("5", 7200, 1));
    }

    [Fact]
    public void LapTimeFormatsWithSeparators()
    {
        var controller = Controller(
            g => { g.Data = NordaNorData.BestLapTime; g.TimeFormat = NordaNorTimeFormat.ThreeDecimals; },
            g => { g.Data = NordaNorData.BestLapTime; g.TimeFormat = NordaNorTimeFormat.OneDecimal; },
            g => { g.Data = NordaNorData.BestLapTime; g.TimeFormat = NordaNorTimeFormat.NoDecimals; });

        // 83.456 s is 1 minute 23.456 s. The separators do not use displays, so the three formats
        // fill 7, 5 and 4 digits, and the fraction is truncated.
        NordaNorFrame frame = Render(controller, new StatusDataBase { BestLapTime = TimeSpan.FromSeconds(83.456) });

        Assert.Equal(Text("01.23.456", 7), Shown(frame.Segments, 0, 7));
        Assert.Equal(Text("01.23.4", 5), Shown(frame.Segments, 1, 5));
        Assert.Equal(Text("01.23", 4), Shown(frame.Segments, 2, 4));
    }

    [Fact]
    public void LapTimeHoldsTheLastLapAfterTheClockResets()
    {
        var controller = Controller(g => g.Data = NordaNorData.LapTime);
        byte[] Shows(double current, double last, double at) => Shown(Render(controller, new StatusDataBase
        {
            CurrentLapTime = TimeSpan.FromSeconds(current), LastLapTime = TimeSpan.FromSeconds(last),
        }, Start.AddSeconds(at)).Segments, 0, 7);

        // The running clock shows 89.9 s as 01.29.900.
        Assert.Equal(Text("01.29.900", 7), Shows(89.9, 0, 0));
        // At 0.3 s the clock has restarted at 0.2 while LastLapTime is 90.123, so the finished lap
        // is shown instead of the running clock. The renderer keeps this state between renders, so
        // these asserts must run in order.
        Assert.Equal(Text("01.30.123", 7), Shows(0.2, 90.123, 0.3));
        Assert.Equal(Text("01.30.123", 7), Shows(3.9, 90.123, 4));
        // At 4.6 s the running clock, 4.5 s, is back. At 4 s, with the clock at 3.9, the last lap
        // was still held.
        Assert.Equal(Text("00.04.500", 7), Shows(4.5, 90.123, 4.6));
    }

    [Fact]
    public void EmptyTimeShowsDashesZerosOrBlank()
    {
        var controller = Controller(
            g => { g.Data = NordaNorData.LastLapTime; g.NoTime = NordaNorNoTime.Dashes; },
            g => { g.Data = NordaNorData.LastLapTime; g.NoTime = NordaNorNoTime.Zeros; },
            g => { g.Data = NordaNorData.LastLapTime; g.NoTime = NordaNorNoTime.Blank; });

        // A default StatusDataBase has a zero LastLapTime, which is rendered as no time.
        NordaNorFrame frame = Render(controller, new StatusDataBase());

        Assert.Equal(Text("--.--.---", 7), Shown(frame.Segments, 0, 7));
        Assert.Equal(Text("00.00.000", 7), Shown(frame.Segments, 1, 7));
        Assert.Equal(new byte[7], Shown(frame.Segments, 2, 7));
    }

    [Fact]
    public void GapShowsTimeOrLapsToTheOtherCar()
    {
        var controller = Controller(
            g => g.Data = NordaNorData.GapToLeader,
            g => g.Data = NordaNorData.GapToCarAhead,
            g => g.Data = NordaNorData.GapToCarBehind);
        var opponents = new List<Opponent>
        {
            new Opponent { Position = 1 },
            new Opponent { Position = 2, GaptoPlayer = -1.5, LapsToPlayer = 0 },
            new Opponent { Position = 3, IsPlayer = true, GaptoLeader = 75.5, LapsToLeader = 0 },
            new Opponent { Position = 4, GaptoPlayer = 0.25 },
        };

        // The player runs third: opponent 2 is the car ahead and opponent 4 the car behind. The
        // same list is edited between renders.
        NordaNorFrame timed = Render(controller, new StatusDataBase { Opponents = opponents });
        opponents[2].LapsToLeader = -2;
        NordaNorFrame lapped = Render(controller, new StatusDataBase { Opponents = opponents });
        opponents[2].IsPlayer = false;
        NordaNorFrame noPlayer = Render(controller, new StatusDataBase { Opponents = opponents });

        // A gap of 75.5 s to the leader shows as "1.15.500". The car ahead's gap of -1.5 shows
        // without its sign.
        Assert.Equal(Text("1.15.500", 6), Shown(timed.Segments, 0, 6));
        Assert.Equal(Text("0.01.500", 6), Shown(timed.Segments, 1, 6));
        Assert.Equal(Text("0.00.250", 6), Shown(timed.Segments, 2, 6));
        // LapsToLeader -2 shows the lap count instead of a time.
        Assert.Equal(Text("2 LAPS", 6), Shown(lapped.Segments, 0, 6));
        // With no opponent marked as the player, the gap shows dashes.
        Assert.Equal(Text("-.--.---", 6), Shown(noPlayer.Segments, 0, 6));
    }

    [Fact]
    public void DeltaShowsSignedSeconds()
    {
        var controller = Controller(g => g.Data = NordaNorData.DeltaToSessionBest, g => g.Data = NordaNorData.DeltaToAllTimeBest);
        byte[] Shows(double? delta) => Shown(Render(controller, new StatusDataBase { DeltaToSessionBest = delta }).Segments, 0, 6);

        // The delta shows in signed seconds with three decimals. 65.5 stays "65.500" and is not
        // turned into minutes. A null delta leaves the displays blank.
        Assert.Equal(Text(" -1.234", 6), Shows(-1.234));
        Assert.Equal(Text("  0.500", 6), Shows(0.5));
        Assert.Equal(Text(" 65.500", 6), Shows(65.5));
        Assert.Equal(new byte[6], Shows(null));
    }

    [Fact]
    public void LedGroupLightsFlagsAndConditionsWithTheirBlinkRules()
    {
        // An LED group drives single bits of one display byte: LED n is bit n of display 0 on bank
        // 0.
        var controller = Controller(g =>
        {
            g.Data = NordaNorData.Leds;
            g.Leds[0].Data = NordaNorData.FlagYellow;
            g.Leds[0].Blink[1].When = NordaNorBlinkWhen.When;
            g.Leds[0].Blink[1].Condition.Value1 = 0;
            g.Leds[1].Data = NordaNorData.FlagBlue;
            g.Leds[1].Invert = true;
            g.Leds[2].Data = NordaNorData.Speed;
            g.Leds[2].OnCondition.Value1 = 100;
            g.Leds[2].Blink[0].When = NordaNorBlinkWhen.When;
            g.Leds[2].Blink[0].Condition.Value1 = 50;
            g.Leds[2].Blink[2].When = NordaNorBlinkWhen.Always;
            g.Leds[3].Data = NordaNorData.Speed;
            g.Leds[3].OnCondition.Value1 = 200;
            g.Leds[4].Data = NordaNorData.FlagGreen;
        });

        // Bits 0 to 2 are lit: yellow flag 1, blue flag 0 inverted, and speed 120 against 100. LED
        // 3 needs 200 and LED 4's green flag is 0, so both stay off.
        NordaNorFrame frame = Render(controller, new StatusDataBase { Flag_Yellow = 1, SpeedKmh = 120 });

        Assert.Equal(0b0111, frame.Segments[NordaNorProtocol.FrameIndex(0, 0)]);
        Assert.Equal(0b0000, frame.BlinkSlow[NordaNorProtocol.FrameIndex(0, 0)]);
        // LED 0's rule at index 1 shows in BlinkNormal. LED 2's Always rule at index 2 shows in
        // BlinkFast. Although LED 2 also has a rule at index 0, BlinkSlow is expected to stay
        // empty.
        Assert.Equal(0b0001, frame.BlinkNormal[NordaNorProtocol.FrameIndex(0, 0)]);
        Assert.Equal(0b0100, frame.BlinkFast[NordaNorProtocol.FrameIndex(0, 0)]);
    }

    [Fact]
    public void FormulaGroupShowsNumbersTextOrNothing()
    {
        Action<NordaNorGroup> Formula(string expression) => g =>
        {
            g.Data = NordaNorData.Formula;
            g.Integers = 2;
            g.Decimals = 1;
            g.ShowDecimalPoint = true;
            g.Formula = new ExpressionValue { Expression = expression };
        };
        var controller = Controller(Formula("1.25 * 10"), Formula("if(2 > 1, 'ON', 'OFF')"), Formula("1 +"));

        NordaNorFrame frame = Render(controller, new StatusDataBase());

        // Of the formulas, "1.25 * 10" gives 12.5. The string 'ON' is right-aligned as text. The
        // incomplete "1 +" leaves its displays blank.
        Assert.Equal(Text("12.5", 3), Shown(frame.Segments, 0, 3));
        Assert.Equal(Text(" ON", 3), Shown(frame.Segments, 1, 3));
        Assert.Equal(new byte[3], Shown(frame.Segments, 2, 3));
    }

    [Fact]
    public void DisabledGroupsAndUnassignedDisplaysStayBlank()
    {
        var controller = Controller(g => g.Enabled = false, g => g.Data = NordaNorData.Rpm);
        controller.Banks[1].Displays[1].GroupId = string.Empty;

        NordaNorFrame frame = Render(controller, new StatusDataBase { SpeedKmh = 250, Rpms = 888 });

        // The disabled speed group shows nothing. Display 1 of bank 1 is unassigned, so 888
        // appears only on displays 0 and 2, and the whole frame has just those two non-zero bytes.
        Assert.Equal(Text("8 8", 3), Shown(frame.Segments, 1, 3));
        Assert.Equal(2, frame.Segments.Count(b => b != 0));
    }
}
