/*
 * Checks the plug-in's optional link to the HooksHangMore library. A start without the library
 * must log a notice and no exception. After the library is loaded, a second start registers
 * hanging offsets for the hangable items only, and the katana's offsets follow its two settings on
 * a katana already hanging from a hook. Both starts sit in one test in this order, since the first
 * assertion needs the library not yet loaded in the process and a loaded assembly stays loaded.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

public class HangingTests
{
    static readonly string[] Colgables = { "katana", "viking sword", "mjolnir", "round shield rings", "hanging incense burner", "arabic lantern" };
    static readonly string[] NoColgables = { "katana stand", "helmet stand", "lamp bracket", "lantern post", "sword rack", "pine bonsai", "incense burner", "viking helmet", "knight figurine", "nefertiti bust" };

    [Fact]
    public void With_HooksHangMore_the_offsets_are_registered_and_follow_the_settings_and_without_it_nothing_fails()
    {
        Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "HooksHangMore");
        using (var sin = new Juego())
        {
            sin.Arrancar();
            Assert.Contains("COLGAR: HooksHangMore no esta instalado; los adornos no se podran colgar", sin.Log);
            Assert.DoesNotContain("Exception", sin.Log);
        }

        // The host installs HooksHangMore and starts the game again.
        Assembly.Load("HooksHangMore");
        using var j = new Juego();
        j.Arrancar();
        Instalado(j);
    }

    /// <summary>
    /// Every use of HooksHangMore types is kept in this separate, never-inlined method, so the JIT
    /// needs the library only when it compiles this method, after Assembly.Load. Inlined into the
    /// test, those types could be resolved before the first start runs without the library.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void Instalado(Juego j)
    {
        var registro = HooksHangMore.HHM_Plugin.GetAttachedOffsets;
        foreach (string n in Colgables) Assert.True(registro.ContainsKey(n), n);
        foreach (string n in NoColgables) Assert.False(registro.ContainsKey(n), n);
        // These are the katana's offsets before its settings are changed.
        Assert.Equal(new Vector3(-0.03f, -0.06f, -0.14f), registro["katana"].PositionOffset);
        Assert.Equal(new Vector3(0f, 0f, -90f), registro["katana"].RotationOffset);

        // HooksHangMore hangs a katana from a hook; changing its hook position moves it at once.
        ShipItem gancho = j.EnMundo<ShipItem>(j.Prefab("hook", typeof(ShipItem)), new Vector3(2f, 3f, 1f));
        // Turning the hook 60° makes the final position and rotation checks depend on the hook's
        // rotation, not only on its position.
        gancho.itemRigidbodyC.transform.rotation = Quaternion.Euler(0f, 60f, 0f);
        AdornosMod.AdornoItem katana = j.Nuevo<AdornosMod.AdornoItem>(23534, new Vector3(2f, 2.8f, 1f));
        var colgada = katana.gameObject.AddComponent<HooksHangMore.AttachableItem>();
        colgada.Holder = gancho;
        j.Segundos(1f);
        Vector3 p = new Vector3(0.1f, -0.2f, 0.3f), g = new Vector3(0f, 30f, -90f);
        j.Ajuste<Vector3>("Katana", "Hook position").Value = p;
        j.Ajuste<Vector3>("Katana", "Hook rotation").Value = g;
        j.Segundos(1f);
        // The new values reach both the shared registry and the katana that is already attached.
        Assert.Equal(p, registro["katana"].PositionOffset);
        Assert.Equal(g, registro["katana"].RotationOffset);
        Assert.Equal(p, colgada.PositionOffset);
        Transform apoyo = gancho.itemRigidbodyC.transform;
        // The expected pose is the offset taken in the hook's own space: the position goes through
        // TransformPoint and the rotation is composed after the hook's rotation.
        Juego.Cerca(apoyo.TransformPoint(p), katana.itemRigidbodyC.transform.position);
        Juego.Cerca(apoyo.rotation * Quaternion.Euler(g), katana.itemRigidbodyC.transform.rotation);
    }
}
