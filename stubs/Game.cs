// Stand-in for the game's own assembly: a plain replacement holding the types and fields that the
// plug-in and Jotunn's stand-in use, and a start that creates only the vanilla prefabs that the
// plug-in names.
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    // The game's start: the vanilla prefabs, then Jotunn says that the items are available.
    private void Awake()
    {
        instance = this;
        // Here ObjectDB creates ZNetScene holding only the named prefabs. In the game, ZNetScene
        // is its own component and holds all the networked prefabs.
        ZNetScene.instance = new ZNetScene();
        var prefabs = ZNetScene.instance.m_prefabs;
        foreach (var name in new[] { "vfx_HitSparks", "sfx_sword_hit", "fx_hit_camshake", "sfx_metal_blocked", "vfx_blocked", "sfx_sword_swing", "fx_block_camshake" })
            prefabs.Add(new GameObject(name));
        var blob = new GameObject("blob_aoe");
        blob.AddComponent<Aoe>();
        var visual = new GameObject("visual");
        visual.AddComponent<Renderer>().sharedMaterial = new Material("slime_green");
        blob.children.Add(visual);
        prefabs.Add(blob);
        var station = new GameObject("piece_artisanstation");
        station.AddComponent<CraftingStation>();
        prefabs.Add(station);
        foreach (var name in new[] { "Obsidian", "Iron", "Guck", "Ooze" })
        {
            var item = new GameObject(name);
            item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = name;
            prefabs.Add(item);
            m_items.Add(item);
        }
        // The game itself makes no call into Jotunn. Jotunn raises this event from its own hook on
        // ObjectDB.
        ItemManager.InvokeOnVanillaItemsAvailable();
    }
}

public class ZNetScene
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
            public int m_maxQuality = 1;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public int m_toolTier;
            public float m_attackForce;
            public Attack m_secondaryAttack = new Attack();
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_blockEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
            public EffectList m_trailStartEffect = new EffectList();
        }
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }
}

public class Attack
{
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_hitTerrainEffect = new EffectList();
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public bool m_attach;
    }
}

public class Aoe : MonoBehaviour
{
    public bool m_hitCharacters = true;
}

public class CraftingStation : MonoBehaviour { }

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}
