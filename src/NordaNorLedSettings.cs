/*
 * Holds the settings for one of the eight segments of a LEDs display. These cover which value
 * drives the segment, its unit or formula, an on condition, one blink rule per speed, and an
 * invert flag for flag values. NordaNorGroup.Normalize calls Normalize with the segment index,
 * which fixes Bit, fills null sub-objects and rebuilds Blink. The UI flags at the end decide
 * whether Invert or a condition is offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHubNordaNor
{
    public class NordaNorLedSettings : NotifyBase
    {
        private NordaNorData data;
        private NordaNorUnit unit;
        private ExpressionValue formula = new ExpressionValue();
        private bool invert;

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorData Data
        {
            get { return data; }
            set
            {
                // Re-announces every derived flag, then moves Unit to the first allowed unit if
                // the old one no longer fits Data.
                if (Set(ref data, value))
                {
                    OnPropertyChanged("AvailableUnits");
                    OnPropertyChanged("HasUnits");
                    OnPropertyChanged("IsFormula");
                    OnPropertyChanged("IsFlag");
                    OnPropertyChanged("IsUsed");
                    OnPropertyChanged("ShowInvert");
                    OnPropertyChanged("ShowCondition");
                    if (!AvailableUnits.Contains(Unit))
                    {
                        Unit = AvailableUnits[0];
                    }
                }
            }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorUnit Unit
        {
            get { return unit; }
            set { Set(ref unit, value); }
        }

        public ExpressionValue Formula
        {
            get { return formula; }
            set { Set(ref formula, value ?? new ExpressionValue()); }
        }

        public bool Invert
        {
            get { return invert; }
            set { Set(ref invert, value); }
        }

        public NordaNorCondition OnCondition { get; set; }

        /// <summary>
        /// One rule per blink speed, so the condition may be different for each.
        /// </summary>
        public List<NordaNorBlinkRule> Blink { get; set; }

        public void Normalize(int bit)
        {
            // Bit is not saved, so it reads 0 after loading until this runs. Title indexes
            // SegmentNames with it, so bit must be in 0..7.
            Bit = bit;
            formula = formula ?? new ExpressionValue();
            OnCondition = OnCondition ?? new NordaNorCondition();

            // Rebuilds Blink as exactly three rules in Slow, Normal, Fast order, reusing the first
            // saved rule for each speed and creating a blank one for any that is missing. Null
            // rules, duplicates and rules with other speeds are dropped, and each rule is then
            // normalized with the speed at its index.
            var rules = Blink ?? new List<NordaNorBlinkRule>();
            NordaNorBlinkSpeed[] speeds = { NordaNorBlinkSpeed.Slow, NordaNorBlinkSpeed.Normal, NordaNorBlinkSpeed.Fast };
            Blink = speeds
                .Select(speed => rules.FirstOrDefault(r => r != null && r.Speed == speed) ?? new NordaNorBlinkRule())
                .ToList();
            for (int i = 0; i < speeds.Length; i++)
            {
                Blink[i].Normalize(speeds[i]);
            }

            if (!AvailableUnits.Contains(Unit))
            {
                Unit = AvailableUnits[0];
            }
        }

        /// <summary>Which of the 8 segments this is, set by Normalize().</summary>
        [JsonIgnore]
        public int Bit { get; private set; }

        public static readonly string[] SegmentNames =
        {
            "A", "B", "C", "D", "E", "F", "G", "DP"
        };

        [JsonIgnore]
        public string Title
        {
            get { return "Segment " + SegmentNames[Bit]; }
        }

        [JsonIgnore]
        public NordaNorUnit[] AvailableUnits
        {
            get { return NordaNorTelemetry.UnitsFor(Data); }
        }

        [JsonIgnore]
        public bool HasUnits
        {
            get { return AvailableUnits.Length > 1 || AvailableUnits[0] != NordaNorUnit.None; }
        }

        [JsonIgnore]
        public bool IsFormula
        {
            get { return Data == NordaNorData.Formula; }
        }

        [JsonIgnore]
        public bool IsFlag
        {
            get { return NordaNorTelemetry.Info(Data).Kind == NordaNorKind.Flag; }
        }

        [JsonIgnore]
        public bool IsUsed
        {
            get { return Data != NordaNorData.None; }
        }

        [JsonIgnore]
        public bool ShowInvert
        {
            // For a used segment, exactly one of ShowInvert and ShowCondition is true: flag values
            // offer Invert, and every other kind offers a condition. Both are false when Data is
            // None.
            get { return IsUsed && IsFlag; }
        }

        [JsonIgnore]
        public bool ShowCondition
        {
            get { return IsUsed && !IsFlag; }
        }
    }
}
