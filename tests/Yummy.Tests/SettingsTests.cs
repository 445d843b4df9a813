/*
 * Checks how settings move through the app: GlobalAppSettings reads typed values from a string
 * dictionary, FMSAppSettings publishes a SettingsSavedEvent through the Mediator when a property
 * is set and can rebuild it from a fresh dictionary, and a local SettingTool holds saves while
 * paused and publishes them together on unpause.
 */
using Yummy.App;
using Yummy.Logging;
using Yummy.Types;

namespace Yummy.Tests;

public class SettingsTests
{
    [Fact]
    public void GlobalAppSettings_FilledFromServerDictionary_WithDefaultsForMissingKeys()
    {
        var dic = new Dictionary<string, string>
        {
            ["FullTimeHoursPerWeek"] = "40",
            ["RogueTrays"] = "3,9",
            ["StraightRates"] = "1",
            ["ContractorWorkCoverGrossOnly12"] = "1",
            ["ContractorWorkCoverGrossOnly14"] = "0",
        };

        var s = new GlobalAppSettings(dic, new Mediator("YF", "ann", "shed1"), new EmptyLogger());

        Assert.Equal(40m, s.FullTimeHoursPerWeek);
        // HourlyRateBase has no key in the dictionary, so the expected 21.38 must come from the
        // class's own default.
        Assert.Equal(21.38m, s.HourlyRateBase);
        Assert.Equal(new[] { 3, 9 }, s.RogueTrays);
        Assert.True(s.StraightRates);
        // Both ContractorWorkCoverGrossOnly keys are gathered into one collection, looked up by
        // the number that ends the key: GetWorkcoverGrossOnly(12) reads the "1" as true and 14
        // reads the "0" as false.
        Assert.Equal(2, s.ContractorWorkCoverGrossOnly.Count);
        Assert.True(s.GetWorkcoverGrossOnly(12));
        Assert.False(s.GetWorkcoverGrossOnly(14));
    }

    [Fact]
    public void FMSAppSettings_SavedSettingIsPublished_AndReadsBackFromTheDictionary()
    {
        var mediator = new Mediator("YF", "ann", "shed1");
        var saved = new List<(string Key, string Value)>();
        mediator.Subscribe<SettingsSavedEvent>(env => { saved.AddRange(env.TBody.Settings); return Task.CompletedTask; });
        var fms = new FMSAppSettings(new Dictionary<string, string>(), mediator, new EmptyLogger());
        var template = new MyobExportTemplate("pick {0}", "pack", "piece", "hour", "emp", "L", "D", "A", "J");

        fms.MyobExportTemplate = template;

        // Assert.Single proves that one property set publishes exactly one key/value pair, and
        // that the key is the property's own name.
        var (key, value) = Assert.Single(saved);
        Assert.Equal(nameof(FMSAppSettings.MyobExportTemplate), key);
        // Feeding that pair back as the only dictionary entry must rebuild a template equal to the
        // one assigned, so the stored string has to round-trip.
        var reloaded = new FMSAppSettings(new Dictionary<string, string> { [key] = value }, mediator, new EmptyLogger());
        Assert.Equal(template, reloaded.MyobExportTemplate);
    }

    [Fact]
    public void LocalSettings_PublishLocalEvent_ThatStaysOnTheStation()
    {
        var mediator = new Mediator("YF", "ann", "shed1");
        var events = new List<IYummyEvent>();
        mediator.Subscribe<IYummyEvent>(env => { events.Add(env.TBody); return Task.CompletedTask; });
        var tool = new SettingTool(new EmptyLogger(), mediator, new Dictionary<string, string>(), local: true);

        // While paused, SaveSetting queues instead of publishing; Unpause then sends both saves as
        // one event, in save order, with the int 4 stored as "4".
        tool.Pause();
        tool.SaveSetting("ScalesSerialPort", "COM3");
        tool.SaveSetting("Counter", 4);
        Assert.Empty(events);
        tool.Unpause().Wait();

        var ev = Assert.IsType<LocalSettingsSavedEvent>(Assert.Single(events));
        Assert.IsAssignableFrom<IStayLocal>(ev);
        Assert.Equal(new[] { ("ScalesSerialPort", "COM3"), ("Counter", "4") }, ev.Settings);
    }
}
