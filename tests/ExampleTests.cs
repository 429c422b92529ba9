/*
 * Runs the example program in a fresh engine with no player, then checks its log and world. It
 * checks the keepsake count, that each item got its own directory slot matching its saveable
 * index, the four shop entries at the example's root, and the unsold viking helmet with its
 * spawner under that root.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ExampleTests
{
    [Fact]
    public void The_example_loads_every_keepsake_into_its_slot_and_sells_Mount_Malefics()
    {
        using var j = new Juego(jugador: false);
        Program.Main();
        // 8 built in code, 19 read from .malla data and 30 shields (the plain kites reuse the Kite images).
        Assert.Contains("Sailor's Keepsakes loaded with 57 items", j.Log);
        // Slot numbers are read back from the log, so 57 distinct values means no two items shared
        // a slot.
        var huecos = Regex.Matches(j.Log, @"\(posicion (\d+)\)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
        Assert.Equal(57, huecos.Distinct().Count());
        foreach (int i in huecos)
            Assert.Equal(i, PrefabsDirectory.instance.directory[i].GetComponent<SaveablePrefab>().prefabIndex);
        foreach (string a in new[] { "Casco", "Espada", "escudo rings", "escudo cometa ring" })
            Assert.Contains("TIENDA: " + a + " a la venta en " + Program.Raiz, j.Log);
        GameObject raiz = GameObject.Find(Program.Raiz);
        Assert.Contains(Juego.Vivos<ShipItem>(), s => s.name == "viking helmet" && !s.sold);
        Assert.NotNull(raiz.transform.Find("adorno spawner Casco"));
    }
}
