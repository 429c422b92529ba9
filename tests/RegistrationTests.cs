/*
 * Checks how the keepsakes get into the game's PrefabsDirectory in several cases: before the
 * directory's Start or after it, again after the directory array is replaced, around a slot
 * already held by a foreign item, from the game's candle lantern, into an island shop, and into
 * old slot numbers when a save loads. EnSusHuecos is the shared check. It asserts that each tested
 * slot holds the expected ShipItem subclass, that the prefab's own prefabIndex matches its slot,
 * and that shipItems holds the same component.
 */
using System.Linq;
using AdornosMod;
using UnityEngine;
using Xunit;

public class RegistrationTests
{
    /// <summary>
    /// Reads directory and shipItems straight by index. The on-time and late registration tests
    /// both use it, so both paths must leave the same result.
    /// </summary>
    static void EnSusHuecos(PrefabsDirectory dir)
    {
        Assert.IsType<MjolnirItem>(dir.directory[20460].GetComponent<ShipItem>());
        Assert.IsType<IncensoItem>(dir.directory[23533].GetComponent<ShipItem>());
        Assert.IsType<IncensoItem>(dir.directory[23542].GetComponent<ShipItem>());
        Assert.IsType<EspaderoItem>(dir.directory[23544].GetComponent<ShipItem>());
        Assert.IsType<SoporteLamparaItem>(dir.directory[23545].GetComponent<ShipItem>());
        Assert.IsType<SoporteLamparaItem>(dir.directory[23550].GetComponent<ShipItem>());
        Assert.IsType<SoporteItem>(dir.directory[23535].GetComponent<ShipItem>());
        Assert.IsType<AdornoItem>(dir.directory[20461].GetComponent<ShipItem>());
        // For each slot, the prefab's SaveablePrefab index must equal the slot number, and
        // shipItems must hold the very component found on the directory's prefab.
        foreach (int i in new[] { 20460, 20461, 23533, 23534, 23544, 23553 })
        {
            Assert.Equal(i, dir.directory[i].GetComponent<SaveablePrefab>().prefabIndex);
            Assert.Same(dir.directory[i].GetComponent<ShipItem>(), dir.shipItems[i]);
        }
        // Spot-checks the stats on slot 20461, including girarEnMano, which is reachable only
        // through the AdornoItem cast.
        ShipItem casco = dir.shipItems[20461];
        Assert.Equal(350, casco.value);
        Assert.Equal(2f, casco.mass);
        Assert.False(casco.big);
        Assert.True(((AdornoItem)casco).girarEnMano);
        Assert.Equal(1f, dir.shipItems[20462].holdDistance);
        Assert.True(dir.shipItems[23545].allowPlacingItems);
    }

    [Fact]
    public void On_time_the_directory_Start_gets_every_keepsake_with_its_kind_and_slot()
    {
        using var j = new Juego();
        j.Directorio(100);
        // Cargar runs before the first frame, so the directory's Start has not run yet, and the
        // log must report the "a tiempo" path.
        j.Cargar();
        Engine.Frame();
        Assert.Contains("metidos en la lista de objetos del juego (a tiempo)", j.Log);
        EnSusHuecos(j.directorio);
    }

    [Fact]
    public void Late_registration_fills_an_existing_directory_and_a_lost_slot_is_filled_again()
    {
        using var j = new Juego();
        j.Directorio(100);
        // A frame runs before Cargar, so the directory has already started and the plug-in must
        // fill it on the "tarde" path.
        Engine.Frame();
        j.Cargar();
        Assert.Contains("metidos en la lista de objetos del juego (tarde)", j.Log);
        EnSusHuecos(j.directorio);

        // The game builds its directory anew; the plug-in's registration puts the keepsakes back.
        j.directorio.directory = new GameObject[100];
        // The new array empties every slot. After 3.5 s of game time the keepsakes are back, so
        // registration repeats on a period shorter than that.
        j.Segundos(3.5f);
        EnSusHuecos(j.directorio);
    }

    [Fact]
    public void A_slot_held_by_another_item_is_refused_and_the_rest_register()
    {
        using var j = new Juego();
        GameObject ajeno = j.Prefab("other mod's item", typeof(ShipItem));
        // The directory has 23540 slots, and the foreign prefab sits in 23534 before start. The
        // plug-in must leave it there, log the refusal with the holder's name, and still register
        // other items such as 23548.
        j.Directorio(23540, (23534, ajeno));
        j.Arrancar();
        Assert.Contains("item slot 23534 is already used by another mod (other mod's item); 'katana' is NOT registered", j.Log);
        Assert.Same(ajeno, j.EnDirectorio(23534));
        Assert.Equal("sheathed katana", j.EnDirectorio(23548).name);
    }

