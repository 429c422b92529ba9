/*
 * Exercises MjolnirItem's storm call. The hammer is held by the pointer and bought. Holding
 * alt-use for about 1.5 s raises it, finds the nearest WanderingStorm, moves it upwind of the
 * camera with a lightning strike and one thunder one-shot, and starts a cooldown. Dropping the
 * hammer restores its hold pose. Tormenta builds a storm with an inactive lightning child carrying
 * a light, particles, an audio source and close-thunder clips.
 */
using System.Linq;
using AdornosMod;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class StormTests
{
    static WanderingStorm Tormenta(Vector3 sitio, AudioMixerGroup mezcla)
    {
        var t = new GameObject("storm").AddComponent<WanderingStorm>();
        t.transform.position = sitio;
        var rayo = new GameObject("lightning");
        rayo.transform.SetParent(t.transform, false);
        rayo.AddComponent<Light>().enabled = false;
        rayo.AddComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        rayo.AddComponent<AudioSource>().outputAudioMixerGroup = mezcla;
        rayo.AddComponent<WanderingStormLightning>().closeThunders = new[] { AudioClip.Create("close thunder", 1, 1, 44100, false) };
        // The lightning child starts inactive, so the test can see that the call activates it.
        rayo.SetActive(false);
        return t;
    }

    [Fact]
    public void Holding_up_the_bought_Mjolnir_calls_the_nearest_storm_upwind_with_lightning_and_thunder_then_rests()
    {
        using var j = new Juego();
        j.Ajustes("Mjolnir", "Hammer fixing", "floor");
        j.Arrancar();
        Vector3 yo = new Vector3(100f, 5f, 0f);
        j.camara.transform.position = yo;
        Wind.currentWind = new Vector3(0f, 0f, 8f);
        MjolnirItem martillo = j.Nuevo<MjolnirItem>(20460, yo + Vector3.forward);
        j.puntero.PickUpItem(martillo);
        martillo.OnBuy();
        // Levantar calls OnAltHeld once per 0.1 s frame, so 1.5 s means 15 calls. Soltar runs one
        // frame without it, which ends the hold.
        void Levantar(float s) { for (int i = 0; i < Mathf.RoundToInt(s / 0.1f); i++) { martillo.OnAltHeld(); Engine.Frame(0.1f); } }
        void Soltar() { Engine.Frame(0.1f); }

        // The press that bought it raises nothing.
        Assert.True(martillo.big);
        // Holding right after the buying press leaves holdDistance at 1.5 and big true.
        Levantar(2f);
        Assert.Equal(1.5f, martillo.holdDistance);
        Soltar();

        // With no storm in the world nothing moves, and no rest starts.
        Levantar(1.5f);
        // A hold of 1.5 s lowers holdDistance into 0.75 to 1 and lifts holdHeight into 0.3 to
        // 0.55, even when no storm exists.
        Assert.InRange(martillo.holdDistance, 0.75f, 1f);
        Assert.InRange(martillo.holdHeight, 0.3f, 0.55f);
        Assert.False(martillo.big);
        Assert.Contains("Mjolnir: no hay tormentas en el mundo", j.Log);
        Soltar();

        var mezcla = new AudioMixerGroup();
        WanderingStorm cerca = Tormenta(new Vector3(5000f, 40f, 5000f), mezcla), lejos = Tormenta(new Vector3(9000f, 40f, 9000f), mezcla);
        Levantar(1.5f);
        // Upwind at its radius (400) plus "Storm distance" (1500), at its own height.
        Juego.Cerca(new Vector3(100f, 40f, -1900f), cerca.transform.position);
        Assert.True(cerca.active);
        Assert.Equal(new Vector3(9000f, 40f, 9000f), lejos.transform.position);
        Light luz = cerca.GetComponentInChildren<Light>();
        Assert.True(luz.enabled && luz.gameObject.activeSelf);
        Assert.Equal(4f, luz.intensity);
        Assert.Equal(600f, luz.range);
        Vector3 golpe = luz.transform.position - yo;
        // The strike lands 250 above the camera and 120 to 200 away horizontally.
        Assert.Equal(250f, golpe.y, 3);
        Assert.InRange(new Vector2(golpe.x, golpe.z).magnitude, 120f, 200f);
        Assert.True(luz.GetComponent<ParticleSystem>().isEmitting);
        AudioSource altavoz = Juego.Vivos<AudioSource>().Single(a => a.name == "Mjolnir trueno");
        Assert.Single(altavoz.oneShots);
        // The thunder speaker routes through the storm lightning's mixer group.
        Assert.Same(mezcla, altavoz.outputAudioMixerGroup);
        Soltar();

        // A second call within "Storm cooldown (minutes)" moves nothing.
        cerca.transform.position = new Vector3(3000f, 40f, 3000f);
        Levantar(1.5f);
        // The storm moved to 3000, 3000 stays there, and the log reports the 10-minute rest.
        Assert.Equal(new Vector3(3000f, 40f, 3000f), cerca.transform.position);
        Assert.Contains("Mjolnir: Thor aun descansa (10 min)", j.Log);

        j.puntero.DropItem();
        Engine.Frame(0.1f);
        // Dropping the hammer puts back holdDistance 1.5 and big.
        Assert.Equal(1.5f, martillo.holdDistance);
        Assert.True(martillo.big);
    }
}
