using System.Collections.Generic;
using Newtonsoft.Json;

namespace SimHubNordaNor
{
    /// <summary>
    /// One physical display in a bank, assigned to a digit of a group.
    /// </summary>
    public class NordaNorDisplay : NotifyBase
    {
        private string groupId = string.Empty;
        private int digit = 1;
        private int[] digitChoices = new int[0];

        public int Bank { get; set; }
        public int Display { get; set; }

        /// <summary>Which group this display shows, or "" for none.</summary>
        public string GroupId
        {
            get { return groupId; }
            set
            {
                // Null is ignored and the previous value kept, so "" is the only way to unassign.
                if (value == null)
                {
                    return;
                }

                if (Set(ref groupId, value))
                {
                    OnPropertyChanged("IsAssigned");
                    // Raised only on an actual change, so a listener can refresh DigitChoices.
                    GroupChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Which digit of the assigned group this display is, counting from 1.
        /// </summary>
        public int Digit
        {
            get { return digit; }
            // Floored at 1, with no upper limit here. For example, 0 becomes 1.
            set { if (Set(ref digit, System.Math.Max(1, value))) OnPropertyChanged("SelectedDigit"); }
        }

        /// <summary>
        /// Bound to a combo box's SelectedItem: picks a digit out of DigitChoices,
        /// and clears when that digit isn't one the group actually has left.
        /// </summary>
        [JsonIgnore]
        public int? SelectedDigit
        {
            get
            {
                // Null when Digit isn't among DigitChoices, so the combo box shows no selection
                // while Digit keeps its value.
                return System.Array.IndexOf(digitChoices, digit) < 0 ? (int?)null : digit;
            }
            set
            {
                // A null from the combo box is ignored, so clearing the selection doesn't lose
                // Digit.
                if (value.HasValue)
                {
                    Digit = value.Value;
                }
            }
        }

        [JsonIgnore]
        internal System.Action<NordaNorDisplay> GroupChanged;

        [JsonIgnore]
        public string Name
        {
            // Display is counted from 0, so display 0 is named "D1".
            get { return "D" + (Display + 1); }
        }

        [JsonIgnore]
        public int[] DigitChoices
        {
            get { return digitChoices; }
            set { if (Set(ref digitChoices, value ?? new int[0])) { OnPropertyChanged("IsAssigned"); OnPropertyChanged("SelectedDigit"); } }
        }

        [JsonIgnore]
        public bool IsAssigned
        {
            get { return !string.IsNullOrEmpty(GroupId); }
        }
    }

    public class NordaNorBank
    {
        public string Title { get; set; }
        public List<NordaNorDisplay> Displays { get; set; }
    }
}
