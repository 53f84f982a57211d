using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;

/// <summary>The configs as Env loads them: GameConfigs.Load over the bundled or a given workbook.</summary>
public class ConfigsTests
{
    static GameConfigs Load(string path, List<string> log = null)
    {
        TestSetup.FreshEngine();
        Application.LogCallback cb = (text, stack, type) => { if (log != null && type != LogType.Log) log.Add(text); };
        Application.logMessageReceived += cb;
        try { var configs = new GameConfigs(); configs.Load(path); return configs; }
        finally { Application.logMessageReceived -= cb; }
    }

    static string TestWorkbook { get { return Path.Combine(Engine.projectRoot, "tests", "Data", "TestCfg.xls"); } }

    // ---- where the configs come from ----

    [Fact]
    public void EmptyPathLoadsBundledWorkbookWithInheritedFields()
    {
        var soldier = Load("").GetConfig<PlayerCharCfg>("Soldier");
        Assert.Equal(100f, soldier.health);      // declared on ActorCfg
        Assert.Equal(2, soldier.maxJumpsCount);  // declared on PlayerCharCfg
    }

    [Fact]
    public void GoodFileIsUsedInsteadOfBundled()
    {
        var configs = Load(TestWorkbook);
        Assert.Equal(7, configs.GetConfig<BaseTeamModeCfg>("Test_Mode").fragLimit);
        Assert.Null(configs.GetConfig<BaseTeamModeCfg>("TeamDeathmatch"));
        Assert.Null(configs["Unknown"]);          // a sheet of an unknown type is skipped
    }

    [Fact]
    public void MissingOrBrokenFileLogsAndFallsBackToBundled()
    {
        string broken = Path.Combine(TestSetup.FreshEngine(), "broken.xls");
        File.WriteAllText(broken, "not a workbook");
        foreach (var path in new[] { "/no/such/GameCfg.xls", broken })
        {
            var log = new List<string>();
            var configs = Load(path, log);
            Assert.NotEmpty(log);
            Assert.NotNull(configs.GetConfig<BaseTeamModeCfg>("TeamDeathmatch"));
        }
    }

    // ---- rows ----

    [Fact]
    public void TildeRowsAreSkippedAndConfigsWithoutIdDropped()
    {
        var items = Load(TestWorkbook)["Items"].Cast<InventoryItemCfg>();
        Assert.Equal(new[] { "Item_1", "Item_2" }, items.Select(i => i.id));
    }

    [Fact]
    public void LastRowOfSheetIsLoadedOnce()
    {
        var levels = Load("").GetAllConfigs<UserLevelCfg>().Select(l => l.level);
        Assert.Equal(Enumerable.Range(1, 10), levels);
    }

    // ---- look-ups ----

    [Fact]
    public void LookUpsByIdPredicateIdListAndSheet()
    {
        var configs = Load("");
        Assert.Equal(100, configs.GetConfig<BaseTeamModeCfg>("TeamCoinsCollection").scoreLimit);
        Assert.Equal(new[] { 9, 10 }, configs.GetAllConfigs<UserLevelCfg>(l => l.xp >= 2500).Select(l => l.level));
        var modes = configs.GetConfigs<BaseTeamModeCfg>("id", "TeamCoinsCollection;NoSuchMode");
        Assert.Equal("TeamCoinsCollection", modes[0].id);
        Assert.Null(modes[1]);
        Assert.Equal(10, configs["UserLevels"].Length);
        Assert.Null(configs["NoSuchSheet"]);
    }

    [Fact]
    public void PrintConfigsDataListsEachSheet()
    {
        string text = Load("").PrintConfigsData("id");
        Assert.Contains("GameModes\n", text);
        Assert.Contains("id=TeamDeathmatch;", text);
        Assert.Contains("level=10; xp=3200;", text);
    }
}
