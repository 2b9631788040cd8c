// Stand-in for SimHub's GameReaderCommon: the telemetry members the plug-in reads.
using System;
using System.Collections.Generic;

namespace GameReaderCommon
{
    public class GameData
    {
        public bool GameRunning { get; set; }
        public StatusDataBase NewData { get; set; }
    }

    public class Opponent
    {
        public bool IsPlayer { get; set; }
        public int Position { get; set; }
        public double? GaptoLeader { get; set; }
        public int? LapsToLeader { get; set; }
        public double? GaptoPlayer { get; set; }
        public int? LapsToPlayer { get; set; }
    }

    public class StatusDataBase
    {
        public double SpeedKmh { get; set; }
        public double SpeedMph { get; set; }
        public double Rpms { get; set; }
        public double MaxRpm { get; set; }
        public string Gear { get; set; }
        public double Throttle { get; set; }
        public double Brake { get; set; }
        public double Clutch { get; set; }
        public double BrakeBias { get; set; }
        public double GlobalAccelerationG { get; set; }
        public double Fuel { get; set; }
        public string FuelUnit { get; set; }
        public double FuelPercent { get; set; }
        public string TemperatureUnit { get; set; }
        public double WaterTemperature { get; set; }
        public double OilTemperature { get; set; }
        public double OilPressure { get; set; }
        public string OilPressureUnit { get; set; }
        public double TurboBar { get; set; }
        public double ERSPercent { get; set; }

        public int Position { get; set; }
        public int CurrentLap { get; set; }
        public int TotalLaps { get; set; }
        public int OpponentsCount { get; set; }
        public double TrackPositionMeters { get; set; }
        public double TrackPositionPercent { get; set; }
        public TimeSpan CurrentLapTime { get; set; }
        public TimeSpan LastLapTime { get; set; }
        public TimeSpan BestLapTime { get; set; }
        public TimeSpan LastSectorTime { get; set; }
        public double? DeltaToSessionBest { get; set; }
        public double? DeltaToAllTimeBest { get; set; }
        public List<Opponent> Opponents { get; set; }
        public double AirTemperature { get; set; }
        public double RoadTemperature { get; set; }

        public string TyrePressureUnit { get; set; }
        public double TyrePressureFrontLeft { get; set; }
        public double TyrePressureFrontRight { get; set; }
        public double TyrePressureRearLeft { get; set; }
        public double TyrePressureRearRight { get; set; }
        public double TyreTemperatureFrontLeft { get; set; }
        public double TyreTemperatureFrontRight { get; set; }
        public double TyreTemperatureRearLeft { get; set; }
        public double TyreTemperatureRearRight { get; set; }
        public double TyreTemperatureFrontLeftInner { get; set; }
        public double TyreTemperatureFrontLeftMiddle { get; set; }
        public double TyreTemperatureFrontLeftOuter { get; set; }
        public double TyreTemperatureFrontRightInner { get; set; }
        public double TyreTemperatureFrontRightMiddle { get; set; }
        public double TyreTemperatureFrontRightOuter { get; set; }
        public double TyreTemperatureRearLeftInner { get; set; }
        public double TyreTemperatureRearLeftMiddle { get; set; }
        public double TyreTemperatureRearLeftOuter { get; set; }
        public double TyreTemperatureRearRightInner { get; set; }
        public double TyreTemperatureRearRightMiddle { get; set; }
        public double TyreTemperatureRearRightOuter { get; set; }
        public double TyreWearFrontLeft { get; set; }
        public double TyreWearFrontRight { get; set; }
        public double TyreWearRearLeft { get; set; }
        public double TyreWearRearRight { get; set; }
        public double BrakeTemperatureFrontLeft { get; set; }
        public double BrakeTemperatureFrontRight { get; set; }
        public double BrakeTemperatureRearLeft { get; set; }
        public double BrakeTemperatureRearRight { get; set; }

        public int Flag_Black { get; set; }
        public int Flag_Blue { get; set; }
        public int Flag_Green { get; set; }
        public int Flag_Yellow { get; set; }
        public int Flag_White { get; set; }
        public int Flag_Orange { get; set; }
        public int Flag_Checkered { get; set; }
        public int ABSActive { get; set; }
        public int TCActive { get; set; }
        public int PitLimiterOn { get; set; }
        public int IsInPitLane { get; set; }
        public int IsInPit { get; set; }
        public int EngineIgnitionOn { get; set; }
        public int EngineStarted { get; set; }
        public double CarSettings_RPMRedLineReached { get; set; }
        public int TurnIndicatorLeft { get; set; }
        public int TurnIndicatorRight { get; set; }
        public int SpotterCarLeft { get; set; }
        public int SpotterCarRight { get; set; }
        public double Handbrake { get; set; }
        public int CarSettings_FuelAlertActive { get; set; }
        public int DRSAvailable { get; set; }
        public int DRSEnabled { get; set; }
    }
}
