/*
 * Code-behind for the plugin's WPF settings page, with the plugin as its DataContext. It lists the
 * saved controllers, shows the panel for the selected one, and passes group edits, forget requests
 * and display tests to the plugin and the settings objects. It keeps track of the selected
 * controller so test mode and its event handler are cleared on every selection change, and test
 * mode again on unload. Static item arrays and grouped views feed the page's lists, and the
 * one-way value converters at the end turn enum values and nulls into labels, flags and
 * visibility.
 */
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SimHubNordaNor
{
    public partial class NordaNorSettingsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Upper limit for the brightness sliders, taken from the protocol.
        /// </summary>
        public static readonly double MaxBrightness = NordaNorProtocol.MaxBrightness;

        public static readonly Array CriteriaItems = Enum.GetValues(typeof(NordaNorCriteria));
        public static readonly Array OperatorItems = Enum.GetValues(typeof(NordaNorOperator));
        public static readonly Array BlinkSpeedItems = Enum.GetValues(typeof(NordaNorBlinkSpeed));
        public static readonly Array BlinkWhenItems = Enum.GetValues(typeof(NordaNorBlinkWhen));
        public static readonly Array TimeFormatItems = Enum.GetValues(typeof(NordaNorTimeFormat));
        public static readonly Array NoTimeItems = Enum.GetValues(typeof(NordaNorNoTime));
        /// <summary>
        /// Integer digits run 1 to 10; decimal digits run 0 to 5.
        /// </summary>
        public static readonly int[] IntegerDigitItems = Enumerable.Range(1, 10).ToArray();
        public static readonly int[] DecimalDigitItems = Enumerable.Range(0, 6).ToArray();

        /// <summary>
        /// Built once and shared by every instance of the page: telemetry entries filtered for
        /// group or LED use and grouped by Category.
        /// </summary>
        public static readonly ListCollectionView GroupDataItems = Categorized(i => i.ForGroups);
        public static readonly ListCollectionView LedDataItems = Categorized(i => i.ForLeds);

        /// <summary>Engine used for previewing formula conditions.</summary>
        public static readonly NCalcEngineBase PreviewEngine = new NCalcEngineBase();

        readonly NordaNorPlugin plugin;
        NordaNorControllerSettings selected;

        public NordaNorSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribes to Controllers changes and selects the first controller, if any, so a panel
        /// is shown when the page opens.
        /// </summary>
        public NordaNorSettingsControl(NordaNorPlugin plugin) : this()
        {
            this.plugin = plugin;
            DataContext = plugin;

            plugin.Controllers.CollectionChanged += Controllers_CollectionChanged;
            Unloaded += (s, e) =>
            {
                // Never leave a controller stuck displaying a test, in case the
                // settings window is reopened.
                if (selected != null)
                    selected.TestMode = false;
                // Saves on unload, so edits made on the page are kept even if SimHub never calls
                // End.
                plugin.SaveSettings();
            };

            UpdateEmptyState();
            if (plugin.Controllers.Count > 0)
                DeviceList.SelectedIndex = 0;
        }

        static ListCollectionView Categorized(Func<NordaNorDataInfo, bool> filter)
        {
            ListCollectionView view = new ListCollectionView(NordaNorTelemetry.All.Where(filter).ToList());
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(NordaNorDataInfo.Category)));
            return view;
        }

        void Controllers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateEmptyState();
            // Picks the first entry again when the selection is lost, for example after the
            // selected controller is forgotten.
            if (DeviceList.SelectedItem == null && plugin.Controllers.Count > 0)
                DeviceList.SelectedIndex = 0;
        }

        void UpdateEmptyState()
        {
            NoDevicesText.Visibility = plugin.Controllers.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            DeviceList.Visibility = plugin.Controllers.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears test mode on the previous controller and detaches its handler, so only the
            // current selection is subscribed.
            if (selected != null)
            {
                selected.TestMode = false;
                selected.PropertyChanged -= Selected_PropertyChanged;
            }

            selected = DeviceList.SelectedItem as NordaNorControllerSettings;
            DevicePanel.DataContext = selected;
            DevicePanel.Visibility = selected == null ? Visibility.Collapsed : Visibility.Visible;

            if (selected != null)
            {
                selected.PropertyChanged += Selected_PropertyChanged;
                if (selected.Groups.Count > 0)
                    GroupList.SelectedIndex = 0;
            }
            UpdateForgetButton();
        }

        void Selected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NordaNorControllerSettings.IsConnected))
                Dispatcher.BeginInvoke(new Action(UpdateForgetButton));
        }

        /// <summary>
        /// Forgetting is allowed only for a selected controller that isn't connected, matching the
        /// check in NordaNorPlugin.Forget.
        /// </summary>
        void UpdateForgetButton()
            => ForgetButton.IsEnabled = selected != null && !selected.IsConnected;

        void Forget_Click(object sender, RoutedEventArgs e)
            => plugin.Forget(selected);

        void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            if (selected != null)
                GroupList.SelectedItem = selected.AddGroup();
        }

        void RemoveGroup_Click(object sender, RoutedEventArgs e)
        {
            if (selected != null && GroupList.SelectedItem is NordaNorGroup group)
            {
                int index = GroupList.SelectedIndex;
                selected.Groups.Remove(group);
                // Keeps the same position selected, or the last group: removing index 2 of 3
                // selects index 1. Removing the only group gives Math.Min(0, -1) = -1, which
                // clears the selection.
                GroupList.SelectedIndex = Math.Min(index, selected.Groups.Count - 1);
            }
        }

        void TestDisplay_Click(object sender, RoutedEventArgs e)
        {
            // Each test button's DataContext is the NordaNorDisplay item from the Displays template.
            if (((FrameworkElement)sender).DataContext is NordaNorDisplay display)
                plugin.TestDisplay(selected, display.Bank, display.Display);
        }
    }

    /// <summary>
    /// One-way only: ConvertBack throws, so bindings that use it must not write back. Values that
    /// aren't enums pass through unchanged.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is Enum item ? NordaNorTelemetry.Describe(item) : value;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class NotNullConverter : IValueConverter
    {
        public static readonly NotNullConverter Instance = new NotNullConverter();

        /// <summary>
        /// Returns a bool, so a binding can enable a control only when a value is present.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }

    public class NotNullToVisibilityConverter : IValueConverter
    {
        public static readonly NotNullToVisibilityConverter Instance = new NotNullToVisibilityConverter();

        /// <summary>
        /// Collapsed, rather than Hidden, frees the layout space while the value is null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value != null ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }
}
