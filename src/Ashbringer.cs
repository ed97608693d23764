/*
 * Registers a craftable sword with the game through Jotunn. Its damages, recipe costs and AOE
 * colour come from BepInEx config entries that the server controls. Awake loads an embedded asset
 * bundle, binds every config entry, then subscribes to two Jotunn events. When vanilla items
 * become available, LoadAshbringer builds effect lists from cached vanilla prefabs, clones the
 * game's blob_aoe as the secondary-attack hit effect, and creates the item and its recipe from the
 * config values. On the first config sync after joining a server, serverconfig writes the synced
 * values onto that same item, so it needs LoadAshbringer to have run and succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Jotunn.Extensions;
using Logger = Jotunn.Logger;
using BepInEx.Configuration;


namespace Ashbringer
{
    /// <summary>
    /// BepInEx loads this plugin only after Jotunn, which it requires. Jotunn's compatibility check
    /// applies only when both peers have the plugin, and with VersionStrictness.None it does not
    /// compare version numbers.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.OnlySyncWhenInstalled, VersionStrictness.None)]
    internal class Ashbringer : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx names this plugin's config file after this identifier, so changing it starts a
        /// fresh config file with default values.
        /// </summary>
        public const string PluginGUID = "com.calrarix.Ashbringer";
        public const string PluginName = "Ashbringer";
        public const string PluginVersion = "0.0.2";

        /// <summary>
        /// Bundle prefab looked up by the asset name PluginName; it becomes the item prefab wrapped
        /// by the CustomItem below.
        /// </summary>
        private GameObject ashbringerfab;
        /// <summary>
        /// Null until LoadAshbringer gets as far as constructing it; serverconfig dereferences it
        /// without a check.
        /// </summary>
        private CustomItem ashbringer;

        /// <summary>
        /// Set in Awake by assetLoad and read once in LoadAshbringer; nothing releases it
        /// afterwards.
        /// </summary>
        private AssetBundle ashbringerBundle;

        /// <summary>
        /// Sets whether the recipe is enabled, both when the item is created and again in
        /// serverconfig.
        /// </summary>
        public ConfigEntry<bool> AshbringerEnable { get; private set; }

        /// <summary>
        /// Base amount of the first recipe requirement. BepInEx clamps it to the range 5 to 250, so
        /// a file value of 300 reads back as 250.
        /// </summary>
        public ConfigEntry<int> ObsidianAshbringer { get; private set; }

        /// <summary>
        /// Base amount of the second recipe requirement, written to resource index 1 in
        /// serverconfig.
        /// </summary>
        public ConfigEntry<int> IronAshbringer { get; private set; }

        /// <summary>
        /// Base amount of the third recipe requirement, written to resource index 2 in
        /// serverconfig.
        /// </summary>
        public ConfigEntry<int> GuckAshbringer { get; private set; }

        /// <summary>
        /// Base amount of the fourth recipe requirement, written to resource index 3 in
        /// serverconfig.
        /// </summary>
        public ConfigEntry<int> OozeAshbringer { get; private set; }

        /// <summary>
        /// Base damage per damage type, one entry per field of the item's m_damages. Each is
        /// clamped to 0 to 99999 and written both in LoadAshbringer and in serverconfig.
        /// </summary>
        private ConfigEntry<int> damageAshbringer;
        private ConfigEntry<int> bluntAshbringer;
        private ConfigEntry<int> slashAshbringer;
        private ConfigEntry<int> pierceAshbringer;
        private ConfigEntry<int> chopAshbringer;
        private ConfigEntry<int> pickaxeAshbringer;
        private ConfigEntry<int> fireAshbringer;
        private ConfigEntry<int> frostAshbringer;
        private ConfigEntry<int> lightningAshbringer;
        private ConfigEntry<int> poisonAshbringer;
        private ConfigEntry<int> spiritAshbringer;

        /// <summary>
        /// Damage added per quality level, one entry per field of m_damagesPerLevel, also written
        /// in both LoadAshbringer and serverconfig.
        /// </summary>
        private ConfigEntry<int> damageperAshbringer;
        private ConfigEntry<int> bluntperAshbringer;
        private ConfigEntry<int> slashperAshbringer;
        private ConfigEntry<int> pierceperAshbringer;
        private ConfigEntry<int> chopperAshbringer;
        private ConfigEntry<int> pickaxeperAshbringer;
        private ConfigEntry<int> fireperAshbringer;
        private ConfigEntry<int> frostperAshbringer;
        private ConfigEntry<int> lightningperAshbringer;
        private ConfigEntry<int> poisonperAshbringer;
        private ConfigEntry<int> spiritperAshbringer;

        /// <summary>
        /// Tool tier clamped to 0 to 10 and attack force clamped to 0 to 100; both are applied at
        /// load and again on the initial sync.
        /// </summary>
        private ConfigEntry<int> tierAshbringer;
        private ConfigEntry<int> attackforceAshbringer;

        /// <summary>
        /// Colour for the cloned AOE's matching materials. The default is green with alpha 0.1, and
        /// it is read only once, while the clone is built.
        /// </summary>
        private ConfigEntry<Color> EmissionColor;

        /// <summary>
        /// Built in LoadAshbringer and assigned by reference to the item's shared data, so editing
        /// one of these lists later would change the item's effects too.
        /// </summary>
        EffectList effecthit;
        EffectList effectblocked;
        EffectList trigger;
        EffectList trailfx;

        /// <summary>
        /// Spawns the cloned AOE prefab; used for both the character and the terrain hit effect of
        /// the secondary attack.
        /// </summary>
        private EffectList blobaoe;

        /// <summary>
        /// The bundle and every config entry must exist before LoadAshbringer runs. That holds
        /// because LoadAshbringer is only called later, when Jotunn raises OnVanillaItemsAvailable.
        /// </summary>
        private void Awake()
        {
            assetLoad();

            ConfigDeploy();
            // Only the initial sync applies server values to the item. Later sync events only log,
            // so a value changed during the session does not reach the item through this handler.
            SynchronizationManager.OnConfigurationSynchronized += (obj, attr) => {
                if (attr.InitialSynchronization)
                {
                    Jotunn.Logger.LogMessage("Initial Config sync event received");
                    serverconfig();
                }
                else
                {
                    Jotunn.Logger.LogMessage("Config sync event received");
                }
            }; 

            // LoadAshbringer removes this subscription in its finally block, so it runs at most
            // once per session, whether it succeeds or not.
            ItemManager.OnVanillaItemsAvailable += LoadAshbringer;
        }

        private void assetLoad()
        {
            // Loads a bundle embedded as a resource in this assembly. If the field ends up null,
            // the LoadAsset call in LoadAshbringer throws, and that method's catch logs it.
            ashbringerBundle = AssetUtils.LoadAssetBundleFromResources("ashbringer", typeof(Ashbringer).Assembly);
        }

        private void ConfigDeploy()
        {
            // Every entry is flagged IsAdminOnly, so on a server the values come from the server
            // config. serverconfig re-applies the synced recipe entries to the recipe built at load.
            AshbringerEnable = Config.Bind<bool>("Ashbringer Sword", "Enable", true,
                new ConfigDescription("Ashbringer Sword Enable", null,
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            // Default cost 20. Because serverconfig changes only m_amount, the per-level amounts
            // stay as set in LoadAshbringer.
            ObsidianAshbringer = Config.Bind<int>("Ashbringer Sword", "Obsidian Ashbringer", 20,
                new ConfigDescription("Cost Of Obsidan for Ashbringer", new AcceptableValueRange<int>(5, 250),
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            IronAshbringer = Config.Bind<int>("Ashbringer Sword", "Iron Ashbringer", 50,
                new ConfigDescription("Cost Of Iron For Ashbringer", new AcceptableValueRange<int>(5, 250),
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            GuckAshbringer = Config.Bind<int>("Ashbringer Sword", "Guck", 25,
                new ConfigDescription("Guck Cost", new AcceptableValueRange<int>(5, 250),
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            OozeAshbringer = Config.Bind<int>("Ashbringer Sword", "Ooze", 10,
                new ConfigDescription("Ooze Cost", new AcceptableValueRange<int>(5, 250),
                    new ConfigurationManagerAttributes { IsAdminOnly = true }));

            this.damageAshbringer = Config.Bind<int>("Ashbringer Sword", "Overall Damage", 0,
                new ConfigDescription("Overall Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.bluntAshbringer = Config.Bind<int>("Ashbringer Sword", "Blunt Damge", 0,
                new ConfigDescription("Blunt Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            // Default slash damage is 300, with pierce 135 and poison and spirit 100 each; all
            // other types default to 0.
            this.slashAshbringer = Config.Bind<int>("Ashbringer Sword", "Slash Damage", 300,
                new ConfigDescription("Slash Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.pierceAshbringer = Config.Bind<int>("Ashbringer Sword", "Pierce Damge", 135,
                new ConfigDescription("Pierce Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.chopAshbringer = Config.Bind<int>("Ashbringer Sword", "Chop Damage", 0,
                new ConfigDescription("Chop Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.pickaxeAshbringer = Config.Bind<int>("Ashbringer Sword", "PickAxe Damage", 0,
                new ConfigDescription("Pickaxe Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.fireAshbringer = Config.Bind<int>("Ashbringer Sword", "Fire Damage", 0,
                new ConfigDescription("Fire Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            // The key and description read as a general damage value, but this entry is written to
            // m_frost in both places.
            this.frostAshbringer = Config.Bind<int>("Ashbringer Sword", "Ashbringer Damage", 0,
                new ConfigDescription("Ashbringer Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.lightningAshbringer = Config.Bind<int>("Ashbringer Sword", "Lightning Damage", 0,
                new ConfigDescription("Lightning Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.poisonAshbringer = Config.Bind<int>("Ashbringer Sword", "Poison Damage", 100,
                new ConfigDescription("Poison Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.spiritAshbringer = Config.Bind<int>("Ashbringer Sword", "Spirit Damage", 100,
                new ConfigDescription("Spirit Damage", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));

            this.damageperAshbringer = Config.Bind<int>("Ashbringer Sword", "Overall Damage Per Level", 0,
                new ConfigDescription("Overall Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.bluntperAshbringer = Config.Bind<int>("Ashbringer Sword", "Blunt Damage Per Level", 0,
                new ConfigDescription("Blunt Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            // Default per-level gains are slash 25, pierce 25, poison 50 and spirit 25; the rest
            // are 0.
            this.slashperAshbringer = Config.Bind<int>("Ashbringer Sword", "Slash Damage Per Level", 25,
                new ConfigDescription("Slash Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.pierceperAshbringer = Config.Bind<int>("Ashbringer Sword", "Pierce Damage Per Level", 25,
                new ConfigDescription("Pierce Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.chopperAshbringer = Config.Bind<int>("Ashbringer Sword", "Chop Damage Per Level", 0,
                new ConfigDescription("Chop Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.pickaxeperAshbringer = Config.Bind<int>("Ashbringer Sword", "PickAxe Damage Per Level", 0,
                new ConfigDescription("PickAxe Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.fireperAshbringer = Config.Bind<int>("Ashbringer Sword", "Fire Damage Per Level", 0,
                new ConfigDescription("Fire Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.frostperAshbringer = Config.Bind<int>("Ashbringer Sword", "Frost Damage Per Level", 0,
                new ConfigDescription("Frost Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.lightningperAshbringer = Config.Bind<int>("Ashbringer Sword", "Lightning Damage Per Level", 0,
                new ConfigDescription("Lightning Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.poisonperAshbringer = Config.Bind<int>("Ashbringer Sword", "Poison Damage Per Level", 50,
                new ConfigDescription("Poison Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            this.spiritperAshbringer = Config.Bind<int>("Ashbringer Sword", "Spirit Damage Per Level", 25,
                new ConfigDescription("Spirit Damage per level", new AcceptableValueRange<int>(0, 99999),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));
            // Tool tier is applied at load and re-applied from the server's value in serverconfig.
            tierAshbringer = Config.Bind<int>("Ashbringer Sword", "Tool Tier", 5,
                new ConfigDescription("Tool Tier", new AcceptableValueRange<int>(0, 10),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));

            // Attack force is clamped to 0 to 100, with a default of 30.
            attackforceAshbringer = Config.Bind<int>("Ashbringer Sword", "Attack Force", 30,
                new ConfigDescription("Attack Force", new AcceptableValueRange<int>(0, 100),
                    new object[]
                    {
                        null,
                        new ConfigurationManagerAttributes { IsAdminOnly = true }
                    }));

            // The Color entry is stored in the config file as text and parsed back through
            // BepInEx's type converter for Unity colours.
            EmissionColor = Config.Bind<Color>(
             "Ashbringer Sword",
             "Emission Color of AOE",
             new Color(0.0f, 0.8f, 0.0f, 0.1f),
             new ConfigDescription("Emission Color for AE", null,
                 new ConfigurationManagerAttributes { IsAdminOnly = true }));

        }
        /// <summary>
        /// Mirrors the assignments made in LoadAshbringer. A new stat written there must also be
        /// added here, or the server's value for it is never applied. It runs only from the
        /// initial-sync branch of the handler set up in Awake.
        /// </summary>
        private void serverconfig()
        {
            

            // Server-synced values are re-applied here on the first sync after joining a
            // server. Taking the prefab out of ObjectDB first and adding it back afterwards means
            // m_items holds one entry for it rather than two. This relies on LoadAshbringer having
            // run already: if ashbringer is still null, or its load failed, this throws.
            ObjectDB.instance.m_items.Remove(ashbringer.ItemPrefab);
            // Each line copies one synced entry into the item's shared data. The damage fields
            // line up one to one with the damage config entries.
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_damage = damageAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_blunt = bluntAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_slash = slashAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_pierce = pierceAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_chop = chopAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_pickaxe = pickaxeAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_fire = fireAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_frost = frostAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_lightning = lightningAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_poison = poisonAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_spirit = spiritAshbringer.Value;

            // Per-level values use the same field-to-entry mapping as the base damages above.
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_damage = damageperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_blunt = bluntperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_slash = slashperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_pierce = pierceperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_chop = chopperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_pickaxe = pickaxeperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_fire = fireperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_frost = frostperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_lightning = lightningperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_poison = poisonperAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_spirit = spiritperAshbringer.Value;
            // Damages, per-level damages, attack force, tool tier and the recipe's entries are
            // re-applied here. Max quality and the effect lists keep the values set in LoadAshbringer.
            ashbringer.ItemDrop.m_itemData.m_shared.m_attackForce = attackforceAshbringer.Value;
            ashbringer.ItemDrop.m_itemData.m_shared.m_toolTier = tierAshbringer.Value;
            // Only the recipe's enabled flag changes; the item prefab is put back into ObjectDB
            // below either way.
            ashbringer.Recipe.Recipe.m_enabled = AshbringerEnable.Value;
            // These indices follow the order of Requirements in LoadAshbringer: Obsidian, Iron,
            // Guck, Ooze. Reordering that array shifts which cost each entry sets, and removing an
            // entry makes an index here out of range, which throws.
            ashbringer.Recipe.Recipe.m_resources[0].m_amount = ObsidianAshbringer.Value;
            ashbringer.Recipe.Recipe.m_resources[1].m_amount = IronAshbringer.Value;
            ashbringer.Recipe.Recipe.m_resources[2].m_amount = GuckAshbringer.Value;
            ashbringer.Recipe.Recipe.m_resources[3].m_amount = OozeAshbringer.Value;



            ObjectDB.instance.m_items.Add(ashbringer.ItemPrefab);

        }


        // Called when Jotunn signals that vanilla items and recipes are available
        private void LoadAshbringer()
        {
            // Start by getting the prefab from PrefabManager Cache for faster retrieval


            

            try
            {

                // These are vanilla effect prefabs fetched by name from Jotunn's cache. They are
                // referenced as they are, not cloned, so they stay shared with the game's own
                // items.
                var effecthitVFX = Jotunn.Managers.PrefabManager.Cache.GetPrefab<GameObject>("vfx_HitSparks");
                var effecthitSFX = Jotunn.Managers.PrefabManager.Cache.GetPrefab<GameObject>("sfx_sword_hit");
                var effecthitcamshake = Jotunn.Managers.PrefabManager.Cache.GetPrefab<GameObject>("fx_hit_camshake");


                // Block sound and visuals, paired below with the block camera shake.
                var effectblockedSFX = Jotunn.Managers.PrefabManager.Cache.GetPrefab<GameObject>("sfx_metal_blocked");
                var effectblockedvfx = Jotunn.Managers.PrefabManager.Cache.GetPrefab<GameObject>("vfx_blocked");
                // Despite the variable name this is a sword swing sound; it becomes the trail
                // start effect.
                var trailfxobj = Jotunn.Managers.PrefabManager.Cache.GetPrefab<GameObject>("sfx_sword_swing");


                var blockedcamshake = Jotunn.Managers.PrefabManager.Cache.GetPrefab<GameObject>("fx_block_camshake");

                Logger.LogInfo("Looading blob AOE");

                // Clones the vanilla blob_aoe under the new name blobaoe, so the component change
                // and recolouring below apply to the copy alone.
                var blobaoeobj = PrefabManager.Instance.CreateClonedPrefab("blobaoe", "blob_aoe");



                // Hit effects: sparks, hit sound and camera shake, each explicitly enabled.
                var effectdataArrayhit = new[]
                {
                    new EffectList.EffectData { m_prefab = effecthitVFX, m_enabled = true },
                    new EffectList.EffectData { m_prefab = effecthitSFX, m_enabled = true },
                    new EffectList.EffectData { m_prefab = effecthitcamshake, m_enabled = true }
                };
                effecthit = new EffectList() { m_effectPrefabs = effectdataArrayhit };

                // Block effects: sound, sparks and camera shake. Only the first entry leaves
                // m_enabled unset, so that entry keeps the type's default.
                var effectdataArrayblocked = new[]
                {
                    new EffectList.EffectData { m_prefab = effectblockedSFX},
                    new EffectList.EffectData { m_prefab = effectblockedvfx, m_enabled = true },
                    new EffectList.EffectData { m_prefab = blockedcamshake, m_enabled = true }
                };
                effectblocked = new EffectList() { m_effectPrefabs = effectdataArrayblocked };

                // The trigger list reuses the same camera-shake prefab as the hit list.
                var triggerdataArray = new[]
                {
                    new EffectList.EffectData { m_prefab = effecthitcamshake, m_enabled = true }
                };
                trigger = new EffectList() { m_effectPrefabs = triggerdataArray };
                // A single-entry list holding the swing sound.
                var trailfxArray = new[]
                {
                    new EffectList.EffectData { m_prefab = trailfxobj, m_enabled = true }
                };
                trailfx = new EffectList() { m_effectPrefabs = trailfxArray };

                // Of all the effect entries here, only this one sets m_attach.
                var blobaoeArray = new[]
                {
                    new EffectList.EffectData { m_prefab = blobaoeobj, m_enabled = true, m_attach = true}
                };
                blobaoe = new EffectList() { m_effectPrefabs = blobaoeArray };

                



                // Turns off character hits on the clone's Aoe component. GetComponent searches
                // only the root object, and a missing component throws into the catch below.
                blobaoeobj.GetComponent<Aoe>().m_hitCharacters = false;

                // Renderer.material gives the clone's renderer its own copy first, so the red
                // does not reach the shared material that the vanilla blob_aoe uses too.
                blobaoeobj.GetComponentInChildren<Renderer>().material.SetColor("_EmissionColor", Color.red);
                // The same red is written to the main colour as well as to the emission colour.
                blobaoeobj.GetComponentInChildren<Renderer>().material.SetColor("_Color", Color.red);

                // A colour changed later, by the user or by a server sync, does not repaint this
                // clone, because serverconfig never touches it.
                var color = EmissionColor.Value;
                // Renderer.materials returns this renderer's own instances, the red one among
                // them. The configured colour overrides the red on matching materials. Only the
                // first renderer found is updated.
                foreach (var material in blobaoeobj.GetComponentInChildren<Renderer>().materials.ToList())
                {
                    var materialNamePrefix = "slime_green";
                    // StartsWith is used instead of equality because Unity appends " (Instance)"
                    // to the names of instanced materials.
                    if (material.name.StartsWith(materialNamePrefix))
                    {
                        // Logs once for each matching material, so two matches give two messages.
                        Jotunn.Logger.LogMessage($"Updating Emission Color for AOE");
                        material.SetColor("_Color", color);
                        material.SetColor("_EmissionColor", color);
                    }

                }


                // Registers the clone with Jotunn so the game can look it up by its new name when
                // the effect is spawned.
                PrefabManager.Instance.AddPrefab(blobaoeobj);

                // Create and add a custom item
                ashbringerfab = ashbringerBundle.LoadAsset<GameObject>(PluginName);


                // The true flag fixes references on the bundle prefab, resolving its mock vanilla
                // assets. Recipe costs are read from config right here; only serverconfig
                // changes them later.
                ashbringer = new CustomItem(ashbringerfab, true, new ItemConfig
                {
                    Amount = 1,
                    Name = "Corrupted Ashbringer",
                    Enabled = AshbringerEnable.Value,
                    CraftingStation = "piece_artisanstation",
                    RepairStation = "piece_artisanstation",
                    MinStationLevel = 2,
                    Requirements = new[]
                    {
                        new RequirementConfig { Item = "Obsidian", Amount = ObsidianAshbringer.Value, AmountPerLevel = 5 },
                        new RequirementConfig { Item = "Iron", Amount = IronAshbringer.Value, AmountPerLevel = 25 },
                        new RequirementConfig { Item = "Guck", Amount = GuckAshbringer.Value, AmountPerLevel = 10}, 
                        new RequirementConfig { Item = "Ooze", Amount = OozeAshbringer.Value, AmountPerLevel = 5 },
                    }
                });

                // Make sure that in-game SharedData fits to our custom item
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_damage = damageAshbringer.Value;
                // Blunt is written before tool tier and the other damages. Each assignment sets
                // its own field, so the order of these lines does not matter.
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_blunt = bluntAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_toolTier = tierAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_slash = slashAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_pierce = pierceAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_chop = chopAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_pickaxe = pickaxeAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_fire = fireAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_frost = frostAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_lightning = lightningAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_poison = poisonAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damages.m_spirit = spiritAshbringer.Value;

                // Per-level damage values, using the same mapping that serverconfig repeats on
                // sync.
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_damage = damageperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_blunt = bluntperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_slash = slashperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_pierce = pierceperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_chop = chopperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_pickaxe = pickaxeperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_fire = fireperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_frost = frostperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_lightning = lightningperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_poison = poisonperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_damagesPerLevel.m_spirit = spiritperAshbringer.Value;
                ashbringer.ItemDrop.m_itemData.m_shared.m_attackForce = attackforceAshbringer.Value;
                // The secondary attack spawns the recoloured AOE both when it hits a target and
                // when it hits terrain.
                ashbringer.ItemDrop.m_itemData.m_shared.m_secondaryAttack.m_hitEffect = blobaoe;
                ashbringer.ItemDrop.m_itemData.m_shared.m_secondaryAttack.m_hitTerrainEffect = blobaoe;

                // Allows quality levels 1 to 10. serverconfig does not reset this, so the value
                // here holds for the whole session.
                ashbringer.ItemDrop.m_itemData.m_shared.m_maxQuality = 10;

                // Primary hit and block effects replace whatever the bundle prefab carried.
                ashbringer.ItemDrop.m_itemData.m_shared.m_hitEffect = effecthit;
                ashbringer.ItemDrop.m_itemData.m_shared.m_blockEffect = effectblocked;

                // Trigger and trail-start effects reuse the camera shake and the swing sound built
                // above.
                ashbringer.ItemDrop.m_itemData.m_shared.m_triggerEffect = trigger;
                ashbringer.ItemDrop.m_itemData.m_shared.m_trailStartEffect = trailfx;


                // Hands the item and its recipe to Jotunn, which adds them to the game's item
                // database. serverconfig later edits this same CustomItem object.
                ItemManager.Instance.AddItem(ashbringer);
               
            }
            catch (Exception ex)
            {
                // A failure is only logged. The item may be left null or unregistered, and since
                // the finally block still unsubscribes, the load is not tried again this session.
                Logger.LogError($"Error while adding cloned item: {ex.Message}");
                return;
            }
            finally
            {
                // You want that to run only once, Jotunn has the item cached for the game session
                ItemManager.OnVanillaItemsAvailable -= LoadAshbringer;
            }
        }
    }
}
