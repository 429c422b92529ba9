// Stand-in for the game's own classes (not the game's code): the item directory, saving and loading,
// the shops, the tavern sailors, the storms and the wind, each with only the part the plug-in meets.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class SaveSlots
{
    public static int currentSlot;
}

public static class GameState
{
    public static bool playing;
    public static bool currentlyLoading;
}

public class PrefabsDirectory : MonoBehaviour
{
    public static PrefabsDirectory instance;

    public GameObject[] directory = new GameObject[0];
    public ShipItem[] shipItems;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        instance = this;
        PopulateShipItems();
    }

    void PopulateShipItems()
    {
        shipItems = new ShipItem[directory.Length];
        for (int i = 0; i < directory.Length; i++)
            shipItems[i] = directory[i] != null ? directory[i].GetComponent<ShipItem>() : null;
    }
}

public class SaveablePrefab : MonoBehaviour
{
    public int prefabIndex;

    public void RegisterToSave()
    {
        if (!SaveLoadManager.saved.Contains(this)) SaveLoadManager.saved.Add(this);
    }
}

public class SaveLoadManager : MonoBehaviour
{
    // The objects that go into the save.
    public static readonly List<SaveablePrefab> saved = new List<SaveablePrefab>();

    // Loading a save: the slot becomes current and, once its objects are back, play starts.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadGame(int slot)
    {
        GameState.currentlyLoading = true;
        SaveSlots.currentSlot = slot;
        GameState.playing = true;
        GameState.currentlyLoading = false;
    }
}

public class ShopItemSpawner : MonoBehaviour
{
    public GameObject itemPrefab;
    public bool availableAtNight = true;

    void Start()
    {
        GameObject copia = Instantiate(itemPrefab, transform.position, transform.rotation);
        copia.name = itemPrefab.name;
        ShipItem item = copia.GetComponent<ShipItem>();
        if (item != null) item.sold = false;
    }
}

public class ShipItemLight : ShipItem
{
    public bool usesOil = true;
}

public class TavernRumorsDude : MonoBehaviour
{
    public GameObject drinkButton;
    public string[] specialRumors = new string[0];
}

public class WanderingStorm : MonoBehaviour
{
    public bool active;
    public float radius = 400f;

    public float GetRadius() { return radius * transform.lossyScale.x; }
}

public class WanderingStormLightning : MonoBehaviour
{
    public AudioClip[] closeThunders;
    public AudioClip[] farThunders;
    // The strike's brightness and the time since it, which the plug-in reads and resets itself.
#pragma warning disable CS0414, CS0169
    [SerializeField] float lightIntensity = 4f;
    float lightTimer;
#pragma warning restore CS0414, CS0169
    AudioSource audio1;

    void Awake() { audio1 = GetComponent<AudioSource>(); }
}

public static class Wind
{
    public static Vector3 currentWind;
}
