/*
 * Loads game configs through GameConfigs.Load and checks sheet parsing, row filtering, typed
 * look-ups, id links between configs and number parsing. An empty path means the bundled workbook;
 * any other path means that file. Load gives each call a fresh engine and, when a list is passed,
 * collects the warnings and errors logged while loading. TestWorkbook is a small workbook under
 * tests/Data with its own modes, items and a weapon whose links point to nothing.
 */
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
        // Keeps only messages that are not LogType.Log, so the broken-file test sees only reported
        // problems and not ordinary progress output.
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
        // The Soldier row fills fields from both the base class and the derived class.
        var soldier = Load("").GetConfig<PlayerCharCfg>("Soldier");
        Assert.Equal(100f, soldier.health);      // declared on ActorCfg
        Assert.Equal(2, soldier.maxJumpsCount);  // declared on PlayerCharCfg
    }

    [Fact]
    public void GoodFileIsUsedInsteadOfBundled()
    {
        var configs = Load(TestWorkbook);
        Assert.Equal(7, configs.GetConfig<BaseTeamModeCfg>("Test_Mode").fragLimit);
        // The bundled TeamDeathmatch mode is absent, so a given file replaces the bundled workbook
        // rather than adding to it.
        Assert.Null(configs.GetConfig<BaseTeamModeCfg>("TeamDeathmatch"));
        Assert.Null(configs["Unknown"]);          // a sheet of an unknown type is skipped
    }

    [Fact]
    public void MissingOrBrokenFileLogsAndFallsBackToBundled()
    {
        // FreshEngine returns a working folder, used here to hold a file that is not a workbook.
        string broken = Path.Combine(TestSetup.FreshEngine(), "broken.xls");
        File.WriteAllText(broken, "not a workbook");
        foreach (var path in new[] { "/no/such/GameCfg.xls", broken })
        {
            var log = new List<string>();
            var configs = Load(path, log);
            // Both a missing file and an unreadable file log a problem and still yield the bundled
            // modes.
            Assert.NotEmpty(log);
            Assert.NotNull(configs.GetConfig<BaseTeamModeCfg>("TeamDeathmatch"));
        }
    }

    // ---- rows ----

    [Fact]
    public void TildeRowsAreSkippedAndConfigsWithoutIdOrWithAnEmptyOneDropped()
    {
        var items = Load(TestWorkbook)["Items"].Cast<InventoryItemCfg>();             // an empty first cell within and at the end
        Assert.Equal(new[] { "Item_1", "Item_2" }, items.Select(i => i.id));
    }

    [Fact]
    public void LastRowOfSheetIsLoadedOnce()
    {
        var levels = Load("").GetAllConfigs<UserLevelCfg>().Select(l => l.level);
        // Levels 1 to 10 come out once each; the last row of the sheet is not repeated.
        Assert.Equal(Enumerable.Range(1, 10), levels);
    }

    // ---- look-ups ----

    [Fact]
    public void LookUpsByIdPredicateIdListSheetAndBaseType()
    {
        var configs = Load("");
        Assert.Equal(100, configs.GetConfig<BaseTeamModeCfg>("TeamCoinsCollection").scoreLimit);
        // The predicate filters on xp; only levels 9 and 10 have at least 2500 in the bundled
        // workbook.
        Assert.Equal(new[] { 9, 10 }, configs.GetAllConfigs<UserLevelCfg>(l => l.xp >= 2500).Select(l => l.level));
        // Takes a field name and a ';'-separated list of ids. It returns one slot per id, in
        // order, with null where no config matches.
        var modes = configs.GetConfigs<BaseTeamModeCfg>("id", "TeamCoinsCollection;NoSuchMode");
        Assert.Equal("TeamCoinsCollection", modes[0].id);
        Assert.Null(modes[1]);
        // The indexer takes a sheet name and returns that sheet's configs, here the ten level
        // rows.
        Assert.Equal(10, configs["UserLevels"].Length);
        Assert.Null(configs["NoSuchSheet"]);
        Assert.IsType<CustomEquipmentCfg>(configs.GetConfig<InventoryItemCfg>("Hat_1"));   // any kind, through the base type
        Assert.IsType<ConsumeableAbilityCfg>(configs.GetConfig<InventoryItemCfg>("Bomb"));
    }

    // ---- links between configs (weapons, abilities, hats to affects), resolved by id ----

    [Fact]
    public void LinksResolveByIdAndUnknownIdsGiveNull()
    {
        var configs = Load("");
        var pistol = configs.GetConfig<WeaponCfg>("Pistol_1");
        Assert.Equal("PistolShot", pistol.affectCfgs[0].id);
        Assert.Equal(15f, pistol.affectCfgs[0].primitiveAffects[0].minAffectValue.GetModifiedValue(100f));
        Assert.Equal("BombBlast", configs.GetConfig<ConsumeableAbilityCfg>("Bomb").abilityAffect.id);
        // The next-level link is the same instance that looking up Rifle_2 returns.
        Assert.Same(configs.GetConfig<WeaponCfg>("Rifle_2"), configs.GetConfig<WeaponCfg>("Rifle_1").nextLevelCfg);
        // "%30" is 30 percent of the affected value
        Assert.Equal(30f, configs.GetConfig<ConsumeableAbilityCfg>("Medkit").abilityAffect.primitiveAffects[0].minAffectValue.GetModifiedValue(100f), 3);

        var weapon = Load(TestWorkbook).GetConfig<WeaponCfg>("Test_W");
        // The weapon in the test workbook names an affect that does not exist. Its slot stays in
        // the array as null instead of being dropped, and its next-level link is null.
        Assert.Equal(new ComplexWeaponAffectCfg[] { null }, weapon.affectCfgs);
        Assert.Null(weapon.nextLevelCfg);
    }

    [Fact]
    public void DecimalPointsReadTheSameInACommaDecimalCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE uses a comma as the decimal separator, yet "2.5" must still be read with a point.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var boost = new ModificationValue();
            boost.InitByString("@2.5");                          // a cell of the workbook, as the loader hands it on
            // Applied to 5, "@2.5" gives 5 × 2.5 = 7.5.
            Assert.Equal(7.5f, boost.GetModifiedValue(5f), 3);
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void PrintConfigsDataListsEachSheet()
    {
        // Writes each sheet name on a line of its own, followed by "field=value;" pairs for each
        // config.
        string text = Load("").PrintConfigsData("id");
        Assert.Contains("GameModes\n", text);
        Assert.Contains("id=TeamDeathmatch;", text);
        Assert.Contains("level=10; xp=3200;", text);
    }
}
