// The host's part: loads the plug-in as BepInEx does, starts the game, joins a server with each
// .cfg file given as an argument, and prints what a player sees of the sword.
using System.Reflection;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;

// Acts as the host around the plug-in. It loads the Ashbringer assembly through Chainloader,
// creates the ObjectDB whose Awake builds the vanilla prefabs, and prints the sword once. It then
// treats each command-line argument as a server's .cfg, synchronizing with it and printing again,
// so each sync's effect shows in the output. PrintItem finds the sword by its shared name and
// reports its recipe, costs, damages and effects. It also sets the secondary attack's area-effect
// prefabs beside the vanilla blob_aoe for comparison.
Chainloader.LoadPlugin(Assembly.Load("Ashbringer"));
// Adding the component runs ObjectDB.Awake, which sets ObjectDB.instance, fills ZNetScene and
// raises OnVanillaItemsAvailable. It must come after LoadPlugin, so that any handler the plug-in
// attached in its Awake is already subscribed.
new GameObject("_GameMain").AddComponent<ObjectDB>();
PrintItem();
foreach (var serverConfig in args)
{
    Console.WriteLine($"Joining a server with {serverConfig}");
    SynchronizationManager.Instance.Synchronize(serverConfig);
    PrintItem();
}

static void PrintItem()
{
    // The match is on the display name, not the prefab name. With no match the count prints as 0
    // and the method stops before reading any recipe.
    var items = ObjectDB.instance.m_items.Where(item => item.GetComponent<ItemDrop>().m_itemData.m_shared.m_name == "Corrupted Ashbringer").ToList();
    Console.WriteLine($"In m_items: {items.Count}");
    if (items.Count == 0)
        return;
    var shared = items[0].GetComponent<ItemDrop>().m_itemData.m_shared;
    // The recipe is matched through its ItemDrop's GameObject. First throws if the sword was
    // registered without a recipe.
    var recipe = ObjectDB.instance.m_recipes.First(r => r.m_item.gameObject == items[0]);
    Console.WriteLine($"Item: {shared.m_name} (prefab {items[0].name})");
    Console.WriteLine($"Recipe: crafted at {recipe.m_craftingStation.gameObject.name}, repaired at {recipe.m_repairStation.gameObject.name}, " +
        $"station level {recipe.m_minStationLevel}, amount {recipe.m_amount}, enabled {recipe.m_enabled}");
    foreach (var requirement in recipe.m_resources)
        Console.WriteLine($"  Cost: {requirement.m_resItem.gameObject.name} {requirement.m_amount} (+{requirement.m_amountPerLevel} per level)");
    Console.WriteLine($"Damages: {Damages(shared.m_damages)}");
    Console.WriteLine($"Damages per level: {Damages(shared.m_damagesPerLevel)}");
    Console.WriteLine($"Tool tier: {shared.m_toolTier}, attack force: {shared.m_attackForce}, max quality: {shared.m_maxQuality}");
    Console.WriteLine($"Hit effects: {Effects(shared.m_hitEffect)}; block effects: {Effects(shared.m_blockEffect)}; " +
        $"trigger effects: {Effects(shared.m_triggerEffect)}; trail effects: {Effects(shared.m_trailStartEffect)}");
    Console.WriteLine($"Secondary attack hit: {Effects(shared.m_secondaryAttack.m_hitEffect)}; terrain hit: {Effects(shared.m_secondaryAttack.m_hitTerrainEffect)}");
    // The vanilla blob_aoe is appended so its Aoe flag and colour print next to those of the
    // attack's own prefabs. A material with no "_Color" set gives the default colour, all zeros.
    foreach (var aoe in shared.m_secondaryAttack.m_hitEffect.m_effectPrefabs.Select(effect => effect.m_prefab).Append(PrefabManager.Cache.GetPrefab<GameObject>("blob_aoe")))
        Console.WriteLine($"  {aoe.name}: hits characters {aoe.GetComponent<Aoe>().m_hitCharacters}, colour {aoe.GetComponentInChildren<Renderer>().sharedMaterial.GetColor("_Color")}");
}

// Lists every public field of DamageTypes by reflection. [2..] drops the two-character prefix, so
// an m_slash of 300 prints as "slash 300".
static string Damages(HitData.DamageTypes damages) =>
    string.Join(", ", typeof(HitData.DamageTypes).GetFields().Select(field => $"{field.Name[2..]} {field.GetValue(damages)}"));

static string Effects(EffectList effects) => string.Join(", ", effects.m_effectPrefabs.Select(effect => effect.m_prefab.name));
