/*
 * Builds one frame of segment and blink data for a controller from one telemetry sample. Each
 * enabled group in the controller's snapshot is rendered once into a GroupOutput, choosing a
 * renderer by the group's kind. A group that throws is logged and left out. Then each assigned
 * display copies one digit of its group's output into the frame slot for its bank and display. The
 * per-kind renderers right-align text or numbers through NordaNorFont and OR in decimal points,
 * while formulas go through the NCalc engine and ToNumber. RenderLapTime keeps state on the group
 * between frames to hold a just-finished lap on screen.
 */
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SimHubNordaNor
{
    /// <summary>
    /// Turns one frame of telemetry into display contents for every controller.
    /// Groups are rendered once and then placed wherever they are assigned.
    /// </summary>
    internal static class NordaNorRenderer
    {
        /// <summary>How long the previous time is shown after the current lap time resets.</summary>
        private const double LapTimeFreezeSeconds = 4;

        public static NordaNorFrame Render(StatusDataBase data, NordaNorControllerSettings controller, NCalcEngineBase engine, DateTime now)
        {
            // Keyed by group Id; a display whose group is disabled, failed or absent gets nothing,
            // so its slot keeps the new frame's default contents.
            var rendered = new Dictionary<string, GroupOutput>();
            // Reads GroupsSnapshot, the array that RefreshGroups replaces, rather than the live
            // Groups collection.
            foreach (var group in controller.GroupsSnapshot)
            {
                if (!group.Enabled)
                {
                    continue;
                }
                try
                {
                    // Catching per group keeps one bad group from blanking the others in the
                    // frame.
                    rendered[group.Id] = RenderGroup(group, data, engine, now);
                }
                catch (Exception exc)
                {
                    SimHub.Logging.Current.Warn("NORDANOR: group '" + group.Name + "' failed: " + exc.Message);
                }
            }

            var frame = new NordaNorFrame();
            foreach (var display in controller.Displays)
            {
                GroupOutput output;
                if (!display.IsAssigned || !rendered.TryGetValue(display.GroupId, out output))
                {
                    continue;
                }
                // Digit counts from the right: with 6 segments, Digit 1 reads index 5 and Digit 6
                // reads index 0; Digit 0 or values above the count fall outside and the display is
                // skipped.
                var source = output.Segments.Length - display.Digit;
                if (source < 0 || source >= output.Segments.Length)
                {
                    continue;
                }
                var index = NordaNorProtocol.FrameIndex(display.Bank, display.Display);
                frame.Segments[index] = output.Segments[source];
                frame.BlinkSlow[index] = output.Slow[source];
                frame.BlinkNormal[index] = output.Normal[source];
                frame.BlinkFast[index] = output.Fast[source];
            }
            return frame;
        }

        private static GroupOutput RenderGroup(NordaNorGroup group, StatusDataBase data, NCalcEngineBase engine, DateTime now)
        {
            var output = new GroupOutput(group.DigitCount);
            // Any kind not listed below is rendered as a number.
            switch (group.Kind)
            {
                case NordaNorKind.Gear:
                    RenderGear(group, data, output);
                    break;
                case NordaNorKind.LapTime:
                    RenderLapTime(group, data, output, now);
                    break;
                case NordaNorKind.Gap:
                    RenderGap(group, data, output);
                    break;
                case NordaNorKind.Delta:
                    RenderDelta(group, data, output);
                    break;
                case NordaNorKind.Leds:
                    RenderLeds(group, data, engine, output);
                    break;
                default:
                    RenderNumber(group, data, engine, output);
                    break;
            }
            return output;
        }

        private static void RenderNumber(NordaNorGroup group, StatusDataBase data, NCalcEngineBase engine, GroupOutput output)
        {
            double? value;
            if (group.IsFormula)
            {
                var evaluated = Evaluate(engine, group.Formula, group.Name);
                var text = evaluated as string;
                double parsed;
                // Only text that does not parse as an invariant-culture number is drawn as
                // letters; numeric strings and other results go on to ToNumber.
                if (text != null && !TryParse(text, out parsed))
                {
                    // Formulas may produce plain text ("ON", "LAPS").
                    var encoded = NordaNorFont.Text(text, output.Segments.Length);
                    Array.Copy(encoded, output.Segments, encoded.Length);
                    return;
                }
                value = ToNumber(evaluated);
            }
            else
            {
                value = NordaNorTelemetry.Number(data, group.Data, group.Unit);
            }

            // Missing, NaN or infinite values leave every digit of the group dark.
            if (!value.HasValue || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
            {
                return;
            }

            var digits = output.Segments.Length;
            // Used only for the blink test; truncation goes toward zero, so -2.7 tests as -2.
            var integerPart = Math.Truncate(value.Value);
            // Truncates rather than rounds: 12.349 with 2 decimals gives 1234. Without leading
            // zeros the minimum length is 1 + Decimals, so 0.05 shows as "005" and the point makes
            // "0.05". With leading zeros a minus sign takes the first digit: -1.5 gives "-150".
            var scaled = Math.Truncate(value.Value * Math.Pow(10, group.Decimals));
            // With leading zeros the number fills every digit, one fewer for negatives so the
            // minus sign fits.
            var minimumLength = group.ShowLeadingZeros ? digits - (scaled < 0 ? 1 : 0) : 1 + group.Decimals;
            var formatted = scaled.ToString(new string('0', minimumLength), CultureInfo.InvariantCulture);
            // Short results are right-aligned with spaces; long ones keep their rightmost digits,
            // so "123456" on 4 digits shows "3456".
            if (formatted.Length < digits)
            {
                formatted = new string(' ', digits - formatted.Length) + formatted;
            }
            else if (formatted.Length > digits)
            {
                formatted = formatted.Substring(formatted.Length - digits);
            }

            for (var i = 0; i < digits; i++)
            {
                output.Segments[i] = NordaNorFont.Get(formatted[i]);
            }

            if (group.ShowDecimalPoint)
            {
                // The point lights on the digit just left of the decimals.
                output.Segments[digits - 1 - group.Decimals] |= NordaNorFont.DecimalPoint;
            }

            if (group.BlinkSpeed != NordaNorBlinkSpeed.Off && group.BlinkCondition.Test(integerPart))
            {
                output.BlinkAll(group.BlinkSpeed);
            }
        }

        private static void RenderGear(NordaNorGroup group, StatusDataBase data, GroupOutput output)
        {
            // When GearNumber gives no number, the game's own gear text is shown as is.
            var gear = NordaNorTelemetry.GearNumber(data.Gear);
            byte[] text;
            if (group.TruckGearbox)
            {
                // Truck mode shows the mapped text for the current gear, or "---" when the gear is
                // unknown or has no mapping.
                var mapped = gear.HasValue ? group.TruckGears.Find(t => t.Gear == gear.Value) : null;
                text = mapped != null ? NordaNorFont.Text(mapped.Text ?? string.Empty, 3) : NordaNorFont.Text("---", 3);
            }
            else if (!gear.HasValue)
            {
                text = NordaNorFont.Text(data.Gear ?? string.Empty, 3);
            }
            else if (gear.Value > 0 && gear.Value < 1000)
            {
                text = NordaNorFont.Text(gear.Value.ToString(CultureInfo.InvariantCulture), 3);
            }
            else
            {
                // 0 shows "n", -1 shows "r", and any other value outside 1..999 shows "-".
                text = NordaNorFont.Text(gear.Value == 0 ? "n" : gear.Value == -1 ? "r" : "-", 3);
            }
            // Only the first three digits are written; any further digits of the group stay dark.
            Array.Copy(text, output.Segments, 3);

            var shiftLight = false;
            if (group.ShiftLightFromGame)
            {
                shiftLight = data.CarSettings_RPMRedLineReached > 0;
            }
            else if (!group.NoBlinkFromGearEnabled || (gear ?? 0) < group.NoBlinkFromGear)
            {
                // For example, 7200 rpm with a 8000 maximum gives 90 percent.
                var rpmPercent = data.MaxRpm > 0 ? data.Rpms / data.MaxRpm * 100 : 0;
                shiftLight = (group.BlinkAtRpmEnabled && data.Rpms >= group.BlinkAtRpm)
                             || (group.BlinkAtPercentEnabled && rpmPercent >= group.BlinkAtPercent);
            }
            if (shiftLight)
            {
                output.BlinkAll(NordaNorBlinkSpeed.Fast);
            }
        }

        private static void RenderLapTime(NordaNorGroup group, StatusDataBase data, GroupOutput output, DateTime now)
        {
            var seconds = NordaNorTelemetry.LapTime(data, group.Data);
            if (group.Data == NordaNorData.LapTime)
            {
                // The game's current-lap clock resets when a new lap starts; show the
                // just-finished lap for a moment instead of flashing 0.00.000.
                if (group.LastCurrentLapTime > 0 && seconds < group.LastCurrentLapTime && now >= group.FrozenUntil)
                {
                    var lastLap = data.LastLapTime.TotalSeconds;
                    group.FrozenLapTime = lastLap > 0 ? lastLap : group.LastCurrentLapTime;
                    group.FrozenUntil = now.AddSeconds(LapTimeFreezeSeconds);
                }
                // Updated every frame, even during a freeze, so the next drop is measured against
                // the latest clock value.
                group.LastCurrentLapTime = seconds;
                if (now < group.FrozenUntil)
                {
                    seconds = group.FrozenLapTime;
                }
            }

            // NaN fails the comparison, so one clamp covers negatives and NaN.
            if (!(seconds >= 0))
            {
                seconds = 0;
            }
            string value;
            // Zero, including clamped negatives and NaN, is shown according to the NoTime setting.
            if (seconds == 0)
            {
                if (group.NoTime == NordaNorNoTime.Blank)
                {
                    return;
                }
                var fill = group.NoTime == NordaNorNoTime.Dashes ? '-' : '0';
                value = new string(fill, output.Segments.Length);
            }
            else
            {
                var span = TimeSpan.FromSeconds(seconds);
                var minutes = (int)span.TotalMinutes;
                // Over 99 minutes would need a third minute digit, so the group stays dark.
                if (minutes > 99)
                {
                    return;
                }
                // Formats MMSSmmm and keeps as many characters as there are digits: 83.456 s gives
                // "0123456", shown on 6 digits as 01.23.45.
                var text = string.Format(CultureInfo.InvariantCulture, "{0:00}{1:00}{2:000}", minutes, span.Seconds, span.Milliseconds);
                value = text.Substring(0, output.Segments.Length);
            }
            for (var i = 0; i < output.Segments.Length; i++)
            {
                output.Segments[i] = NordaNorFont.Get(value[i]);
            }
            // Separators after the minutes and seconds.
            output.Segments[1] |= NordaNorFont.DecimalPoint;
            if (output.Segments.Length > 4)
            {
                output.Segments[3] |= NordaNorFont.DecimalPoint;
            }
        }

        private static void RenderGap(NordaNorGroup group, StatusDataBase data, GroupOutput output)
        {
            double? seconds;
            int laps;
            NordaNorTelemetry.Gap(data, group.Data, out seconds, out laps);

            string text;
            var useDots = true;
            if (laps > 0)
            {
                // Lap gaps are text without dots: 2 gives "2 LAPS", and 12 is cut to "12 LAP".
                text = (laps.ToString(CultureInfo.InvariantCulture) + " LAPS").PadRight(6).Substring(0, 6);
                useDots = false;
            }
            else if (seconds.HasValue && seconds.Value > 0 && !double.IsInfinity(seconds.Value) && seconds.Value < double.MaxValue)
            {
                // The cap keeps minutes to one digit; 75.5 s becomes "115500", shown as 1.15.500
                // by the dots below.
                var limited = Math.Min(seconds.Value, 599.999);
                var span = TimeSpan.FromSeconds(limited);
                text = string.Format(CultureInfo.InvariantCulture, "{0:0}{1:00}{2:000}", (int)span.TotalMinutes, span.Seconds, span.Milliseconds);
            }
            else if (group.NoTime == NordaNorNoTime.Blank)
            {
                return;
            }
            else
            {
                text = new string(group.NoTime == NordaNorNoTime.Dashes ? '-' : '0', 6);
            }

            // Gap output is always six characters, written to the first six digits.
            for (var i = 0; i < 6; i++)
            {
                output.Segments[i] = NordaNorFont.Get(text[i]);
            }
            if (useDots)
            {
                output.Segments[0] |= NordaNorFont.DecimalPoint;
                output.Segments[2] |= NordaNorFont.DecimalPoint;
            }
        }

        private static void RenderDelta(NordaNorGroup group, StatusDataBase data, GroupOutput output)
        {
            var seconds = NordaNorTelemetry.Delta(data, group.Data);
            if (!seconds.HasValue || double.IsNaN(seconds.Value))
            {
                return;
            }
            var negative = seconds.Value < 0;
            // The magnitude is capped at 99.999 s with the sign kept separately; a positive delta
            // shows a space instead of a sign.
            var span = TimeSpan.FromSeconds(Math.Min(Math.Abs(seconds.Value), 99.999));
            // -1.25 gives "-1250", padded to " -1250" and shown as " -1.250" by the point on index
            // 2; 12.5 gives " 12.500".
            var text = string.Format(CultureInfo.InvariantCulture, "{0}{1:0}{2:000}", negative ? "-" : " ", (int)span.TotalSeconds, span.Milliseconds).PadLeft(6);
            for (var i = 0; i < 6; i++)
            {
                output.Segments[i] = NordaNorFont.Get(text[i]);
            }
            output.Segments[2] |= NordaNorFont.DecimalPoint;
        }

        private static void RenderLeds(NordaNorGroup group, StatusDataBase data, NCalcEngineBase engine, GroupOutput output)
        {
            foreach (var led in group.Leds)
            {
                if (!led.IsUsed)
                {
                    continue;
                }
                double? value = led.IsFormula
                    ? ToNumber(Evaluate(engine, led.Formula, group.Name + " " + led.Title))
                    : NordaNorTelemetry.Number(data, led.Data, led.Unit);
                if (!value.HasValue)
                {
                    continue;
                }
                // Flag LEDs are on for any non-zero value, with Invert flipping that; other LEDs
                // use their on-condition.
                var on = led.IsFlag ? (value.Value != 0) != led.Invert : led.OnCondition.Test(value.Value);
                if (!on)
                {
                    continue;
                }
                // Every LED is one bit of digit 0's segment byte, so all LEDs of the group share
                // that single byte.
                var bit = (byte)(1 << led.Bit);
                output.Segments[0] |= bit;
                // An Always rule wins over conditional rules; otherwise the first When rule whose
                // condition holds sets the blink speed.
                var rule = led.Blink.Find(r => r.When == NordaNorBlinkWhen.Always)
                           ?? led.Blink.Find(r => r.When == NordaNorBlinkWhen.When && r.Condition.Test(value.Value));
                if (rule != null)
                {
                    output.Mask(rule.Speed)[0] |= bit;
                }
            }
        }

        private static object Evaluate(NCalcEngineBase engine, ExpressionValue formula, string context)
        {
            // No engine, no formula or a blank expression counts as no value, as does an
            // evaluation error below, leaving that output dark.
            if (engine == null || formula == null || formula.ExpressionIsNullOrWhiteSpace)
            {
                return null;
            }
            try
            {
                return engine.ParseValue(formula, () => "NORDANOR " + context);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts formula results: null stays null, bool becomes 1 or 0, TimeSpan becomes total
        /// seconds, and strings are parsed; anything that will not convert gives null.
        /// </summary>
        private static double? ToNumber(object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value is bool)
            {
                return ((bool)value) ? 1 : 0;
            }
            if (value is TimeSpan)
            {
                return ((TimeSpan)value).TotalSeconds;
            }
            var text = value as string;
            if (text != null)
            {
                double number;
                return TryParse(text, out number) ? (double?)number : null;
            }
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool TryParse(string text, out double value)
        {
            // Invariant culture makes "1.5" parse the same on every system locale; Float also
            // accepts a sign and an exponent.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>Per-group output cached by the renderer: one segment byte per display plus blink masks.</summary>
        private sealed class GroupOutput
        {
            public byte[] Segments;
            public byte[] Slow;
            public byte[] Normal;
            public byte[] Fast;

            public GroupOutput(int digits)
            {
                Segments = new byte[digits];
                Slow = new byte[digits];
                Normal = new byte[digits];
                Fast = new byte[digits];
            }

            /// <summary>
            /// Returns null for Off and any other speed without a mask, which BlinkAll checks for.
            /// </summary>
            public byte[] Mask(NordaNorBlinkSpeed speed)
            {
                switch (speed)
                {
                    case NordaNorBlinkSpeed.Slow: return Slow;
                    case NordaNorBlinkSpeed.Normal: return Normal;
                    case NordaNorBlinkSpeed.Fast: return Fast;
                    default: return null;
                }
            }

            public void BlinkAll(NordaNorBlinkSpeed speed)
            {
                var mask = Mask(speed);
                if (mask != null)
                {
                    for (var i = 0; i < mask.Length; i++)
                    {
                        // Every digit blinks at this speed, all of its segments included.
                        mask[i] = NordaNorFont.AllOn;
                    }
                }
            }
        }
    }
}
