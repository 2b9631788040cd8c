namespace SimHubNordaNor
{
    public sealed class NordaNorDataInfo
    {
        public NordaNorData Data { get; set; }
        public string Category { get; set; }
        public NordaNorKind Kind { get; set; }
        // the units a group of this Data type takes, empty: available on all
        public NordaNorUnit[] Units { get; set; }

        public string Name
        {
            get { return NordaNorTelemetry.Describe(Data); }
        }

        public bool ForGroups
        {
            // Flag kinds and None are never offered for groups.
            get { return Kind != NordaNorKind.Flag && Data != NordaNorData.None; }
        }

        public bool ForLeds
        {
            get
            {
                // Only Number, Gear and Flag kinds can drive single LEDs.
                return Kind == NordaNorKind.Number || Kind == NordaNorKind.Gear || Kind == NordaNorKind.Flag;
            }
        }
    }
}
