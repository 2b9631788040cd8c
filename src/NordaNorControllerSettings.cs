/*
 * Holds the saved settings of one controller, plus runtime status that is never serialized.
 * Normalize must run after loading, before AddGroup or any event handler, because they rely on the
 * Groups, Displays and Banks it sets up. Normalize drops null groups and subscribes to each
 * group's changes. It also rebuilds Displays as a full bank-by-display grid and calls
 * RefreshGroups. Later changes to the group collection, and DigitCount changes within a group,
 * also pass through RefreshGroups or RefreshDigitChoices. These keep GroupChoices in the same
 * order as Groups, clear displays whose group was deleted, and keep each display's digit choices
 * within its group's digit count.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace SimHubNordaNor
{
    /// <summary>
    /// One physical controller. The serial number identifies the hardware; the name is
    /// only a UI label.
    /// </summary>
    public class NordaNorControllerSettings : NotifyBase
    {
        private bool enabled = true;
        private string serialNumber;
        private string name;
        private int brightness1 = NordaNorProtocol.DefaultBrightness;
        private int brightness2 = NordaNorProtocol.DefaultBrightness;
        private int brightness3 = NordaNorProtocol.DefaultBrightness;
        private int brightness4 = NordaNorProtocol.DefaultBrightness;
        private int connectedUnits;
        private bool isConnected;
        /// <summary>
        /// -1 stands for "no version reported"; StatusText treats any negative value as firmware
        /// not responding.
        /// </summary>
        private int firmwareVersion = -1;
        private bool testMode;

        /// <summary>
        /// A single static instance shared by all controllers and kept as the first entry of
        /// GroupChoices; its empty Id matches the GroupId that RefreshGroups gives displays whose
        /// group was deleted.
        /// </summary>
        private static readonly NordaNorGroup NotUsed = new NordaNorGroup { Id = string.Empty, Name = "(not used)" };

        public string SerialNumber
        {
            get { return serialNumber; }
            // DisplayName is computed from SerialNumber and Name, so it is re-notified whenever
            // either changes.
            set { if (Set(ref serialNumber, value)) OnPropertyChanged("DisplayName"); }
        }

        public string Name
        {
            get { return name; }
            set { if (Set(ref name, value)) OnPropertyChanged("DisplayName"); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { Set(ref enabled, value); }
        }

        /// <summary>
        /// Stored values are clamped to 0..MaxBrightness, so -5 is stored as 0.
        /// </summary>
        public int Brightness1 { get { return brightness1; } set { Set(ref brightness1, ClampBrightness(value)); } }
        public int Brightness2 { get { return brightness2; } set { Set(ref brightness2, ClampBrightness(value)); } }
        public int Brightness3 { get { return brightness3; } set { Set(ref brightness3, ClampBrightness(value)); } }
        public int Brightness4 { get { return brightness4; } set { Set(ref brightness4, ClampBrightness(value)); } }

        public ObservableCollection<NordaNorGroup> Groups { get; set; }
        public List<NordaNorDisplay> Displays { get; set; }

        /// <summary>
        /// Index 0..3 holds Brightness1..Brightness4 in that order.
        /// </summary>
        public int[] BrightnessLevels()
        {
            return new[] { Brightness1, Brightness2, Brightness3, Brightness4 };
        }

        private static int ClampBrightness(int value)
        {
            return Math.Max(0, Math.Min(NordaNorProtocol.MaxBrightness, value));
        }

        public void Normalize()
        {
            // Loaded settings may lack Groups; an empty collection lets the rest of Normalize and
            // RefreshGroups run.
            Groups = Groups ?? new ObservableCollection<NordaNorGroup>();
            foreach (var group in Groups.Where(g => g != null))
            {
                group.Normalize();
                group.PropertyChanged += Group_PropertyChanged;
            }
            // ToList copies the nulls first, because removing from the collection while
            // enumerating it would throw.
            foreach (var group in Groups.Where(g => g == null).ToList())
            {
                Groups.Remove(group);
            }
            // Attached only after the null entries are removed, so those removals do not reach the
            // handler.
            Groups.CollectionChanged += Groups_CollectionChanged;

            // Builds BankCount × DisplaysPerBank entries in bank-major order, reusing the first
            // stored entry with matching bank and display; stored entries outside the grid, and
            // duplicates, are dropped.
            var stored = Displays ?? new List<NordaNorDisplay>();
            Displays = new List<NordaNorDisplay>();
            for (var bank = 0; bank < NordaNorProtocol.BankCount; bank++)
            {
                for (var display = 0; display < NordaNorProtocol.DisplaysPerBank; display++)
                {
                    var entry = stored.FirstOrDefault(x => x != null && x.Bank == bank && x.Display == display) ?? new NordaNorDisplay { Bank = bank, Display = display };
                    // Lets a display ask for its digit choices to be recomputed when its group
                    // changes.
                    entry.GroupChanged = RefreshDigitChoices;
                    Displays.Add(entry);
                }
            }

            // Banks hold the same NordaNorDisplay instances as Displays, split by bank, with
            // 1-based titles ("Bank 1" for bank 0).
            Banks = Enumerable.Range(0, NordaNorProtocol.BankCount)
                .Select(b => new NordaNorBank { Title = "Bank " + (b + 1), Displays = Displays.Where(x => x.Bank == b).ToList() })
                .ToList();
            RefreshGroups();
        }

        /// <summary>Banks exist in hardware regardless of the group layout.</summary>
        [JsonIgnore]
        public List<NordaNorBank> Banks { get; private set; }

        /// <summary>Add a new group with a collision-free default name.</summary>
        public NordaNorGroup AddGroup()
        {
            // Picks the lowest free number: with "Group 1" and "Group 2" present the new group is
            // "Group 3", and with only "Group 2" it is "Group 1".
            var index = 1;
            while (Groups.Any(g => g.Name == "Group " + index)) index++;
            var group = new NordaNorGroup { Name = "Group " + index };
            group.Normalize();
            // Adding raises CollectionChanged, which subscribes the group and refreshes the
            // choices.
            Groups.Add(group);
            return group;
        }

        private void Groups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // OldItems and NewItems can be null (for example on Reset), hence the empty fallbacks;
            // unsubscribing stops removed groups from touching displays.
            foreach (var group in (e.OldItems?.OfType<NordaNorGroup>() ?? Enumerable.Empty<NordaNorGroup>()))
            {
                group.PropertyChanged -= Group_PropertyChanged;
            }
            foreach (var group in (e.NewItems?.OfType<NordaNorGroup>() ?? Enumerable.Empty<NordaNorGroup>()))
            {
                group.PropertyChanged += Group_PropertyChanged;
            }
            RefreshGroups();
        }

        private void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DigitCount affects displays; each display assigned to the group that changed
            // gets its choices recomputed.
            if (e.PropertyName == "DigitCount")
            {
                foreach (var display in Displays.Where(x => x.GroupId == ((NordaNorGroup)sender).Id))
                {
                    RefreshDigitChoices(display);
                }
            }
        }

        private void RefreshGroups()
        {
            // ToArray makes a new array on every refresh, so the render thread never reads the
            // live collection while it is being edited.
            GroupsSnapshot = Groups.ToArray();
            if (GroupChoices.Count == 0)
            {
                GroupChoices.Add(NotUsed);
            }
            // New groups appear and disappear in place; the first entry stays "not used".
            foreach (var removed in GroupChoices.Skip(1).Where(g => !Groups.Contains(g)).ToList())
            {
                GroupChoices.Remove(removed);
            }
            // Makes GroupChoices[i + 1] equal Groups[i]: with Groups [A, B] and choices [not used,
            // B, A], A is found at 2 and moved to 1, giving [not used, A, B].
            for (var i = 0; i < Groups.Count; i++)
            {
                var index = GroupChoices.IndexOf(Groups[i]);
                if (index < 0)
                {
                    GroupChoices.Insert(i + 1, Groups[i]);
                }
                else if (index != i + 1)
                {
                    GroupChoices.Move(index, i + 1);
                }
            }
            foreach (var display in Displays)
            {
                // A display pointing to a group that no longer exists becomes unassigned.
                if (display.IsAssigned && Groups.All(g => g.Id != display.GroupId))
                {
                    display.GroupId = string.Empty;
                }
                RefreshDigitChoices(display);
            }
        }

        private void RefreshDigitChoices(NordaNorDisplay display)
        {
            // An unassigned display or an unknown id gives 0 digits and an empty choice list.
            var group = Groups.FirstOrDefault(g => g.Id == display.GroupId);
            var digits = group != null ? group.DigitCount : 0;
            // The array is replaced only when its length changes, so refreshes with the same digit
            // count keep the same array.
            if (display.DigitChoices.Length != digits)
            {
                display.DigitChoices = Enumerable.Range(1, digits).ToArray();
            }
            // Shrinking a group from 6 to 4 digits moves a display on digit 5 to digit 4; with 0
            // digits, Digit is left unchanged.
            if (digits > 0 && display.Digit > digits)
            {
                display.Digit = digits;
            }
        }

        [JsonIgnore]
        public int ConnectedUnits
        {
            get { return connectedUnits; }
            // IsConnected follows the unit count: connected whenever at least one unit is present.
            set { if (Set(ref connectedUnits, value)) { IsConnected = value > 0; OnPropertyChanged("StatusText"); } }
        }

        [JsonIgnore]
        public bool IsConnected { get { return isConnected; } private set { if (Set(ref isConnected, value)) OnPropertyChanged("StatusText"); } }

        [JsonIgnore]
        public int FirmwareVersion { get { return firmwareVersion; } set { if (Set(ref firmwareVersion, value)) OnPropertyChanged("StatusText"); } }

        [JsonIgnore]
        public bool TestMode { get { return testMode; } set { Set(ref testMode, value); } }

        /// <summary>Last groups snapshot handed to the render thread; swapped atomically, read without locking.</summary>
        [JsonIgnore]
        internal NordaNorGroup[] GroupsSnapshot { get; private set; } = new NordaNorGroup[0];

        [JsonIgnore]
        public ObservableCollection<NordaNorGroup> GroupChoices { get; } = new ObservableCollection<NordaNorGroup>();

        /// <summary>
        /// Replaced as a whole object and read from another thread; volatile makes each read see
        /// the latest reference.
        /// </summary>
        [JsonIgnore]
        internal volatile NordaNorBrightnessPreview BrightnessPreview;

        [JsonIgnore]
        public string DisplayName
        {
            // A blank or whitespace name falls back to "NORDANOR " followed by the serial number.
            get { return string.IsNullOrWhiteSpace(Name) ? "NORDANOR " + SerialNumber : Name; }
        }

        [JsonIgnore]
        public string StatusText
        {
            get
            {
                if (!IsConnected)
                {
                    return "Disconnected";
                }
                // Any version other than the required one is reported; a negative value (the
                // initial -1) means no version reply arrived.
                if (FirmwareVersion != NordaNorProtocol.RequiredFirmwareVersion)
                {
                    return FirmwareVersion >= 0
                        ? "Connected - unsupported firmware v" + FirmwareVersion + " (v1 required)"
                        : "Connected - firmware not responding";
                }
                // More than one unit under the same serial receives the same data, which the
                // status text warns about.
                return ConnectedUnits <= 1
                    ? "Connected - firmware v" + FirmwareVersion
                    : "Connected - firmware v" + FirmwareVersion + " - WARNING: " + ConnectedUnits + " controllers share this serial number and show the same data";
            }
        }
    }

    /// <summary>A pending brightness preview: the bank it applies to and when it ends.</summary>
    internal sealed class NordaNorBrightnessPreview
    {
        public NordaNorBrightnessPreview(int bank, DateTime until)
        {
            Bank = bank;
            Until = until;
        }

        public int Bank { get; }
        public DateTime Until { get; }

        /// <summary>
        /// Fixed length of a brightness preview.
        /// </summary>
        public static readonly TimeSpan Duration = TimeSpan.FromSeconds(3);
    }
}
