using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;

/// <summary>Links between configs (weapons, abilities, hats to affects), resolved by id when GameConfigs loads.</summary>
public class ConfigsLinksTests
{
    static GameConfigs Load(string path)
    {
        TestSetup.FreshEngine();
        var configs = new GameConfigs();
        configs.Load(path);
        return configs;
    }

    [Fact]
    public void LinksResolveById()
    {
        var configs = Load("");
        var pistol = configs.GetConfig<WeaponCfg>("Pistol_1");
        Assert.Equal("PistolShot", pistol.affectCfgs[0].id);
        Assert.Equal(15f, pistol.affectCfgs[0].primitiveAffects[0].minAffectValue.GetModifiedValue(100f));
        Assert.Equal("BombBlast", configs.GetConfig<ConsumeableAbilityCfg>("Bomb").abilityAffect.id);
        Assert.Same(configs.GetConfig<WeaponCfg>("Rifle_2"), configs.GetConfig<WeaponCfg>("Rifle_1").nextLevelCfg);
        // "%30" is 30 percent of the affected value
        Assert.Equal(30f, configs.GetConfig<ConsumeableAbilityCfg>("Medkit").abilityAffect.primitiveAffects[0].minAffectValue.GetModifiedValue(100f), 3);
    }

    [Fact]
    public void UnknownLinkIdsGiveNull()
    {
        var weapon = Load(System.IO.Path.Combine(Engine.projectRoot, "tests", "Data", "TestCfg.xls")).GetConfig<WeaponCfg>("Test_W");
        Assert.Equal(new ComplexWeaponAffectCfg[] { null }, weapon.affectCfgs);
        Assert.Null(weapon.nextLevelCfg);
    }

    [Fact]
    public void ItemOfAnyKindIsFoundThroughTheBaseType()
    {
        var configs = Load("");   // as the post-match loot shows an item id
        Assert.IsType<CustomEquipmentCfg>(configs.GetConfig<InventoryItemCfg>("Hat_1"));
        Assert.IsType<ConsumeableAbilityCfg>(configs.GetConfig<InventoryItemCfg>("Bomb"));
    }
}
