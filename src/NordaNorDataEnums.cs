/*
 * Enumerations behind the controller settings: what a display shows, how conditions compare and
 * combine, when and how fast a display blinks, which telemetry value feeds it, and how an empty
 * lap time is drawn. The Description attributes supply the labels the settings page shows for the
 * values it offers. NordaNorData pins every member to an explicit number, from 0 to 88 with no
 * gaps.
 */
using System.ComponentModel;

namespace SimHubNordaNor
{
    // In each enum below the first member is 0, so a default value is the first listed: Number,
    // Equal, None, Off, Never, None, Blank.
    public enum NordaNorKind
    {
        /// <summary>
        /// NordaNorKind has no Description labels, and the settings control builds no item list
        /// from it, unlike the enums that follow.
        /// </summary>
        Number,
        Gear,
        LapTime,
        Gap,
        Delta,
        Leds,
        Flag
    }

    /// <summary>
    /// Description holds the label. The settings page passes these values to
    /// NordaNorTelemetry.Describe through EnumDescriptionConverter.
    /// </summary>
    public enum NordaNorCriteria
    {
        /// <summary>
        /// Each label is the comparison symbol itself, so a condition reads as, for example, "Speed
        /// &gt; 100".
        /// </summary>
        [Description("=")]
        Equal,
        [Description("<")]
        LessThan,
        [Description("<=")]
        LessOrEqual,
        [Description(">")]
        GreaterThan,
        [Description(">=")]
        GreaterOrEqual
    }

    /// <summary>
    /// None is 0 and labelled "-", so a newly created or unset operator shows a dash in the list.
    /// </summary>
    public enum NordaNorOperator
    {
        [Description("-")]
        None,
        [Description("or")]
        Or,
        [Description("and")]
        And
    }

    /// <summary>
    /// Off is 0, so blinking is disabled unless a speed is chosen.
    /// </summary>
    public enum NordaNorBlinkSpeed
    {
        [Description("Don't blink")]
        Off,
        [Description("Slow")]
        Slow,
        [Description("Normal")]
        Normal,
        [Description("Fast")]
        Fast
    }

    /// <summary>
    /// When is labelled "When value is", so the blink setting reads as the start of a condition
    /// sentence.
    /// </summary>
    public enum NordaNorBlinkWhen
    {
        [Description("Never")]
        Never,
        [Description("Always")]
        Always,
        [Description("When value is")]
        When
    }

    /// <summary>
    /// Every member has an explicit number, so moving members in the list changes no value; a new
    /// member must take an unused number so that no existing number changes meaning. The blank
    /// lines split car inputs, session and timing, tyres and brakes, flags and status, alerts, and
    /// the two special sources at the end.
    /// </summary>
    public enum NordaNorData
    {
        /// <summary>
        /// None is 0, the default of any unset NordaNorData field, so such a field reads as "(not
        /// used)".
        /// </summary>
        [Description("(not used)")]
        None = 0,

        [Description("Speed")]
        Speed = 1,
        [Description("RPM")]
        Rpm = 2,
        [Description("RPM %")]
        RpmPercent = 3,
        [Description("Gear")]
        Gear = 4,
        [Description("Throttle")]
        Throttle = 5,
        [Description("Brake")]
        Brake = 6,
        [Description("Clutch")]
        Clutch = 7,
        [Description("Brake bias")]
        BrakeBias = 8,
        [Description("Combined acceleration")]
        Acceleration = 9,
        [Description("Fuel")]
        Fuel = 10,
        [Description("Fuel %")]
        FuelPercent = 11,
        [Description("Water temperature")]
        WaterTemperature = 12,
        [Description("Oil temperature")]
        OilTemperature = 13,
        [Description("Oil pressure")]
        OilPressure = 14,
        [Description("Turbo pressure")]
        TurboPressure = 15,
        [Description("ERS / KERS charge")]
        ErsCharge = 16,

        /// <summary>
        /// Position through RoadTemperature are session, timing, gap and track values.
        /// </summary>
        [Description("Position")]
        Position = 17,
        [Description("Current lap")]
        CurrentLap = 18,
        [Description("Total laps")]
        TotalLaps = 19,
        [Description("Cars")]
        Cars = 20,
        [Description("Lap distance")]
        LapDistance = 21,
        [Description("Lap distance %")]
        LapDistancePercent = 22,
        [Description("Lap time")]
        LapTime = 23,
        [Description("Last lap time")]
        LastLapTime = 24,
        [Description("Best lap time")]
        BestLapTime = 25,
        [Description("Last sector time")]
        SectorTime = 26,
        [Description("Delta to session best")]
        DeltaToSessionBest = 27,
        [Description("Delta to all-time best")]
        DeltaToAllTimeBest = 28,
        [Description("Gap to leader")]
        GapToLeader = 29,
        [Description("Gap to car ahead")]
        GapToCarAhead = 30,
        [Description("Gap to car behind")]
        GapToCarBehind = 31,
        [Description("Air temperature")]
        AirTemperature = 32,
        [Description("Road temperature")]
        RoadTemperature = 33,

