/*
 * Holds the saved settings for one display group, plus a custom label for each truck-gearbox gear,
 * and exposes derived values for a settings UI. Setting Data, Integers, Decimals or TimeFormat
 * re-announces DigitCount, DigitsText and Summary, so bound views refresh together. Normalize
 * repairs a freshly loaded group. It assigns a missing Id, fills null sub-objects, rebuilds
 * TruckGears to one entry per gear from -10 to 20 and Leds to exactly eight, and moves Unit back
 * into the units allowed for Data. Properties marked JsonIgnore are computed or in-memory state
 * and are not written to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHubNordaNor
{
    /// <summary>
    /// One of these exists per gear of a truck gearbox; NordaNorGroup.Normalize creates one for
    /// each gear from MinTruckGear to MaxTruckGear.
    /// </summary>
    public class NordaNorTruckGear : NotifyBase
    {
        private string text;

        /// <summary>SimHub's Gear: negative = reverse (R1, R2, ...), 0 = neutral, positive = forward.</summary>
        public int Gear { get; set; }

        public string Text
        {
            get { return text; }
            // Custom text is capped at six characters, so "CRAWLER" is stored as "CRAWLE". Null
            // stays null rather than becoming empty.
            set { Set(ref text, value == null ? null : (value.Length > 6 ? value.Substring(0, 6) : value)); }
        }

        /// <summary>The label shown on the truck display for this gear.</summary>
        [JsonIgnore]
        public string GearLabel
        {
            get
            {
                // Examples: Gear 0 gives "N", -2 gives "R2" and 7 gives "7".
                if (Gear == 0)
                    return "N";
                if (Gear < 0)
                    return "R" + (-Gear);
                return Gear.ToString();
            }
        }
    }

    public class NordaNorGroup : NotifyBase
    {
        /// <summary>
        /// The truck gear range is inclusive, so Normalize builds 20 - (-10) + 1 = 31 gear entries.
        /// </summary>
        public const int MinTruckGear = -10;
        public const int MaxTruckGear = 20;

        private bool enabled = true;
        private string name;
        private NordaNorData data = NordaNorData.Speed;
        private NordaNorUnit unit = NordaNorUnit.Kmh;
        private ExpressionValue formula = new ExpressionValue();
        private int integers = 3;
        private int decimals;
        private bool showDecimalPoint;
        private bool showLeadingZeros;
        private NordaNorBlinkSpeed blinkSpeed;
        private bool shiftLightFromGame;
        private bool blinkAtRpmEnabled;
        private double blinkAtRpm = 7000;
        private bool blinkAtPercentEnabled;
        private double blinkAtPercent = 90;
        private bool noBlinkFromGearEnabled;
        private int noBlinkFromGear = 5;
        private bool truckGearbox;
        private NordaNorTimeFormat timeFormat = NordaNorTimeFormat.ThreeDecimals;
        private NordaNorNoTime noTime = NordaNorNoTime.Dashes;

        /// <summary>
        /// These three fields are runtime lap-time state, kept in memory only and never saved with
        /// the group.
        /// </summary>
        [JsonIgnore]
        internal double LastCurrentLapTime;

        [JsonIgnore]
        internal double FrozenLapTime;

        [JsonIgnore]
        internal DateTime FrozenUntil;

        public string Id { get; set; }

        public string Name
        {
            get { return name; }
            set { Set(ref name, value); }
        }

        public bool Enabled
        {
            get { return enabled; }
            // Summary appends ", disabled" when the group is off, so it is re-announced here.
            set { if (Set(ref enabled, value)) OnPropertyChanged("Summary"); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorData Data
        {
            get { return data; }
            set
            {
                // Changing Data can change both the allowed units and the kind of value shown. If
                // the old Unit no longer fits, it falls back to the first allowed unit, and every
                // derived flag the UI binds to is then re-announced.
                if (Set(ref data, value))
                {
                    if (!AvailableUnits.Contains(Unit))
                    {
                        Unit = AvailableUnits[0];
                    }

                    OnPropertyChanged("AvailableUnits");
                    OnPropertyChanged("HasUnits");
                    OnPropertyChanged("Kind");
                    OnPropertyChanged("IsFormula");
                    OnPropertyChanged("IsNumber");
                    OnPropertyChanged("IsGear");
                    OnPropertyChanged("IsLapTime");
                    OnPropertyChanged("IsGap");
                    OnPropertyChanged("IsDelta");
                    OnPropertyChanged("IsLeds");
                    OnPropertyChanged("HasNoTimeOption");
                    DigitsChanged();
                }
            }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorUnit Unit
        {
            get { return unit; }
            set { if (Set(ref unit, value)) OnPropertyChanged("Summary"); }
        }

        /// <summary>Used when Data is Formula.</summary>
        public ExpressionValue Formula
        {
            get { return formula; }
            set { Set(ref formula, value ?? new ExpressionValue()); }
        }

        /// <summary>Digits before the decimal point, for Number groups.</summary>
        public int Integers
        {
            get { return integers; }
            // The value is clamped to 1..16, so 0 becomes 1 and 20 becomes 16. Set compares the
            // clamped value, so input that clamps to the current value raises nothing.
            set { if (Set(ref integers, Math.Max(1, Math.Min(16, value)))) DigitsChanged(); }
        }

        /// <summary>Digits after the decimal point, for Number groups.</summary>
        public int Decimals
        {
            get { return decimals; }
            // The value is clamped to 0..8. With Integers 3 and Decimals 2, a Number group needs 3
            // + 2 = 5 digits.
            set { if (Set(ref decimals, Math.Max(0, Math.Min(8, value)))) DigitsChanged(); }
        }

        public bool ShowDecimalPoint
        {
            get { return showDecimalPoint; }
            set { Set(ref showDecimalPoint, value); }
        }

        public bool ShowLeadingZeros
        {
            get { return showLeadingZeros; }
            set { Set(ref showLeadingZeros, value); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorBlinkSpeed BlinkSpeed
        {
            get { return blinkSpeed; }
            set { if (Set(ref blinkSpeed, value)) OnPropertyChanged("HasBlink"); }
        }

        public NordaNorCondition BlinkCondition { get; set; }

        public bool ShiftLightFromGame
        {
            get { return shiftLightFromGame; }
            set { Set(ref shiftLightFromGame, value); }
        }

        public bool BlinkAtRpmEnabled
        {
            get { return blinkAtRpmEnabled; }
            set { Set(ref blinkAtRpmEnabled, value); }
        }

        public double BlinkAtRpm
        {
            get { return blinkAtRpm; }
            set { Set(ref blinkAtRpm, value); }
        }

        public bool BlinkAtPercentEnabled
        {
            get { return blinkAtPercentEnabled; }
            set { Set(ref blinkAtPercentEnabled, value); }
        }

        public double BlinkAtPercent
        {
            get { return blinkAtPercent; }
            set { Set(ref blinkAtPercent, value); }
        }

        public bool NoBlinkFromGearEnabled
        {
            get { return noBlinkFromGearEnabled; }
            set { Set(ref noBlinkFromGearEnabled, value); }
        }

        public int NoBlinkFromGear
        {
            get { return noBlinkFromGear; }
            set { Set(ref noBlinkFromGear, value); }
        }

        public bool TruckGearbox
        {
            get { return truckGearbox; }
            set { Set(ref truckGearbox, value); }
        }

        public List<NordaNorTruckGear> TruckGears { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorTimeFormat TimeFormat
        {
            get { return timeFormat; }
            set { if (Set(ref timeFormat, value)) DigitsChanged(); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorNoTime NoTime
        {
            get { return noTime; }
            set { Set(ref noTime, value); }
        }

        /// <summary>
        /// Exactly 8 of these once Normalize() has run, one per segment of the
        /// display.
        /// </summary>
        public List<NordaNorLedSettings> Leds { get; set; }

        /// <summary>
        /// This is raised whenever an input of DigitCount changes, because DigitsText and Summary
        /// both read DigitCount.
        /// </summary>
        private void DigitsChanged()
        {
            OnPropertyChanged("DigitCount");
            OnPropertyChanged("DigitsText");
            OnPropertyChanged("Summary");
        }

        [JsonIgnore]
        public NordaNorKind Kind
        {
            get { return NordaNorTelemetry.Info(Data).Kind; }
        }

        /// <summary>How many digits this group needs.</summary>
        [JsonIgnore]
        public int DigitCount
        {
            get
            {
                // Built-in kinds have fixed widths. LapTime width follows TimeFormat: 4, 5, or 7
                // for any other format, including the default ThreeDecimals. Every kind not
                // listed, Number included, uses Integers + Decimals.
                switch (Kind)
                {
                    case NordaNorKind.Gear:
                        return 3;
                    case NordaNorKind.LapTime:
                        switch (TimeFormat)
                        {
                            case NordaNorTimeFormat.NoDecimals:
                                return 4;
                            case NordaNorTimeFormat.OneDecimal:
                                return 5;
                            default:
                                return 7;
                        }
                    case NordaNorKind.Gap:
                    case NordaNorKind.Delta:
                        return 6;
                    case NordaNorKind.Leds:
                        return 1;
                    default:
                        return Integers + Decimals;
                }
            }
        }

        [JsonIgnore]
        public string DigitsText
        {
            get { return "Uses " + DigitCount + (DigitCount == 1 ? " display." : " displays."); }
        }

        [JsonIgnore]
        public string Summary
        {
            get
            {
                // The text is built from the data description, then the unit in parentheses when
                // HasUnits, then the digit count. It uses "digit" only for a count of 1 and adds
                // ", disabled" when Enabled is false.
                string value = NordaNorTelemetry.Describe(Data);
                if (HasUnits) value += " (" + NordaNorTelemetry.Describe(Unit) + ")";
                value += ", " + DigitCount + (DigitCount == 1 ? " digit" : " digits");
                return Enabled ? value : value + ", disabled";
            }
        }

        [JsonIgnore]
        public NordaNorUnit[] AvailableUnits
        {
            get { return NordaNorTelemetry.UnitsFor(Data); }
        }

        [JsonIgnore]
        public bool HasUnits
        {
            // This is true when there is a real choice of units, or a single unit other than None.
            // Indexing [0] relies on UnitsFor returning at least one unit.
            get { return AvailableUnits.Length > 1 || AvailableUnits[0] != NordaNorUnit.None; }
        }

        [JsonIgnore]
        public bool IsFormula
        {
            get { return Data == NordaNorData.Formula; }
        }

        [JsonIgnore]
        public bool IsNumber
        {
            get { return Kind == NordaNorKind.Number; }
        }

        [JsonIgnore]
        public bool IsGear
        {
            get { return Kind == NordaNorKind.Gear; }
        }

        [JsonIgnore]
        public bool IsLapTime
        {
            get { return Kind == NordaNorKind.LapTime; }
        }

        [JsonIgnore]
        public bool IsGap
        {
            get { return Kind == NordaNorKind.Gap; }
        }

        [JsonIgnore]
        public bool IsDelta
        {
            get { return Kind == NordaNorKind.Delta; }
        }

        [JsonIgnore]
        public bool IsLeds
        {
            get { return Kind == NordaNorKind.Leds; }
        }

        [JsonIgnore]
        public bool HasNoTimeOption
        {
            // The no-time choice applies only to lap-time and gap groups, not to delta.
            get { return IsLapTime || IsGap; }
        }

        [JsonIgnore]
        public bool HasBlink
        {
            get { return BlinkSpeed != NordaNorBlinkSpeed.Off; }
        }

        public void Normalize()
        {
            // A missing Id gets a new GUID in "N" form, 32 hex digits without hyphens; an existing
            // Id is kept.
            Id = string.IsNullOrEmpty(Id) ? Guid.NewGuid().ToString("N") : Id;
            // The field is assigned directly, not through the property, so no change notification
            // is raised during repair.
            formula = formula ?? new ExpressionValue();
            BlinkCondition = BlinkCondition ?? new NordaNorCondition();

            // Keeps the first saved entry for each gear in range and creates a blank one for any
            // gap. Null entries, duplicates and gears outside -10..20 are dropped, so the list
            // always runs in order from -10 up.
            var gears = TruckGears ?? new List<NordaNorTruckGear>();
            TruckGears = Enumerable.Range(MinTruckGear, MaxTruckGear - MinTruckGear + 1)
                .Select(g => gears.FirstOrDefault(t => t != null && t.Gear == g) ??
                             new NordaNorTruckGear { Gear = g })
                .ToList();

            // Saved LEDs are taken by position: slots 0..7 keep their entry unless it is null,
            // extra entries past eight are dropped and missing ones are created. Each one then
            // receives its segment index.
            var leds = Leds ?? new List<NordaNorLedSettings>();
            Leds = Enumerable.Range(0, 8)
                .Select(i => i < leds.Count && leds[i] != null ? leds[i] : new NordaNorLedSettings())
                .ToList();
            for (int i = 0; i < Leds.Count; i++)
            {
                Leds[i].Normalize(i);
            }

            // A saved Unit that is not allowed for Data is replaced by the first allowed one. This
            // goes through the property, so Summary is re-announced.
            if (!AvailableUnits.Contains(Unit))
            {
                Unit = AvailableUnits[0];
            }
        }
    }
}
