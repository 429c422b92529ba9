/*
 * Simulates tavern talks by switching the sailor's drinkButton on for one frame and off for the
 * next. With 100% chance the plug-in must append its "|"-separated rumours once. At 0% the list
 * must return to the sailor's own rumours, and with rumours disabled nothing is added.
 */
using UnityEngine;
using Xunit;

public class RumorTests
{
    [Fact]
    public void A_sailor_starting_a_talk_gets_our_rumours_by_chance_never_twice_and_none_when_off()
    {
        using var j = new Juego();
        var boton = new GameObject("drink button");
        boton.SetActive(false);
        var marinero = new GameObject("sailor").AddComponent<TavernRumorsDude>();
        marinero.drinkButton = boton;
        marinero.specialRumors = new[] { "own one", "own two" };
        j.Cargar();
        // Pieces are trimmed and the blank last piece is dropped, so this text yields exactly two
        // rumours.
        j.Ajuste<string>("Rumors", "Texts").Value = "Ours one | ours two |  ";
        var probabilidad = j.Ajuste<float>("Rumors", "Chance (%)");
        void Charla() { boton.SetActive(true); Engine.Frame(); boton.SetActive(false); Engine.Frame(); }

        probabilidad.Value = 100f;
        Charla();
        Assert.Equal(new[] { "own one", "own two", "Ours one", "ours two" }, marinero.specialRumors);
        // A second talk at 100% must not append the same rumours again.
        Charla();
        Assert.Equal(new[] { "own one", "own two", "Ours one", "ours two" }, marinero.specialRumors);

        probabilidad.Value = 0f;
        // At 0% the added rumours are taken back out, leaving the sailor's own two.
        Charla();
        Assert.Equal(new[] { "own one", "own two" }, marinero.specialRumors);

        probabilidad.Value = 100f;
        j.Ajuste<bool>("Rumors", "Enabled").Value = false;
        Charla();
        Assert.Equal(new[] { "own one", "own two" }, marinero.specialRumors);
    }
}
