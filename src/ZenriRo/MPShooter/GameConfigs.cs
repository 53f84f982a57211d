/*
 * Loads game configs from a given XLS file path, falling back to the bundled Configs/GameCfg.xls
 * asset when the file cannot be added, then links and validates the entries.
 */
using UnityEngine;
using System;
using ZenriRo;

namespace ZenriRo.MPShooter
{
    public class GameConfigs : XLSConfigsContainer
    {
        public void Load(String configPath)
        {
            if (!AddXLSFile(configPath))
            {
                // Clears whatever the failed file load left behind before adding the bundled
                // asset.
                Clear();
                AddXLSAsset("Configs/GameCfg.xls");
            }
            else
            {
                Debug.Log("Using configs from file: " + configPath);
            }

            AutoUpdateLinks("id");

            Validate<IValidateCfg>(cfg =>
            {
                return cfg.isValid;
            });

            Debug.Log("CONFIGS\n" + PrintConfigsData("id"));
        }
    }
}
