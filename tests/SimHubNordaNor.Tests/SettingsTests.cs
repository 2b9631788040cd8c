/*
 * Tests NordaNorControllerSettings through Json.NET round trips and through Normalize and group
 * edits. SaveAndLoad serializes a controller inside NordaNorPluginSettings, reads it back and
 * normalizes it. The tests then check that controllers, groups and display assignments survive the
 * trip, and that Normalize rebuilds exactly 64 displays in bank order. They also check that
 * changing or removing groups clamps or clears display assignments so none point at a missing
 * digit or group.
 */
using Newtonsoft.Json;
using SimHubNordaNor;
using System.Linq;
using Xunit;

public class SettingsTests
{
    // Saved as SimHub saves plug-in settings, read back as Init reads them, then normalized as
    // AddController does.
    static NordaNorControllerSettings SaveAndLoad(NordaNorControllerSettings controller)
    {
        // Controllers is filled through the collection initializer, which adds to the list the
        // settings object already has.
        string json = JsonConvert.SerializeObject(new NordaNorPluginSettings { Controllers = { controller } });
        NordaNorControllerSettings loaded = JsonConvert.DeserializeObject<NordaNorPluginSettings>(json).Controllers.Single();
        loaded.Normalize();
        return loaded;
    }

    [Fact]
    public void SavedSettingsReadBackKeepControllersGroupsAndDisplays()
    {
        var controller = new NordaNorControllerSettings { SerialNumber = "A1", Name = "Dash", Brightness3 = 6 };
        controller.Normalize();
        NordaNorGroup speed = controller.AddGroup();
        NordaNorGroup gear = controller.AddGroup();
        gear.Data = NordaNorData.Gear;
        controller.Displays[5].GroupId = speed.Id;
        controller.Displays[5].Digit = 2;
        controller.Displays[40].GroupId = gear.Id;
        controller.Displays[40].Digit = 3;

        NordaNorControllerSettings loaded = SaveAndLoad(controller);

        Assert.Equal("A1", loaded.SerialNumber);
        Assert.Equal("Dash", loaded.DisplayName);
        // Only Brightness3 was set, to 6; the other three levels are expected to be the default,
        // 4.
        Assert.Equal(new[] { 4, 4, 6, 4 }, loaded.BrightnessLevels());
        Assert.Equal(new[] { speed.Id, gear.Id }, loaded.Groups.Select(g => g.Id));
        Assert.Equal(NordaNorData.Gear, loaded.Groups[1].Data);
        Assert.Equal(controller.Displays.Select(d => d.GroupId + "/" + d.Digit), loaded.Displays.Select(d => d.GroupId + "/" + d.Digit));
        // Display 40 is bank 2, display 8 (40 = 2 × 16 + 8). It is expected to be the same object
        // in both Displays and Banks. Its digit choices match the gear group's three digits.
        Assert.Equal(new[] { 1, 2, 3 }, loaded.Displays[40].DigitChoices);
        Assert.Same(loaded.Displays[40], loaded.Banks[2].Displays[8]);
    }

    [Fact]
    public void NormalizeRebuildsAllDisplaysInBankThenDisplayOrder()
    {
        var controller = JsonConvert.DeserializeObject<NordaNorControllerSettings>(@"{
            ""SerialNumber"": ""A1"",
            ""Groups"": [ { ""Id"": ""g1"", ""Name"": ""Speed"" }, null ],
            ""Displays"": [
                { ""Bank"": 3, ""Display"": 15, ""GroupId"": ""g1"", ""Digit"": 2 },
                { ""Bank"": 3, ""Display"": 15, ""GroupId"": ""g1"", ""Digit"": 3 },
                { ""Bank"": 0, ""Display"": 1, ""GroupId"": ""deleted"", ""Digit"": 1 },
                { ""Bank"": 4, ""Display"": 0, ""GroupId"": ""g1"", ""Digit"": 1 } ] }");

        controller.Normalize();

        Assert.Equal(64, controller.Displays.Count);
        // The result holds one display per bank and display slot, from bank 0 display 0 to bank 3
        // display 15, whatever came in.
        Assert.Equal(Enumerable.Range(0, 64), controller.Displays.Select(d => d.Bank * 16 + d.Display));
        Assert.Equal("g1", controller.Displays[63].GroupId);
        // Of the two entries for bank 3, display 15, the first one (digit 2) is kept. The bank 4
        // entry is dropped.
        Assert.Equal(2, controller.Displays[63].Digit);
        Assert.False(controller.Displays[1].IsAssigned);
        // The null group is removed. The display pointing at group "deleted", which no longer
        // exists, is cleared.
        Assert.Single(controller.Groups);
        // GroupChoices starts with a "(not used)" entry before the real groups.
        Assert.Equal(new[] { "(not used)", "Speed" }, controller.GroupChoices.Select(g => g.Name));
    }

    [Fact]
    public void GroupEditsKeepDisplayAssignmentsValid()
    {
        var controller = new NordaNorControllerSettings { SerialNumber = "A1" };
        controller.Normalize();
        NordaNorGroup first = controller.AddGroup();
        NordaNorGroup second = controller.AddGroup();
        NordaNorGroup third = controller.AddGroup();
        controller.Displays[0].GroupId = first.Id;
        // Digit 6 is valid here because five integers plus one decimal give six digits.
        controller.Displays[0].Digit = 6;
        first.Integers = 5;
        first.Decimals = 1;
        controller.Displays[1].GroupId = second.Id;

        first.Decimals = 0;
        first.Integers = 4;
        controller.Groups.Remove(second);
        NordaNorGroup added = controller.AddGroup();

        // Cutting the group to four digits lowers the display's digit from 6 to 4, the largest
        // still valid.
        Assert.Equal(4, controller.Displays[0].Digit);
        Assert.Equal(new[] { 1, 2, 3, 4 }, controller.Displays[0].DigitChoices);
        // Removing the second group clears the display that pointed at it and leaves that display
        // no digit choices.
        Assert.False(controller.Displays[1].IsAssigned);
        Assert.Empty(controller.Displays[1].DigitChoices);
        // The new group takes the freed name "Group 2" but is appended after "Group 3".
        Assert.Equal("Group 2", added.Name);
        Assert.Equal(new[] { "Group 1", "Group 3", "Group 2" }, controller.Groups.Select(g => g.Name));
        // Index 2 is the third group because index 0 of GroupChoices is "(not used)".
        Assert.Equal(third, controller.GroupChoices[2]);
    }
}
