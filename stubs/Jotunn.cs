// Stand-in for Jotunn, the modding library: a small working replacement for the parts that the
// plug-in calls. It registers items and prefabs with the game stand-in and applies a server's
// settings to admin-only entries.
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine("[Info   : Jotunn] " + data);

        public static void LogMessage(object data) => Console.WriteLine("[Message: Jotunn] " + data);

        public static void LogError(object data) => Console.WriteLine("[Error  : Jotunn] " + data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { OnlySyncWhenInstalled }

    public enum VersionStrictness { None }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub. Jotunn uses them to compare the mods of a
        /// connecting client and server.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }

    public static class AssetUtils
    {
        // Loads the assembly's embedded resource whose name ends with the given one.
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly)
        {
            var resource = resourceAssembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(bundleName));
            if (resource != null)
                return AssetBundle.LoadFromStream(resourceAssembly.GetManifestResourceStream(resource));
            Logger.LogError($"No embedded resource ending with {bundleName}");
            return null;
        }
    }
}

namespace Jotunn.Extensions
{
    public static class ConfigEntryExtensions
    {
        internal static bool IsAdminOnly(this ConfigEntryBase entry) =>
            entry.Description.Tags.OfType<ConfigurationManagerAttributes>().Any(tag => tag.IsAdminOnly);
    }
}

namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
    }

    public class ItemConfig
    {
        public string Name;
        public int Amount;
        public bool Enabled;
        public string CraftingStation;
        public string RepairStation;
        public int MinStationLevel;
        public RequirementConfig[] Requirements;
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public CustomRecipe Recipe { get; }

        // Station and item names are resolved to the game's prefabs.
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            Recipe = new CustomRecipe(new Recipe
            {
                m_item = ItemDrop,
                m_amount = itemConfig.Amount,
                m_enabled = itemConfig.Enabled,
                m_craftingStation = PrefabManager.Cache.GetPrefab<CraftingStation>(itemConfig.CraftingStation),
                m_repairStation = PrefabManager.Cache.GetPrefab<CraftingStation>(itemConfig.RepairStation),
                m_minStationLevel = itemConfig.MinStationLevel,
                m_resources = itemConfig.Requirements.Select(requirement => new Piece.Requirement
                {
                    m_resItem = PrefabManager.Cache.GetPrefab<ItemDrop>(requirement.Item),
                    m_amount = requirement.Amount,
                    m_amountPerLevel = requirement.AmountPerLevel,
                }).ToArray(),
            });
        }
    }

    public class CustomRecipe
    {
        public Recipe Recipe { get; }

        public CustomRecipe(Recipe recipe) { Recipe = recipe; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static class Cache
        {
            // Finds a game prefab by name, or one of its components.
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                var prefab = ZNetScene.instance.m_prefabs.FirstOrDefault(candidate => candidate.name == name);
                return typeof(T) == typeof(GameObject) ? prefab as T : prefab?.GetComponent(typeof(T)) as T;
            }
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            var clone = UnityEngine.Object.Instantiate(Cache.GetPrefab<GameObject>(baseName));
            clone.name = name;
            return clone;
        }

        // Registers the prefab with the game's networked prefabs.
        public void AddPrefab(GameObject prefab) => ZNetScene.instance.m_prefabs.Add(prefab);
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public static event Action OnVanillaItemsAvailable;

        internal static void InvokeOnVanillaItemsAvailable() => OnVanillaItemsAvailable?.Invoke();

        /// <summary>
        /// This stub puts the item and recipe into ObjectDB at once, so ObjectDB.instance must
        /// already exist. Jotunn instead keeps the custom items and adds them whenever ObjectDB
        /// loads.
        /// </summary>
        public void AddItem(CustomItem customItem)
        {
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(customItem.Recipe.Recipe);
        }
    }

    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public bool InitialSynchronization { get; internal set; }
    }

    public class SynchronizationManager
    {
        public static SynchronizationManager Instance { get; } = new SynchronizationManager();

        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        private bool synchronized;

        // The host hands over the server's .cfg file: its values go on the plug-ins' admin-only
        // entries, then the event says whether this was the first synchronization.
        public void Synchronize(string serverConfigPath)
        {
            var server = new ConfigFile(serverConfigPath);
            foreach (var entry in Chainloader.Plugins.SelectMany(plugin => plugin.Config.Entries).Where(entry => entry.IsAdminOnly()))
            {
                var text = server.Read(entry.Section, entry.Key);
                if (text != null)
                    entry.SetSerializedValue(text);
            }
            OnConfigurationSynchronized?.Invoke(this, new ConfigurationSynchronizationEventArgs { InitialSynchronization = !synchronized });
            synchronized = true;
        }
    }
}
