/*
 * Models a numeric test and a blink rule so they can be edited in a bound view and stored as JSON.
 * NordaNorCondition checks a value against a first comparison and, when Operator is And or Or,
 * against a second one as well. NordaNorBlinkRule pairs a blink speed with a When choice and a
 * NordaNorCondition. Both classes derive from NotifyBase so views see changes, StringEnumConverter
 * writes the enum properties as member names, and the derived HasSecond, HasCondition and Title
 * values are left out of JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SimHubNordaNor
{
    public class NordaNorCondition : NotifyBase
    {
        private NordaNorCriteria criteria1 = NordaNorCriteria.GreaterThan;
        private double value1;
        private NordaNorOperator op;
        private NordaNorCriteria criteria2 = NordaNorCriteria.LessThan;
        private double value2;

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorCriteria Criteria1 { get { return criteria1; } set { Set(ref criteria1, value); } }
        public double Value1 { get { return value1; } set { Set(ref value1, value); } }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorOperator Operator
        {
            get { return op; }
            // HasSecond is computed from Operator, so it is re-notified only when Set reports that
            // Operator really changed.
            set { if (Set(ref op, value)) OnPropertyChanged("HasSecond"); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorCriteria Criteria2 { get { return criteria2; } set { Set(ref criteria2, value); } }
        public double Value2 { get { return value2; } set { Set(ref value2, value); } }
        [JsonIgnore]
        public bool HasSecond { get { return Operator != NordaNorOperator.None; } }

        /// <summary>
        /// Criteria1 is always evaluated, and the second comparison only for Or and And, with
        /// short-circuiting. Example: GreaterThan 10 And LessThan 20 gives true for 15 and false
        /// for 25; with None, only the first test counts.
        /// </summary>
        public bool Test(double value)
        {
            bool first = Compare(value, Criteria1, Value1);
            switch (Operator)
            {
                case NordaNorOperator.Or: return first || Compare(value, Criteria2, Value2);
                case NordaNorOperator.And: return first && Compare(value, Criteria2, Value2);
                default: return first;
            }
        }

        private static bool Compare(double value, NordaNorCriteria criteria, double reference)
        {
            switch (criteria)
            {
                // Equal is exact double equality, so a computed value such as 0.1 + 0.2 does not
                // equal 0.3.
                case NordaNorCriteria.Equal: return value == reference;
                case NordaNorCriteria.LessThan: return value < reference;
                case NordaNorCriteria.LessOrEqual: return value <= reference;
                case NordaNorCriteria.GreaterThan: return value > reference;
                // Every criteria not matched above compares with >=.
                default: return value >= reference;
            }
        }
    }

    public class NordaNorBlinkRule : NotifyBase
    {
        private NordaNorBlinkWhen when;

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorBlinkSpeed Speed { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public NordaNorBlinkWhen When
        {
            get { return when; }
            set { if (Set(ref when, value)) OnPropertyChanged("HasCondition"); }
        }

        public NordaNorCondition Condition { get; set; }
        [JsonIgnore]
        public bool HasCondition { get { return When == NordaNorBlinkWhen.When; } }
        [JsonIgnore]
        public string Title { get { return "Blink " + NordaNorTelemetry.Describe(Speed).ToLowerInvariant(); } }

        /// <summary>
        /// Overwrites Speed with the given value, and gives the rule a new default condition only
        /// when it has none, so an existing condition is kept.
        /// </summary>
        public void Normalize(NordaNorBlinkSpeed speed)
        {
            Speed = speed;
            Condition = Condition ?? new NordaNorCondition();
        }
    }
}
