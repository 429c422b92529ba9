/*
 * Smoke test of a full start through j.Arrancar(). The log must announce the item count and each
 * listed ready line, slot 20460 must hold a MjolnirItem, and no exception text may reach the log.
 */
using System.Linq;
using AdornosMod;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Awake_builds_the_keepsakes_and_the_trail_and_registers_them()
    {
        using var j = new Juego();
        j.Arrancar();
        Assert.Contains("Sailor's Keepsakes loaded with 57 items", j.Log);
        foreach (string hecho in new[] { "MJOLNIR: listo", "INCENSARIO: listo", "SOPORTE KATANA: listo", "SOPORTE CASCO: listo",
                 "INCENSARIO COLGANTE: listo", "INCENSARIO DE PARED: listo", "ESPADERO: listo", "SOPORTE LAMPARA: listo",
                 "GINCANA: 5 piedras runicas preparadas" })
            Assert.Contains(hecho, j.Log);
        Assert.IsType<MjolnirItem>(j.EnDirectorio(20460).GetComponent<ShipItem>());
        Assert.DoesNotContain("Exception", j.Log);
    }
}