        /// <summary>
        /// Tyre and brake values, one member per wheel for each measurement; FL, FR, RL and RR
        /// always appear in that order.
        /// </summary>
        [Description("Tyre pressure FL")]
        TyrePressureFL = 34,
        [Description("Tyre pressure FR")]
        TyrePressureFR = 35,
        [Description("Tyre pressure RL")]
        TyrePressureRL = 36,
        [Description("Tyre pressure RR")]
        TyrePressureRR = 37,
        [Description("Tyre temperature FL")]
        TyreTempFL = 38,
        [Description("Tyre temperature FR")]
        TyreTempFR = 39,
        [Description("Tyre temperature RL")]
        TyreTempRL = 40,
        [Description("Tyre temperature RR")]
        TyreTempRR = 41,
        /// <summary>
        /// Inner, middle and outer temperatures repeat in that order for each wheel, numbered 42 to
        /// 53.
        /// </summary>
        [Description("Tyre temperature FL inner")]
        TyreTempFLInner = 42,
        [Description("Tyre temperature FL middle")]
        TyreTempFLMiddle = 43,
        [Description("Tyre temperature FL outer")]
        TyreTempFLOuter = 44,
        [Description("Tyre temperature FR inner")]
        TyreTempFRInner = 45,
        [Description("Tyre temperature FR middle")]
        TyreTempFRMiddle = 46,
        [Description("Tyre temperature FR outer")]
        TyreTempFROuter = 47,
        [Description("Tyre temperature RL inner")]
        TyreTempRLInner = 48,
        [Description("Tyre temperature RL middle")]
        TyreTempRLMiddle = 49,
        [Description("Tyre temperature RL outer")]
        TyreTempRLOuter = 50,
        [Description("Tyre temperature RR inner")]
        TyreTempRRInner = 51,
        [Description("Tyre temperature RR middle")]
        TyreTempRRMiddle = 52,
        [Description("Tyre temperature RR outer")]
        TyreTempRROuter = 53,
        [Description("Tyre wear FL")]
        TyreWearFL = 54,
        [Description("Tyre wear FR")]
        TyreWearFR = 55,
        [Description("Tyre wear RL")]
        TyreWearRL = 56,
        [Description("Tyre wear RR")]
        TyreWearRR = 57,
        [Description("Brake temperature FL")]
        BrakeTempFL = 58,
        [Description("Brake temperature FR")]
        BrakeTempFR = 59,
        [Description("Brake temperature RL")]
        BrakeTempRL = 60,
        [Description("Brake temperature RR")]
        BrakeTempRR = 61,

        /// <summary>
        /// Flags, driver aids, pit status, lights and spotter calls, numbered 62 to 83.
        /// </summary>
        [Description("Black flag")]
        FlagBlack = 62,
        [Description("Blue flag")]
        FlagBlue = 63,
        [Description("Green flag")]
        FlagGreen = 64,
        [Description("Yellow flag")]
        FlagYellow = 65,
        [Description("White flag")]
        FlagWhite = 66,
        [Description("Orange flag")]
        FlagOrange = 67,
        [Description("Checkered flag")]
        FlagCheckered = 68,
        [Description("ABS active")]
        Abs = 69,
        [Description("Traction control active")]
        TractionControl = 70,
        [Description("Pit limiter")]
        PitLimiter = 71,
        [Description("In pit lane")]
        InPitLane = 72,
        [Description("In pit box")]
        InPit = 73,
        [Description("Ignition on")]
        Ignition = 74,
        [Description("Engine running")]
        EngineRunning = 75,
        [Description("Shift light (car redline)")]
        ShiftLight = 76,
        [Description("Turn indicator left")]
        TurnLeft = 77,
        [Description("Turn indicator right")]
        TurnRight = 78,
        /// <summary>
        /// TurnAny comes after TurnLeft and TurnRight as its own member, not a combination of those
        /// two values.
        /// </summary>
        [Description("Turn indicator any")]
        TurnAny = 79,
        [Description("Hazard lights")]
        Hazard = 80,
        [Description("Spotter: car left")]
        SpotterLeft = 81,
        [Description("Spotter: car right")]
        SpotterRight = 82,
        [Description("Handbrake")]
        Handbrake = 83,

        [Description("Fuel alert")]
        FuelAlert = 84,
        [Description("DRS available")]
        DrsAvailable = 85,
        [Description("DRS active")]
        DrsActive = 86,

        /// <summary>SimHub property or formula.</summary>
        [Description("SimHub property / formula")]
        Formula = 87,

        /// <summary>
        /// Leds is the last member, number 88.
        /// </summary>
        [Description("LEDs (each segment on its own)")]
        Leds = 88
    }

    /// <summary>What to show when a time is empty (no lap recorded yet).</summary>
    public enum NordaNorNoTime
    {
        /// <summary>
        /// Blank is 0, so an unset choice shows nothing for an empty time.
        /// </summary>
        [Description("Blank")]
        Blank,
        [Description("Dashes")]
        Dashes,
        [Description("Zeros")]
        Zeros
    }
}
