/*
 * Describes every telemetry item the plugin can show and reads its current value from a SimHub
 * StatusDataBase snapshot. BuildCatalogue fills All with a category, a kind and the allowed units
 * for each NordaNorData, and ByData indexes that catalogue for Info and UnitsFor. Number, Flag,
 * LapTime, Delta and Gap each read the items of their kind from the snapshot. The private
 * Temperature, Volume, ToBar, TyrePressure and Pressure helpers convert raw game values, whose
 * unit is given as a string, into the unit the caller asks for.
 */
using GameReaderCommon;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHubNordaNor
{
    internal static class NordaNorTelemetry
    {
        /// <summary>
        /// Litres in one US gallon, and psi in one bar, used by the volume and pressure
        /// conversions.
        /// </summary>
        private const double LitresPerGallon = 3.785411784;
        private const double PsiPerBar = 14.5037738;
        /// <summary>
        /// Each array is shared by reference by every catalogue entry that uses it, and UnitsFor
        /// hands out the same instance, so changing an element changes it for all of those entries.
        /// </summary>
        private static readonly NordaNorUnit[] NoUnit = new[] { NordaNorUnit.None };
        private static readonly NordaNorUnit[] SpeedUnits = new[] { NordaNorUnit.Kmh, NordaNorUnit.Mph };
        private static readonly NordaNorUnit[] RpmUnits = new[] { NordaNorUnit.Rpm };
        private static readonly NordaNorUnit[] PercentUnits = new[] { NordaNorUnit.Percent };
        private static readonly NordaNorUnit[] VolumeUnits = new[] { NordaNorUnit.Litres, NordaNorUnit.Gallons };
        private static readonly NordaNorUnit[] TemperatureUnits = new[] { NordaNorUnit.Celsius, NordaNorUnit.Fahrenheit };
        private static readonly NordaNorUnit[] PressureUnits = new[] { NordaNorUnit.Bar, NordaNorUnit.Psi, NordaNorUnit.KPa };
        /// <summary>
        /// Holds the same units as PressureUnits, but with Psi listed first.
        /// </summary>
        private static readonly NordaNorUnit[] TyrePressureUnits = new[] { NordaNorUnit.Psi, NordaNorUnit.Bar, NordaNorUnit.KPa };
        private static readonly NordaNorUnit[] MetreUnits = new[] { NordaNorUnit.Metres };
        private static readonly NordaNorUnit[] GUnits = new[] { NordaNorUnit.G };
        /// <summary>
        /// Static initializers run in textual order: the unit arrays above must exist before
        /// BuildCatalogue runs, and All must be built before ByData indexes it. Moving these fields
        /// would leave null references.
        /// </summary>
        public static readonly IReadOnlyList<NordaNorDataInfo> All = BuildCatalogue();
        /// <summary>
        /// ToDictionary throws on a duplicate key, so each NordaNorData may appear in only one Add
        /// call, or the type initializer fails.
        /// </summary>
        private static readonly Dictionary<NordaNorData, NordaNorDataInfo> ByData = All.ToDictionary(i => i.Data);

        /// <summary>
        /// Never returns null: any data without a catalogue entry falls back to the None entry,
        /// which BuildCatalogue always adds.
        /// </summary>
        public static NordaNorDataInfo Info(NordaNorData data)
        {
            NordaNorDataInfo info;
            return ByData.TryGetValue(data, out info) ? info : ByData[NordaNorData.None];
        }

        /// <summary>
        /// Returns the shared array itself, not a copy.
        /// </summary>
        public static NordaNorUnit[] UnitsFor(NordaNorData data)
        {
            return Info(data).Units;
        }

        private static List<NordaNorDataInfo> BuildCatalogue()
        {
            var list = new List<NordaNorDataInfo>();
            // This None entry is what Info returns for unknown data, so removing it makes every
            // unknown lookup throw.
            Add("", NordaNorKind.Number, NoUnit, NordaNorData.None);
            Add("Car", NordaNorKind.Number, SpeedUnits, NordaNorData.Speed);
            Add("Car", NordaNorKind.Number, RpmUnits, NordaNorData.Rpm);
            Add("Car", NordaNorKind.Number, PercentUnits, NordaNorData.RpmPercent);
            Add("Car", NordaNorKind.Gear, NoUnit, NordaNorData.Gear);
            Add("Car", NordaNorKind.Number, PercentUnits, NordaNorData.Throttle, NordaNorData.Brake, NordaNorData.Clutch, NordaNorData.BrakeBias);
            Add("Car", NordaNorKind.Number, GUnits, NordaNorData.Acceleration);
            Add("Engine", NordaNorKind.Number, VolumeUnits, NordaNorData.Fuel);
            Add("Engine", NordaNorKind.Number, PercentUnits, NordaNorData.FuelPercent);
            Add("Engine", NordaNorKind.Number, TemperatureUnits, NordaNorData.WaterTemperature, NordaNorData.OilTemperature);
            Add("Engine", NordaNorKind.Number, PressureUnits, NordaNorData.OilPressure, NordaNorData.TurboPressure);
            Add("Engine", NordaNorKind.Number, PercentUnits, NordaNorData.ErsCharge);
            Add("Race", NordaNorKind.Number, NoUnit, NordaNorData.Position, NordaNorData.CurrentLap, NordaNorData.TotalLaps, NordaNorData.Cars);
            Add("Race", NordaNorKind.Number, MetreUnits, NordaNorData.LapDistance);
            Add("Race", NordaNorKind.Number, PercentUnits, NordaNorData.LapDistancePercent);
            Add("Times", NordaNorKind.LapTime, NoUnit, NordaNorData.LapTime, NordaNorData.LastLapTime, NordaNorData.BestLapTime, NordaNorData.SectorTime);
            Add("Times", NordaNorKind.Delta, NoUnit, NordaNorData.DeltaToSessionBest, NordaNorData.DeltaToAllTimeBest);
            Add("Times", NordaNorKind.Gap, NoUnit, NordaNorData.GapToLeader, NordaNorData.GapToCarAhead, NordaNorData.GapToCarBehind);
            Add("Weather", NordaNorKind.Number, TemperatureUnits, NordaNorData.AirTemperature, NordaNorData.RoadTemperature);
            Add("Tyres and brakes", NordaNorKind.Number, TyrePressureUnits, NordaNorData.TyrePressureFL, NordaNorData.TyrePressureFR, NordaNorData.TyrePressureRL, NordaNorData.TyrePressureRR);
            Add("Tyres and brakes", NordaNorKind.Number, TemperatureUnits,
                NordaNorData.TyreTempFL, NordaNorData.TyreTempFR, NordaNorData.TyreTempRL, NordaNorData.TyreTempRR,
                NordaNorData.TyreTempFLInner, NordaNorData.TyreTempFLMiddle, NordaNorData.TyreTempFLOuter,
                NordaNorData.TyreTempFRInner, NordaNorData.TyreTempFRMiddle, NordaNorData.TyreTempFROuter,
                NordaNorData.TyreTempRLInner, NordaNorData.TyreTempRLMiddle, NordaNorData.TyreTempRLOuter,
                NordaNorData.TyreTempRRInner, NordaNorData.TyreTempRRMiddle, NordaNorData.TyreTempRROuter);
            Add("Tyres and brakes", NordaNorKind.Number, PercentUnits, NordaNorData.TyreWearFL, NordaNorData.TyreWearFR, NordaNorData.TyreWearRL, NordaNorData.TyreWearRR);
            Add("Tyres and brakes", NordaNorKind.Number, TemperatureUnits, NordaNorData.BrakeTempFL, NordaNorData.BrakeTempFR, NordaNorData.BrakeTempRL, NordaNorData.BrakeTempRR);
            Add("Indicators", NordaNorKind.Flag, NoUnit,
                NordaNorData.FlagBlack, NordaNorData.FlagBlue, NordaNorData.FlagGreen, NordaNorData.FlagYellow,
                NordaNorData.FlagWhite, NordaNorData.FlagOrange, NordaNorData.FlagCheckered, NordaNorData.Abs,
                NordaNorData.TractionControl, NordaNorData.PitLimiter, NordaNorData.InPitLane, NordaNorData.InPit,
                NordaNorData.Ignition, NordaNorData.EngineRunning, NordaNorData.ShiftLight, NordaNorData.TurnLeft,
                NordaNorData.TurnRight, NordaNorData.TurnAny, NordaNorData.Hazard, NordaNorData.SpotterLeft,
                NordaNorData.SpotterRight, NordaNorData.Handbrake, NordaNorData.FuelAlert, NordaNorData.DrsAvailable,
                NordaNorData.DrsActive);
            Add("SimHub", NordaNorKind.Number, NoUnit, NordaNorData.Formula);
            Add("SimHub", NordaNorKind.Leds, NoUnit, NordaNorData.Leds);
            return list;

            // A local function that captures list, so each call appends one entry per item, all
            // with the same category, kind and units array.
            void Add(string category, NordaNorKind kind, NordaNorUnit[] units, params NordaNorData[] items)
            {
                list.AddRange(items.Select(d => new NordaNorDataInfo { Data = d, Category = category, Kind = kind, Units = units }));
            }
        }

        /// <summary>
        /// Looks up the enum member's field and uses its DescriptionAttribute text if it has one. A
        /// value that is not a named member has no field, so GetField returns null and
        /// value.ToString() is returned instead, as it is for members without the attribute.
        /// </summary>
        public static string Describe(System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : System.Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return description?.Description ?? value.ToString();
        }

        /// <summary>
        /// Returns the value of a numeric or gear item in the requested unit, where a conversion
        /// exists. Flag items become 1.0 or 0.0. Every other item without a case here, including
        /// Formula, Leds and the lap time, delta and gap kinds, yields null.
        /// </summary>
        public static double? Number(StatusDataBase d, NordaNorData data, NordaNorUnit unit)
        {
            switch (data)
            {
                // Any unit other than Mph yields km/h.
                case NordaNorData.Speed: return unit == NordaNorUnit.Mph ? d.SpeedMph : d.SpeedKmh;
                case NordaNorData.Rpm: return d.Rpms;
                // Returns 0 when MaxRpm is not positive, instead of dividing by it. Example: 6000
                // rpm with a 8000 maximum gives 75.
                case NordaNorData.RpmPercent: return d.MaxRpm > 0 ? d.Rpms / d.MaxRpm * 100 : 0;
                case NordaNorData.Gear:
                    // Null when the gear text cannot be parsed.
                    return GearNumber(d.Gear);
                case NordaNorData.Throttle: return d.Throttle;
                case NordaNorData.Brake: return d.Brake;
                case NordaNorData.Clutch: return d.Clutch;
                case NordaNorData.BrakeBias: return d.BrakeBias;
                case NordaNorData.Acceleration: return d.GlobalAccelerationG;
                case NordaNorData.Fuel: return Volume(d.Fuel, d.FuelUnit, unit);
                case NordaNorData.FuelPercent: return d.FuelPercent;
                case NordaNorData.WaterTemperature: return Temperature(d.WaterTemperature, d.TemperatureUnit, unit);
                case NordaNorData.OilTemperature: return Temperature(d.OilTemperature, d.TemperatureUnit, unit);
                // Oil pressure is first normalised to bar from its reported unit. TurboBar goes to
                // Pressure directly, as bar.
                case NordaNorData.OilPressure: return Pressure(ToBar(d.OilPressure, d.OilPressureUnit), unit);
                case NordaNorData.TurboPressure: return Pressure(d.TurboBar, unit);
                case NordaNorData.ErsCharge: return d.ERSPercent;
                case NordaNorData.Position: return d.Position;
                case NordaNorData.CurrentLap: return d.CurrentLap;
                case NordaNorData.TotalLaps: return d.TotalLaps;
                case NordaNorData.Cars: return d.OpponentsCount;
                case NordaNorData.LapDistance: return d.TrackPositionMeters;
                // Scaled by 100, so a position of 0.25 becomes 25.
                case NordaNorData.LapDistancePercent: return d.TrackPositionPercent * 100;
                case NordaNorData.AirTemperature: return Temperature(d.AirTemperature, d.TemperatureUnit, unit);
                case NordaNorData.RoadTemperature: return Temperature(d.RoadTemperature, d.TemperatureUnit, unit);
                case NordaNorData.TyrePressureFL: return TyrePressure(d.TyrePressureFrontLeft, d.TyrePressureUnit, unit);
                case NordaNorData.TyrePressureFR: return TyrePressure(d.TyrePressureFrontRight, d.TyrePressureUnit, unit);
                case NordaNorData.TyrePressureRL: return TyrePressure(d.TyrePressureRearLeft, d.TyrePressureUnit, unit);
                case NordaNorData.TyrePressureRR: return TyrePressure(d.TyrePressureRearRight, d.TyrePressureUnit, unit);
                case NordaNorData.TyreTempFL: return Temperature(d.TyreTemperatureFrontLeft, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempFR: return Temperature(d.TyreTemperatureFrontRight, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRL: return Temperature(d.TyreTemperatureRearLeft, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRR: return Temperature(d.TyreTemperatureRearRight, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempFLInner: return Temperature(d.TyreTemperatureFrontLeftInner, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempFLMiddle: return Temperature(d.TyreTemperatureFrontLeftMiddle, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempFLOuter: return Temperature(d.TyreTemperatureFrontLeftOuter, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempFRInner: return Temperature(d.TyreTemperatureFrontRightInner, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempFRMiddle: return Temperature(d.TyreTemperatureFrontRightMiddle, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempFROuter: return Temperature(d.TyreTemperatureFrontRightOuter, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRLInner: return Temperature(d.TyreTemperatureRearLeftInner, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRLMiddle: return Temperature(d.TyreTemperatureRearLeftMiddle, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRLOuter: return Temperature(d.TyreTemperatureRearLeftOuter, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRRInner: return Temperature(d.TyreTemperatureRearRightInner, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRRMiddle: return Temperature(d.TyreTemperatureRearRightMiddle, d.TemperatureUnit, unit);
                case NordaNorData.TyreTempRROuter: return Temperature(d.TyreTemperatureRearRightOuter, d.TemperatureUnit, unit);
                case NordaNorData.TyreWearFL: return d.TyreWearFrontLeft;
                case NordaNorData.TyreWearFR: return d.TyreWearFrontRight;
                case NordaNorData.TyreWearRL: return d.TyreWearRearLeft;
                case NordaNorData.TyreWearRR: return d.TyreWearRearRight;
                case NordaNorData.BrakeTempFL: return Temperature(d.BrakeTemperatureFrontLeft, d.TemperatureUnit, unit);
                case NordaNorData.BrakeTempFR: return Temperature(d.BrakeTemperatureFrontRight, d.TemperatureUnit, unit);
                case NordaNorData.BrakeTempRL: return Temperature(d.BrakeTemperatureRearLeft, d.TemperatureUnit, unit);
                case NordaNorData.BrakeTempRR: return Temperature(d.BrakeTemperatureRearRight, d.TemperatureUnit, unit);
                // Any item of kind Flag is routed through Flag.
                default: return Info(data).Kind == NordaNorKind.Flag ? (Flag(d, data) ? 1.0 : 0.0) : (double?)null;
            }
        }

        /// <summary>
        /// Nonzero counts as on for most fields. ShiftLight and Handbrake need a value above zero,
        /// so negative values read as off. TurnAny needs either indicator and Hazard needs both.
        /// Items that are not flags return false.
        /// </summary>
        public static bool Flag(StatusDataBase d, NordaNorData data)
        {
            switch (data)
            {
                case NordaNorData.FlagBlack: return d.Flag_Black != 0;
                case NordaNorData.FlagBlue: return d.Flag_Blue != 0;
                case NordaNorData.FlagGreen: return d.Flag_Green != 0;
                case NordaNorData.FlagYellow: return d.Flag_Yellow != 0;
                case NordaNorData.FlagWhite: return d.Flag_White != 0;
                case NordaNorData.FlagOrange: return d.Flag_Orange != 0;
                case NordaNorData.FlagCheckered: return d.Flag_Checkered != 0;
                case NordaNorData.Abs: return d.ABSActive != 0;
                case NordaNorData.TractionControl: return d.TCActive != 0;
                case NordaNorData.PitLimiter: return d.PitLimiterOn != 0;
                case NordaNorData.InPitLane: return d.IsInPitLane != 0;
                case NordaNorData.InPit: return d.IsInPit != 0;
                case NordaNorData.Ignition: return d.EngineIgnitionOn != 0;
                case NordaNorData.EngineRunning: return d.EngineStarted != 0;
                case NordaNorData.ShiftLight: return d.CarSettings_RPMRedLineReached > 0;
                case NordaNorData.TurnLeft: return d.TurnIndicatorLeft != 0;
                case NordaNorData.TurnRight: return d.TurnIndicatorRight != 0;
                case NordaNorData.TurnAny: return d.TurnIndicatorLeft != 0 || d.TurnIndicatorRight != 0;
                case NordaNorData.Hazard: return d.TurnIndicatorLeft != 0 && d.TurnIndicatorRight != 0;
                case NordaNorData.SpotterLeft: return d.SpotterCarLeft != 0;
                case NordaNorData.SpotterRight: return d.SpotterCarRight != 0;
                case NordaNorData.Handbrake: return d.Handbrake > 0;
                case NordaNorData.FuelAlert: return d.CarSettings_FuelAlertActive != 0;
                case NordaNorData.DrsAvailable: return d.DRSAvailable != 0;
                case NordaNorData.DrsActive: return d.DRSEnabled != 0;
                default: return false;
            }
        }

        /// <summary>
        /// Gives the lap or sector time in seconds, so 1:32.500 becomes 92.5. Other data returns 0,
        /// not null.
        /// </summary>
        public static double LapTime(StatusDataBase d, NordaNorData data)
        {
            switch (data)
            {
                case NordaNorData.LapTime: return d.CurrentLapTime.TotalSeconds;
                case NordaNorData.LastLapTime: return d.LastLapTime.TotalSeconds;
                case NordaNorData.BestLapTime: return d.BestLapTime.TotalSeconds;
                case NordaNorData.SectorTime: return d.LastSectorTime.TotalSeconds;
                default: return 0;
            }
        }

        /// <summary>
        /// Null for any data that is not one of the two delta items.
        /// </summary>
        public static double? Delta(StatusDataBase d, NordaNorData data)
        {
            switch (data)
            {
                case NordaNorData.DeltaToSessionBest: return d.DeltaToSessionBest;
                case NordaNorData.DeltaToAllTimeBest: return d.DeltaToAllTimeBest;
                default: return null;
            }
        }

        /// <summary>
        /// Finds the player entry in Opponents. If the list is null or no entry has IsPlayer,
        /// seconds stays null and laps stays 0. The car ahead or behind is the first opponent whose
        /// Position is one less or one more than the player's. If no such car exists, seconds stays
        /// null.
        /// </summary>
        public static void Gap(StatusDataBase d, NordaNorData data, out double? seconds, out int laps)
        {
            seconds = null;
            laps = 0;
            var opponents = d.Opponents;
            var player = opponents == null ? null : opponents.FirstOrDefault(o => o != null && o.IsPlayer);
            if (player == null) return;
            switch (data)
            {
                case NordaNorData.GapToLeader:
                    seconds = player.GaptoLeader;
                    // A null LapsToLeader counts as 0 laps, and the sign is dropped.
                    laps = System.Math.Abs(player.LapsToLeader ?? 0);
                    break;
                case NordaNorData.GapToCarAhead:
                {
                    var ahead = opponents.FirstOrDefault(o => o != null && o.Position == player.Position - 1);
                    seconds = ahead?.GaptoPlayer;
                    laps = System.Math.Abs(ahead?.LapsToPlayer ?? 0);
                    break;
                }
                case NordaNorData.GapToCarBehind:
                {
                    var behind = opponents.FirstOrDefault(o => o != null && o.Position == player.Position + 1);
                    // Laps is not set for the car behind and remains 0.
                    seconds = behind?.GaptoPlayer;
                    break;
                }
            }
            // The sign is dropped, so a gap of -1.8 and a gap of 1.8 both give 1.8.
            if (seconds.HasValue) seconds = System.Math.Abs(seconds.Value);
        }

        /// <summary>
        /// Trims and uppercases the text, then maps N to 0, R to -1, "R2" to -2 and "3" to 3. Null,
        /// empty and other text such as "P" give null.
        /// </summary>
        public static int? GearNumber(string gear)
        {
            gear = (gear ?? string.Empty).Trim().ToUpperInvariant();
            if (gear == "N") return 0;
            if (gear == "R") return -1;
            int n;
            if (gear.StartsWith("R") && int.TryParse(gear.Substring(1), out n)) return -n;
            return int.TryParse(gear, out n) ? n : (int?)null;
        }

        private static double Temperature(double value, string sourceUnit, NordaNorUnit target)
        {
            // The check for 'F' is case-sensitive, unlike the "gal" check in Volume. A null or
            // empty unit is treated as Celsius.
            bool sourceIsFahrenheit = !string.IsNullOrEmpty(sourceUnit) && sourceUnit.IndexOf('F') >= 0;
            // Converts only when source and target differ: 20 C gives 68 F, and 212 F gives 100 C.
            // Any other target returns the value unchanged.
            if (target == NordaNorUnit.Fahrenheit && !sourceIsFahrenheit) return value * 9 / 5 + 32;
            if (target == NordaNorUnit.Celsius && sourceIsFahrenheit) return (value - 32) * 5 / 9;
            return value;
        }

        private static double Volume(double value, string sourceUnit, NordaNorUnit target)
        {
            // Any unit text without "gal" in it is treated as litres. Example: 37.85411784 L
            // requested in Gallons gives 10.
            bool sourceIsGallons = !string.IsNullOrEmpty(sourceUnit) && sourceUnit.IndexOf("gal", System.StringComparison.OrdinalIgnoreCase) >= 0;
            if (target == NordaNorUnit.Gallons && !sourceIsGallons) return value / LitresPerGallon;
            if (target == NordaNorUnit.Litres && sourceIsGallons) return value * LitresPerGallon;
            return value;
        }

        private static double ToBar(double value, string sourceUnit)
        {
            // An empty or unrecognised unit is taken as bar already. Psi is checked before kPa.
            // Example: 29 psi gives about 2.0 bar, and 250 kPa gives 2.5 bar.
            if (string.IsNullOrEmpty(sourceUnit)) return value;
            if (sourceUnit.IndexOf("psi", System.StringComparison.OrdinalIgnoreCase) >= 0) return value / PsiPerBar;
            if (sourceUnit.IndexOf("kpa", System.StringComparison.OrdinalIgnoreCase) >= 0) return value / 100;
            return value;
        }

        private static double TyrePressure(double value, string sourceUnit, NordaNorUnit target)
        {
            // Unlike ToBar, an empty unit here means psi. Example: 27.5 with no unit gives about
            // 1.896 bar, which comes back as 27.5 when Psi is the target.
            double bar = string.IsNullOrEmpty(sourceUnit) ? value / PsiPerBar : ToBar(value, sourceUnit);
            if (!string.IsNullOrEmpty(sourceUnit) && sourceUnit.IndexOf("bar", System.StringComparison.OrdinalIgnoreCase) < 0
                && sourceUnit.IndexOf("psi", System.StringComparison.OrdinalIgnoreCase) < 0
                && sourceUnit.IndexOf("kpa", System.StringComparison.OrdinalIgnoreCase) < 0)
            {
                // A unit naming none of bar, psi or kPa is also taken as psi, which overrides
                // ToBar's bar default.
                bar = value / PsiPerBar;
            }
            return Pressure(bar, target);
        }

        /// <summary>
        /// Psi and KPa are converted, and any other target, including Bar, gets the bar value
        /// unchanged. Example: 2 bar gives about 29.01 psi or 200 kPa.
        /// </summary>
        private static double Pressure(double bar, NordaNorUnit target)
        {
            switch (target)
            {
                case NordaNorUnit.Psi: return bar * PsiPerBar;
                case NordaNorUnit.KPa: return bar * 100;
                default: return bar;
            }
        }
    }
}
