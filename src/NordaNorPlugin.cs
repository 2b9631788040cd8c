/*
 * SimHub plugin that keeps a list of saved controller settings, follows controllers as the device
 * manager reports them connected or disconnected, and on each data update renders a frame and
 * queues it to every connected device. Controller entries are added or removed on the UI thread,
 * and each change replaces an array snapshot; the data update loop reads only that snapshot.
 * Settings are loaded in Init, saved whenever entries are added or forgotten, and saved again in
 * End. Changing brightness queues new levels and lights one bank for a timed preview, while test
 * mode stops normal frames so a test pattern stays on the display.
 */
using GameReaderCommon;
using SimHub;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace SimHubNordaNor
{
    [PluginDescription("Drives NORDANOR controllers (4 banks of 16 7-segment displays)")]
    [PluginAuthor("Calridor.com")]
    [PluginName("NORDANOR Controller")]
    public class NordaNorPlugin : IPlugin, IDataPlugin, IWPFSettingsV2
    {
        /// <summary>
        /// Key under which Init reads and SaveSettings writes the settings, so the two must match.
        /// </summary>
        const string SettingsKey = "NordaNorSettings";

        /// <summary>
        /// The settings page binds to this list, with the plugin as its DataContext. Every entry is
        /// added through AddController, and every change here must be followed by rebuilding
        /// controllersSnapshot.
        /// </summary>
        public ObservableCollection<NordaNorControllerSettings> Controllers { get; }
            = new ObservableCollection<NordaNorControllerSettings>();

        /// <summary>Snapshot of <see cref="Controllers"/>, replaced atomically, so the
        /// <see cref="DataUpdate"/> loop never reads the observable collection (which
        /// throws if it is modified while being enumerated).</summary>
        volatile NordaNorControllerSettings[] controllersSnapshot = new NordaNorControllerSettings[0];

        /// <summary>
        /// Null before Init and after End; each caller copies it to a local first, so End clearing
        /// it during a call can't cause a null dereference partway through.
        /// </summary>
        NordaNorDeviceManager deviceManager;
        NordaNorPluginSettings settings;
        /// <summary>NCalc engine shared by all <see cref="NordaNorData.Formula"/> conditions.</summary>
        NCalcEngineBase formulaEngine;
        /// <summary>True when the last data update left the displays blank (game not running),
        /// so blanking isn't repeated every frame while nothing changes.</summary>
        bool displaysBlank;

        public PluginManager PluginManager { get; set; }

        public ImageSource PictureIcon => CreateIcon();

        public string LeftMenuTitle => "NORDANOR";

        /// <summary>
        /// Saved entries with a null or empty serial are skipped, so the next save drops them.
        /// Event handlers are attached before Start, so connections reported once the manager runs
        /// reach OnDeviceConnected.
        /// </summary>
        public void Init(PluginManager pluginManager)
        {
            Logging.Current.Info("NORDANOR plugin starting");

            settings = this.ReadCommonSettings<NordaNorPluginSettings>(
                SettingsKey, () => new NordaNorPluginSettings());

            foreach (NordaNorControllerSettings c in
                     settings.Controllers.Where(c => !string.IsNullOrEmpty(c.SerialNumber)))
                AddController(c);

            formulaEngine = new NCalcEngineBase();
            deviceManager = new NordaNorDeviceManager();
            deviceManager.DeviceConnected += OnDeviceConnected;
            deviceManager.DeviceDisconnected += OnDeviceDisconnected;
            deviceManager.Start();

            // Only the exact value "1" turns on simulation.
            if (Environment.GetEnvironmentVariable("NORDANOR_SIMULATE") == "1")
                SimulateController();
        }

        /// <summary>Pretends a controller is plugged in, for demos and screenshots when no
        /// real hardware is attached.</summary>
        void SimulateController()
        {
            Logging.Current.Info("NORDANOR: NORDANOR_SIMULATE=1, simulating a connected controller");

            // The simulated controller reuses the saved "001" entry if one exists. No NordaNorDevice
            // backs it, so DataUpdate never queues frames for it.
            NordaNorControllerSettings controller = FindSettings("001");
            if (controller == null)
            {
                controller = new NordaNorControllerSettings { SerialNumber = "001" };
                AddController(controller);
            }
            // Gives the entry the firmware version and unit count that a real connection would set
            // in OnDeviceConnected.
            controller.FirmwareVersion = NordaNorProtocol.RequiredFirmwareVersion;
            controller.ConnectedUnits = 1;
        }

        public void End(PluginManager pluginManager)
        {
            // Saves before disposing the manager. Setting the field to null makes DataUpdate,
            // TestDisplay and OnControllerChanged return early from then on.
            SaveSettings();

            deviceManager?.Dispose();
            deviceManager = null;
        }

        public System.Windows.Controls.Control GetWPFSettingsControl(PluginManager pluginManager)
            => new NordaNorSettingsControl(this);

        /// <summary>
        /// The first loop clears expired brightness previews. When nothing needs sending, the
        /// method returns early; otherwise it renders one frame per controller and queues it to
        /// each device. Devices next to each other that share settings reuse the last frame: with
        /// devices A(001), B(001), C(002), A renders, B reuses A's frame, and C renders. The order
        /// A, C, B renders 001 twice.
        /// </summary>
        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            NordaNorDeviceManager devices = deviceManager;
            if (devices == null)
                return;

            DateTime now = DateTime.UtcNow;
            // A game counts as running only when it also supplies new data, so a running game with
            // no data gets blank frames.
            bool gameRunning = data.GameRunning && data.NewData != null;
            bool anyPreview = false;
            bool anyExpired = false;
            foreach (NordaNorControllerSettings controller in controllersSnapshot)
            {
                NordaNorBrightnessPreview preview = controller.BrightnessPreview;
                if (preview == null)
                    continue;
                if (now < preview.Until)
                    anyPreview = true;
                else
                {
                    controller.BrightnessPreview = null;
                    // An expired preview forces one more pass, so the bank that was lit goes back
                    // to its normal frame.
                    anyExpired = true;
                }
            }

            // Skips the pass only when the game isn't running, blanks were already sent, and no
            // preview is active or just ended.
            if (!gameRunning && displaysBlank && !anyPreview && !anyExpired)
                return;

            NordaNorControllerSettings rendered = null;
            NordaNorFrame frame = null;
            foreach (var device in devices.Devices)
            {
                NordaNorControllerSettings controller = FindSettings(device.SerialNumber);
                // Controllers in test mode are skipped, so the test frame queued by TestDisplay
                // stays on the display.
                if (controller == null || controller.TestMode)
                    continue;
                if (controller != rendered)
                {
                    rendered = controller;
                    // A disabled controller gets blank frames even while the game runs.
                    frame = gameRunning && controller.Enabled
                        ? NordaNorRenderer.Render(data.NewData, controller, formulaEngine, now)
                        : NordaNorFrame.Blank();
                    NordaNorBrightnessPreview preview = controller.BrightnessPreview;
                    if (preview != null)
                        frame = frame.WithBankLit(preview.Bank);
                }
                device.QueueFrame(frame);
            }
            // This is true only when the pass sent blanks because the game isn't running and no
            // preview is active. A running game, even with every controller disabled, keeps frames
            // going out each update.
            displaysBlank = !gameRunning && !anyPreview;
        }

        public void SaveSettings()
        {
            if (settings == null)
                return;
            // Copies the live list into the settings object, so removed entries disappear from the
            // saved data.
            settings.Controllers = Controllers.ToList();
            this.SaveCommonSettings(SettingsKey, settings);
        }

        /// <summary>Removes a saved controller that isn't currently connected.</summary>
        public void Forget(NordaNorControllerSettings controller)
        {
            // Connected controllers can't be forgotten. The handler is detached so the removed
            // entry no longer queues anything.
            if (controller == null || controller.IsConnected)
                return;
            controller.PropertyChanged -= OnControllerChanged;
            Controllers.Remove(controller);
            controllersSnapshot = Controllers.ToArray();
            SaveSettings();
        }

        /// <summary>
        /// Setting TestMode makes DataUpdate skip this controller. A brightness change clears it,
        /// as does disconnecting the last unit with that serial or the settings page clearing it.
        /// </summary>
        public void TestDisplay(NordaNorControllerSettings controller, int bank, int display)
        {
            NordaNorDeviceManager devices = deviceManager;
            if (controller == null || devices == null)
                return;
            controller.TestMode = true;
            foreach (NordaNorDevice device in devices.FindAll(controller.SerialNumber))
                device.QueueFrame(NordaNorFrame.Test(bank, display));
        }

        NordaNorControllerSettings FindSettings(string serialNumber)
        {
            foreach (NordaNorControllerSettings controller in controllersSnapshot)
            {
                // Serials match without regard to case; the first match in the snapshot wins.
                if (string.Equals(controller.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase))
                    return controller;
            }
            return null;
        }

        void AddController(NordaNorControllerSettings controller)
        {
            // Normalize runs before the handler is attached, so any change it makes doesn't reach
            // OnControllerChanged.
            controller.Normalize();
            controller.PropertyChanged += OnControllerChanged;
            Controllers.Add(controller);
            controllersSnapshot = Controllers.ToArray();
        }

        void OnDeviceConnected(NordaNorDevice device)
        {
            // Runs on the UI thread because it may add to Controllers, which the settings page
            // binds to. A serial seen for the first time is saved at once.
            RunOnUi(() =>
            {
                NordaNorControllerSettings controller = FindSettings(device.SerialNumber);
                if (controller == null)
                {
                    controller = new NordaNorControllerSettings { SerialNumber = device.SerialNumber };
                    AddController(controller);
                    SaveSettings();
                }
                controller.FirmwareVersion = device.FirmwareVersion;
                UpdateConnectedUnits(controller);

                // Several units with one serial share a single settings entry and receive the same
                // frames.
                if (controller.ConnectedUnits > 1)
                {
                    Logging.Current.Warn("NORDANOR: " + controller.ConnectedUnits + " connected controllers share serial number "
                        + device.SerialNumber + "; they will use the same settings.");
                }

                // New brightness and a blank frame are queued. Clearing displaysBlank makes the
                // next DataUpdate send a real frame even while the game is idle.
                device.QueueBrightness(controller.BrightnessLevels());
                device.QueueFrame(NordaNorFrame.Blank());
                displaysBlank = false;
            });
        }

        void OnDeviceDisconnected(NordaNorDevice device)
        {
            RunOnUi(() =>
            {
                NordaNorControllerSettings controller = FindSettings(device.SerialNumber);
                if (controller != null)
                {
                    UpdateConnectedUnits(controller);
                    // Test mode is cleared only when no unit with this serial remains.
                    if (!controller.IsConnected)
                        controller.TestMode = false;
                }
            });
        }

        void UpdateConnectedUnits(NordaNorControllerSettings controller)
            => controller.ConnectedUnits = deviceManager?.FindAll(controller.SerialNumber).Length ?? 0;

        /// <summary>
        /// Called for every property change on a registered controller. Brightness changes go
        /// straight to the devices; TestMode and Enabled changes wake the paused output loop.
        /// </summary>
        void OnControllerChanged(object sender, PropertyChangedEventArgs e)
        {
            NordaNorControllerSettings controller = (NordaNorControllerSettings)sender;
            NordaNorDeviceManager devices = deviceManager;
            if (devices == null)
                return;

            switch (e.PropertyName)
            {
                case "Brightness1":
                case "Brightness2":
                case "Brightness3":
                case "Brightness4":
                    foreach (NordaNorDevice device in devices.FindAll(controller.SerialNumber))
                        device.QueueBrightness(controller.BrightnessLevels());
                    // Start (or restart) the brightness preview for the bank
                    // whose brightness changed.
                    int bank = e.PropertyName[e.PropertyName.Length - 1] - '1';
                    // Leaving test mode lets DataUpdate resume normal frames, so the preview
                    // shows. A new change replaces any preview that is still running.
                    controller.TestMode = false;
                    controller.BrightnessPreview =
                        new NordaNorBrightnessPreview(bank, DateTime.UtcNow + NordaNorBrightnessPreview.Duration);
                    displaysBlank = false;
                    break;
                case "TestMode":
                case "Enabled":
                    // The devices need a new frame as soon as the setting changes,
                    // even while the game is paused.
                    displaysBlank = false;
                    break;
            }
        }

        static void RunOnUi(Action action)
        {
            // Runs the action at once when there is no WPF dispatcher or when already on its
            // thread; otherwise it is queued without waiting.
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Draws a 24x24 icon: a transparent square fixes the size, and three 6-wide digits at x =
        /// 1, 9 and 17 each get bars at y = 5, 11.25 and 17.5 plus two uprights from y = 5 to 19.
        /// Freezing makes the drawing immutable, so WPF can use it from any thread.
        /// </summary>
        static ImageSource CreateIcon()
        {
            DrawingGroup group = new DrawingGroup();
            group.Children.Add(new GeometryDrawing(Brushes.Transparent, null,
                new RectangleGeometry(new Rect(0, 0, 24, 24))));

            // A miniature three-digit display (rows on, corners off), in white.
            GeometryGroup glyph = new GeometryGroup();
            foreach (double x in new[] { 1.0, 9.0, 17.0 })
            {
                glyph.Children.Add(new RectangleGeometry(new Rect(x, 5, 6, 1.5)));
                glyph.Children.Add(new RectangleGeometry(new Rect(x, 11.25, 6, 1.5)));
                glyph.Children.Add(new RectangleGeometry(new Rect(x, 17.5, 6, 1.5)));
                glyph.Children.Add(new RectangleGeometry(new Rect(x, 5, 1.5, 14)));
                glyph.Children.Add(new RectangleGeometry(new Rect(x + 4.5, 5, 1.5, 14)));
            }
            group.Children.Add(new GeometryDrawing(Brushes.White, null, glyph));

            DrawingImage image = new DrawingImage(group);
            image.Freeze();
            return image;
        }
    }
}
