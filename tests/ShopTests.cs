/*
 * Checks the island shops. Spawners named "adorno spawner ..." and display tables become children
 * of an island's scenery root and are stocked with unsold copies, both on registration and on
 * scene load. A shop tick every half second puts moved tables back, follows edited shop positions
 * and pushes edited weights. Hijos counts children by exact name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests
{
    const string Fuerte = "island 15 M (Fort) scenery", Malefic = "island 17 M (mount malefic) scenery";

    static int Hijos(GameObject raiz, string nombre)
    {
        int n = 0;
        for (int i = 0; i < raiz.transform.childCount; i++) if (raiz.transform.GetChild(i).name == nombre) n++;
        return n;
    }

    /// <summary>
    /// Single throws on zero or several matches, so every use also asserts that exactly one unsold
    /// copy exists.
    /// </summary>
    static ShipItem ALaVenta(string nombre) { return Juego.Vivos<ShipItem>().Single(s => s.name == nombre && !s.sold); }

    [Fact]
    public void Registration_sells_each_islands_keepsakes_once_at_their_places_with_the_table_but_not_the_Mjolnir()
    {
        using var j = new Juego();
        // Both scenes load before registration, so the scene load and the registration both stock them.
        GameObject fuerte = j.Isla("island 15 M (Fort)", Fuerte, new Vector3(1000f, 0f, 500f), 30f);
        GameObject malefic = j.Isla("island 17 M (Mount Malefic)", Malefic, new Vector3(-2000f, 0f, 0f));
        j.Arrancar();

        // Both the scene load and registration stock this island, yet there is one spawner and one
        // table, so stocking must not duplicate.
        Assert.Equal(1, Hijos(fuerte, "adorno spawner Zweihander"));
        Assert.Equal(1, Hijos(fuerte, "adornos mesa expositor 1"));
        Assert.Equal(new Vector3(-163.32f, 2.24f, 40.44f), fuerte.transform.Find("adornos mesa expositor 1").localPosition);
        ShipItem zw = ALaVenta("zweihander");
        // Shop places are island-local. The expected rotation is the island's rotation times
        // Euler(90, 90, 0), and positions go through TransformPoint.
        Quaternion giro = fuerte.transform.rotation * Quaternion.Euler(90f, 90f, 0f);
        // The placeholder box reaches 0.1 below its pivot, so it is raised 0.1 plus 2 cm.
        Juego.Cerca(fuerte.transform.TransformPoint(new Vector3(-162.9f, 3.05f, 40.49f)) + Vector3.up * 0.12f, zw.transform.position);
        Juego.Cerca(giro, zw.transform.rotation);

        Assert.Equal(1, Hijos(malefic, "adorno spawner Casco"));
        // Twelve round-shield spawners are expected, not counting names that contain "cometa".
        Assert.Equal(12, Enumerable.Range(0, malefic.transform.childCount)
            .Count(i => malefic.transform.GetChild(i).name.StartsWith("adorno spawner escudo ") && !malefic.transform.GetChild(i).name.Contains("cometa")));
        Quaternion fila = malefic.transform.rotation * Quaternion.Euler(1f, 10f, 0f);
        // The shields stand in a row turned Euler(1, 10, 0) against the island, and the step from
        // "rings" to "cross" is 0.95 m along that row's right axis.
        Juego.Cerca(fila * Vector3.right * 0.95f, ALaVenta("round shield cross").transform.position - ALaVenta("round shield rings").transform.position);
        // The Mjolnir is never stocked, neither as a spawner nor as any live copy.
        Assert.Equal(0, Hijos(malefic, "adorno spawner Mjolnir"));
        Assert.DoesNotContain(Juego.Vivos<ShipItem>(), s => s.name == "mjolnir");
    }

    [Fact]
    public void A_scene_and_root_island_gets_its_keepsakes_under_that_scenes_root_when_it_loads()
    {
        using var j = new Juego();
        j.Arrancar();
        // Both islands use a root named just "scenery", yet only the cave gets a spawner, so the
        // island's scene name decides it. The log joins island and root with "|".
        GameObject otra = j.Isla("island 40 (elsewhere)", "scenery", new Vector3(0f, 0f, 3000f));
        GameObject cueva = j.Isla("island 33 M (cave)", "scenery", new Vector3(0f, 0f, -3000f));
        j.Segundos(0.3f);
        Assert.Equal(1, Hijos(cueva, "adorno spawner Soporte lampara"));
        Assert.Equal(0, otra.transform.childCount);
        Assert.Contains("TIENDA: cargada la escena 'island 33 M (cave)' con la isla island 33 M (cave)|scenery", j.Log);
    }

    [Fact]
    public void The_shop_tick_puts_tables_stalls_and_their_unsold_copies_in_place_and_pushes_weights()
    {
        using var j = new Juego();
        GameObject fuerte = j.Isla("island 15 M (Fort)", Fuerte, new Vector3(1000f, 0f, 500f), 30f);
        j.Arrancar();
        ShipItem zw = ALaVenta("zweihander");
        Transform mesa = fuerte.transform.Find("adornos mesa expositor 1");
        // The table is pushed 5 m off. One second later the tick must have restored its configured
        // local position.
        mesa.localPosition += new Vector3(5f, 0f, 0f);
        Vector3 nuevo = new Vector3(-160f, 3.05f, 42f);
        j.Ajuste<Vector3>("Zweihander", "Shop position").Value = nuevo;
        j.Ajuste<float>("Zweihander", "Weight").Value = 9f;

        // The shop cycle runs every half second, without HooksHangMore too.
        j.Segundos(1f);
        Assert.Equal(new Vector3(-163.32f, 2.24f, 40.44f), mesa.localPosition);
        Vector3 sitio = fuerte.transform.TransformPoint(nuevo) + Vector3.up * 0.12f;
        // The spawner and the unsold copy both follow the edited island-local position, raised by
        // the same 0.12 as at registration.
        Juego.Cerca(sitio, fuerte.transform.Find("adorno spawner Zweihander").position);
        Juego.Cerca(sitio, zw.transform.position);
        Assert.Equal(9f, zw.mass);
        Assert.Equal(9f, zw.GetItemRigidbody().mass);
        // The new weight reaches the copy, its rigidbody and the prefab in slot 23536, so later
        // copies get it too.
        Assert.Equal(9f, j.EnDirectorio(23536).GetComponent<ShipItem>().mass);
    }
}
