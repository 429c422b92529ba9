/*
 * Follows the runestone trail. A stone appears as child "AdornosMod runestone n" of a named island
 * once the camera comes near. Reading it through RunaBoton or the spare key records the current
 * save slot in "Stone n found in saves", shows its riddle, plays thunder, and reveals the next
 * stone. After five stones the Mjolnir treasure waits at a fixed spot. Records are comma-separated
 * slot lists, so each save slot progresses on its own.
 */
using System.IO;
using System.Linq;
using AdornosMod;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class TrailTests
{
    /// <summary>
    /// Stone sites are island-local points, turned into world space with the island's
    /// TransformPoint.
    /// </summary>
    static readonly Vector3 Sitio1 = new Vector3(-62.83f, 1.21f, -12.8f), Sitio2 = new Vector3(49.28564f, 39.08909f, -20.81482f);
    const string Acertijo1 = "Not all you see is truly there. Climb the mountain that lies to the eye.";

    static GameObject Isla(string nombre, Vector3 sitio)
    {
        var g = new GameObject(nombre);
        g.transform.position = sitio;
        return g;
    }

    static Transform Piedra(GameObject isla, int n) { return isla.transform.Find("AdornosMod runestone " + n); }

    // The camera stands 5 m in front of a stone's middle, turned grados to the side of it.
    static void Mirar(Juego j, Transform piedra, float grados = 0f)
    {
        // The mesh collider's bounds centre is the target. A camera 5 m along +z with yaw 180
        // faces it head on, and grados turns it aside.
        Vector3 centro = piedra.GetComponentInChildren<MeshCollider>().bounds.center;
        j.camara.transform.position = centro + new Vector3(0f, 0f, 5f);
        j.camara.transform.rotation = Quaternion.Euler(0f, 180f + grados, 0f);
    }

    [Fact]
    public void Stone_one_shows_near_its_island_reading_it_records_the_slot_and_riddle_and_stone_two_shows()
    {
        using var j = new Juego();
        GameObject isla1 = Isla("island 21 M (Siren Song)", new Vector3(2000f, 0f, 0f));
        GameObject isla2 = Isla("island 41 (mirage mountain)", new Vector3(2100f, 0f, 0f));
        var rayo = new GameObject("storm lightning");
        var mezcla = new AudioMixerGroup();
        rayo.AddComponent<AudioSource>().outputAudioMixerGroup = mezcla;
        rayo.AddComponent<WanderingStormLightning>().closeThunders = new[] { AudioClip.Create("thunder", 1, 1, 44100, false) };
        // With the camera 5000 away, no stone appears even after 2.5 s.
        j.camara.transform.position = new Vector3(-5000f, 0f, 0f);
        j.Cargar();
        j.Segundos(2.5f);
        Assert.Null(Piedra(isla1, 1));

        // The camera stands 8 m off and 2 m above the site, and 2.1 s is enough for a proximity
        // check to place stone 1.
        j.camara.transform.position = isla1.transform.TransformPoint(Sitio1) + new Vector3(0f, 2f, 8f);
        j.Segundos(2.1f);
        Transform piedra1 = Piedra(isla1, 1);
        Assert.NotNull(piedra1);
        // Stone 2 stays hidden until stone 1 is read.
        Assert.Null(Piedra(isla2, 2));

        piedra1.GetComponentInChildren<RunaBoton>().OnActivate(j.puntero);
        // Reading records slot "0" and writes it to the file at once.
        Assert.Equal("0", j.Ajuste<string>("Runestone trail", "Stone 1 found in saves").Value);
        Assert.Contains("\nStone 1 found in saves = 0\n", File.ReadAllText(j.Archivo));
        TextMesh rotulo = piedra1.GetComponentInChildren<TextMesh>();
        string[] lineas = rotulo.text.Split('\n');
        // The riddle is wrapped into several lines of at most 34 characters, which rejoin with
        // spaces to the full text.
        Assert.True(lineas.Length > 1 && lineas.All(l => l.Length <= 34));
        Assert.Equal(Acertijo1, string.Join(" ", lineas));
        // The thunder speaker borrows the mixer group of the world's WanderingStormLightning
        // source.
        AudioSource altavoz = Juego.Vivos<AudioSource>().Single(a => a.name == "Mjolnir trueno");
        Assert.Single(altavoz.oneShots);
        Assert.Same(mezcla, altavoz.outputAudioMixerGroup);

        j.Segundos(2.1f);
        Assert.NotNull(Piedra(isla2, 2));
        piedra1.GetComponentInChildren<RunaBoton>().OnActivate(j.puntero);
        // Reading again in the same slot does not add a second "0".
        Assert.Equal("0", j.Ajuste<string>("Runestone trail", "Stone 1 found in saves").Value);

        // The riddle goes when the camera is 30 m away.
        j.camara.transform.position += new Vector3(0f, 0f, 40f);
        Engine.Frame();
        Assert.False(rotulo.gameObject.activeSelf);
    }

    [Fact]
    public void A_stone_read_in_another_save_slot_does_not_count_in_this_one()
    {
        using var j = new Juego();
        GameObject isla1 = Isla("island 21 M (Siren Song)", Vector3.zero);
        GameObject isla2 = Isla("island 41 (mirage mountain)", new Vector3(100f, 0f, 0f));
        j.Cargar();
        SaveSlots.currentSlot = 1;
        j.Segundos(2.1f);
        Piedra(isla1, 1).GetComponentInChildren<RunaBoton>().OnActivate(j.puntero);
        j.Segundos(2.1f);
        Assert.NotNull(Piedra(isla2, 2));

        SaveSlots.currentSlot = 2;
        j.Segundos(2.1f);
        // Stone 1 was read only in slot 1, so in slot 2 stone 2 is hidden again.
        Assert.Null(Piedra(isla2, 2));
        Piedra(isla1, 1).GetComponentInChildren<RunaBoton>().OnActivate(j.puntero);
        // Reading it in slot 2 appends to the list, giving "1,2".
        Assert.Equal("1,2", j.Ajuste<string>("Runestone trail", "Stone 1 found in saves").Value);
        j.Segundos(2.1f);
        Assert.NotNull(Piedra(isla2, 2));
    }

    [Fact]
    public void The_spare_key_reads_the_stone_in_the_ray_or_the_nearest_within_20_degrees()
    {
        using var j = new Juego();
        j.Ajustes("Runestone trail", "Activate key (spare)", "F10");
        GameObject isla1 = Isla("island 21 M (Siren Song)", Vector3.zero);
        GameObject isla2 = Isla("island 41 (mirage mountain)", new Vector3(300f, 0f, 0f));
        j.Cargar();
        j.Segundos(2.1f);
        var encontrada1 = j.Ajuste<string>("Runestone trail", "Stone 1 found in saves");

        // At 25 degrees off, the ray misses and the nearest stone lies beyond 20 degrees, so only
        // a miss is logged.
        Mirar(j, Piedra(isla1, 1), 25f);
        j.Pulsar(KeyCode.F10);
        Assert.Equal("", encontrada1.Value);
        Assert.Contains("GINCANA: clic cerca de la piedra 1 sin acertar (el rayo toca 'nada'", j.Log);

        // At 17 degrees the stone is within 20 degrees and is read.
        Mirar(j, Piedra(isla1, 1), 17f);
        j.Pulsar(KeyCode.F10);
        Assert.Equal("0", encontrada1.Value);

        j.Segundos(2.1f);
        Mirar(j, Piedra(isla2, 2));
        j.Pulsar(KeyCode.F10);
        Assert.Equal("0", j.Ajuste<string>("Runestone trail", "Stone 2 found in saves").Value);
    }

    [Fact]
    public void After_the_fifth_stone_the_Mjolnir_waits_once_taking_it_records_it_and_a_lost_one_goes_back()
    {
        using var j = new Juego();
        // All five stones are recorded for slot 0 before start, which unlocks the treasure.
        for (int n = 1; n <= 5; n++) j.Ajustes("Runestone trail", "Stone " + n + " found in saves", "0");
        GameObject isla = Isla("island 17 M (Mount Malefic)", new Vector3(500f, 0f, 500f));
        // The treasure spot is island-local. The camera waits 10 m off and 2 m above it.
        Vector3 sitio = isla.transform.TransformPoint(new Vector3(21.905f, 293.485f, 67.958f));
        j.camara.transform.position = sitio + new Vector3(0f, 2f, 10f);
        j.Arrancar();
        var encontrado = j.Ajuste<string>("Mjolnir", "Treasure found in saves");

        // A hammer of the player's lying at the spot keeps the hidden one away.
        MjolnirItem suyo = j.Nuevo<MjolnirItem>(20460, sitio + Vector3.right);
        j.Segundos(6f);
        Assert.Single(Juego.Vivos<MjolnirItem>());
        // With the player's hammer gone, the next 6 s place the treasure, which is sold,
        // kinematic, within 0.5 m above the spot and upside down relative to the island.
        Object.Destroy(suyo.gameObject);
        j.Segundos(6f);
        MjolnirItem tesoro = Juego.Vivos<MjolnirItem>().Single();
        Assert.True(tesoro.esTesoro && tesoro.sold);
        Assert.True(tesoro.GetItemRigidbody().isKinematic);
        Assert.Equal(sitio.x, tesoro.transform.position.x, 3);
        Assert.Equal(sitio.z, tesoro.transform.position.z, 3);
        Assert.InRange(tesoro.transform.position.y - sitio.y, 0f, 0.5f);
        Juego.Cerca(isla.transform.rotation * Quaternion.Euler(180f, 0f, 0f), tesoro.transform.rotation);
        // Another 6 s must not add a second treasure.
        j.Segundos(6f);
        Assert.Single(Juego.Vivos<MjolnirItem>());

        j.puntero.PickUpItem(tesoro);
        j.Segundos(0.2f);
        // Picking it up records slot "0" and lists its SaveablePrefab in SaveLoadManager.saved.
        Assert.Equal("0", encontrado.Value);
        Assert.Contains(tesoro.GetComponent<SaveablePrefab>(), SaveLoadManager.saved);
        j.puntero.DropItem();
        // Dropping it makes it non-kinematic, and the treasure is not spawned again afterwards.
        Assert.False(tesoro.GetItemRigidbody().isKinematic);
        j.Segundos(6f);
        Assert.Same(tesoro, Juego.Vivos<MjolnirItem>().Single());

        // Playing on without it (the save was left unsaved): after 20 s it goes back to its spot.
        GameState.playing = true;
        Object.Destroy(tesoro.gameObject);
        // With the game playing and the taken hammer destroyed, 30 s later the record is cleared
        // and a hammer stands at the spot again.
        j.Segundos(30f);
        Assert.Equal("", encontrado.Value);
        Assert.Equal(sitio.x, Juego.Vivos<MjolnirItem>().Single().transform.position.x, 3);
    }
}