    [Fact]
    public void The_arabic_lantern_is_made_from_the_games_candle_lantern()
    {
        using var j = new Juego();
        // There are two candidate lanterns. The arabic lantern ends up with usesOil false and a
        // "Cube" child, so it must be cloned from the candle one in slot 11, not from the oil one.
        GameObject aceite = j.Prefab("lantern A (oil)", typeof(ShipItemLight));
        GameObject velas = j.Prefab("lantern A", typeof(ShipItemLight), typeof(SaveablePrefab));
        velas.GetComponent<ShipItemLight>().usesOil = false;
        var llama = new GameObject("Cube");
        llama.transform.SetParent(velas.transform, false);
        llama.AddComponent<MeshRenderer>();
        j.Directorio(50, (10, aceite), (11, velas));
        j.Arrancar();

        GameObject farol = j.EnDirectorio(23553);
        ShipItemLight luz = farol.GetComponent<ShipItemLight>();
        Assert.NotNull(luz);
        Assert.False(luz.usesOil);
        Assert.Equal("arabic lantern", farol.name);
        Assert.Equal("farol_arabe.malla", farol.GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal(300, luz.value);
        Assert.Equal(23553, farol.GetComponent<SaveablePrefab>().prefabIndex);
        Transform cubo = farol.transform.Find("Cube");
        // The cloned flame child is lowered by 0.34 and its renderer is disabled, while slot 11
        // keeps the game's own lantern untouched.
        Assert.Equal(new Vector3(0f, -0.34f, 0f), cubo.localPosition);
        Assert.False(cubo.GetComponent<MeshRenderer>().enabled);
        Assert.Same(velas, j.EnDirectorio(11));
    }

    [Fact]
    public void With_the_hook_on_sale_the_games_lamp_hook_is_sold_before_a_name_match()
    {
        using var j = new Juego();
        // With "Sell hook" on, a name-only match sits in slot 5 and a ShipItemLampHook sits in
        // slot 9. The typed hook must win, as the log's "posicion 9" shows.
        j.Ajustes("Hook", "Sell hook", "true");
        GameObject porNombre = j.Prefab("rope hook", typeof(ShipItem));
        GameObject gancho = j.Prefab("lamp hook", typeof(ShipItemLampHook));
        j.Directorio(50, (5, porNombre), (9, gancho));
        GameObject isla = j.Isla("island 17 M (Mount Malefic)", "island 17 M (mount malefic) scenery", new Vector3(100f, 0f, 0f));
        j.Arrancar();
        Assert.Contains("GANCHO: a la venta 'lamp hook' (posicion 9)", j.Log);
        // The spawner added to the island must reference the game's prefab itself as its
        // itemPrefab.
        Assert.Same(gancho, isla.transform.Find("adorno spawner Gancho").GetComponent<ShopItemSpawner>().itemPrefab);
    }

    [Fact]
    public void Loading_a_save_fills_the_free_old_slots_and_leaves_taken_ones()
    {
        using var j = new Juego();
        j.Arrancar();
        GameObject ajeno = j.Prefab("other item", typeof(ShipItem));
        // An old slot sits 3000 below the current one, so 23531 maps to 20531. Filling that old
        // slot first checks that a taken slot is left alone on loading.
        j.directorio.directory[23531 - 3000] = ajeno;
        new GameObject("save manager").AddComponent<SaveLoadManager>().LoadGame(1);
        // After LoadGame the old slot holds the same prefab as the new one, and shipItems is
        // filled for the old index as well.
        Assert.Same(j.EnDirectorio(23530), j.EnDirectorio(20530));
        Assert.Same(j.EnDirectorio(23530).GetComponent<ShipItem>(), j.directorio.shipItems[20530]);
        Assert.Same(j.EnDirectorio(23550), j.EnDirectorio(20550));
        Assert.Same(ajeno, j.EnDirectorio(20531));
        Assert.Null(j.EnDirectorio(20551));
        // The log reports how many items got old slots kept.
        Assert.Contains("old 1.0.0 item slots kept for 20 items", j.Log);
    }
}
