/*
 * Checks the incense burners through key presses, direct calls and elapsed frames. The light key
 * toggles a sold burner the camera looks at, and it passes through triggers but not solid
 * colliders. A key named in the settings file replaces R. The alternate use lights a burner once
 * per frame but not while it is held, and the burner goes out after the set burn time. The prompt
 * offers use only for a sold burner, and an attached hanging burner is turned upright about its
 * hook tip.
 */
using AdornosMod;
using UnityEngine;
using Xunit;

public class IncenseTests
{
    // The camera stands dist m from the item's box, looking straight at it.
    static void Mirar(Juego j, Component item, float dist = 2f)
    {
        Vector3 centro = item.GetComponent<BoxCollider>().bounds.center;
        // The identity rotation looks along +z, so a camera placed dist m back along -z from the
        // box centre looks straight at the box.
        j.camara.transform.position = centro - Vector3.forward * dist;
        j.camara.transform.rotation = Quaternion.identity;
    }

    [Fact]
    public void The_light_key_lights_and_puts_out_the_sold_burner_looked_at_but_not_through_a_wall()
    {
        using var j = new Juego();
        j.Arrancar();
        IncensoItem quemador = j.Nuevo<IncensoItem>(23533, new Vector3(0f, 1f, 0f));
        Mirar(j, quemador);
        j.Pulsar(KeyCode.R);
        Assert.True(quemador.Encendido);
        // Lighting adds a smoke child to the burner.
        Assert.NotNull(quemador.transform.Find("humo de incienso"));
        j.Pulsar(KeyCode.R);
        Assert.False(quemador.Encendido);

        // A trigger between does not stop the key; a wall does.
        var volumen = new GameObject("trigger").AddComponent<BoxCollider>();
        volumen.isTrigger = true;
        // Centre minus Vector3.forward puts the volume 1 m in front of the burner, halfway to the
        // camera 2 m away and on the line of sight.
        volumen.transform.position = quemador.GetComponent<BoxCollider>().bounds.center - Vector3.forward;
        j.Pulsar(KeyCode.R);
        Assert.True(quemador.Encendido);
        // Made solid, the same box stops the key, so the burner stays lit instead of going out.
        volumen.isTrigger = false;
        j.Pulsar(KeyCode.R);
        Assert.True(quemador.Encendido);

        // A burner that is not sold ignores the key even when the camera looks straight at it.
        IncensoItem sinVender = j.Nuevo<IncensoItem>(23533, new Vector3(10f, 1f, 0f), vendido: false);
        Mirar(j, sinVender);
        j.Pulsar(KeyCode.R);
        Assert.False(sinVender.Encendido);
    }

    [Fact]
    public void A_light_key_chosen_in_the_settings_file_replaces_the_default()
    {
        using var j = new Juego();
        // The file is written before Arrancar so the plug-in reads L on its first start, and R
        // then does nothing.
        j.Ajustes("Incense burner", "Light key", "L");
        j.Arrancar();
        IncensoItem quemador = j.Nuevo<IncensoItem>(23533, new Vector3(0f, 1f, 0f));
        Mirar(j, quemador);
        j.Pulsar(KeyCode.R);
        Assert.False(quemador.Encendido);
        j.Pulsar(KeyCode.L);
        Assert.True(quemador.Encendido);
    }

    [Fact]
    public void The_alternate_use_lights_it_once_a_frame_not_in_hand_and_it_burns_out()
    {
        using var j = new Juego();
        // A burn time of 0.05 minutes is 3 s, so the burner is still lit after 2.5 s and out by
        // 3.5 s.
        j.Ajustes("Incense burner", "Burn minutes", "0.05");
        j.Arrancar();
        IncensoItem quemador = j.Nuevo<IncensoItem>(23533, new Vector3(0f, 1f, 0f));
        quemador.OnAltActivate();
        // Two calls with no frame between light the burner once rather than lighting it and
        // putting it out.
        quemador.OnAltActivate();
        Assert.True(quemador.Encendido);
        j.Segundos(2.5f);
        Assert.True(quemador.Encendido);
        j.Segundos(1f);
        Assert.False(quemador.Encendido);

        j.puntero.PickUpItem(quemador);
        // In the hand the alternate use does nothing, so the burned-out burner stays unlit.
        quemador.OnAltActivate();
        Assert.False(quemador.Encendido);
    }

    [Fact]
    public void A_sold_burner_prompts_pick_up_and_use_with_both_icons()
    {
        using var j = new Juego();
        j.Arrancar();
        TextMesh texto = j.mirada.GetComponentInChildren<TextMesh>();
        GameObject izq = j.mirada.transform.Find("left icon").gameObject, der = j.mirada.transform.Find("right icon").gameObject;

        j.mirada.ShowLookText(j.Nuevo<IncensoItem>(23533, Vector3.zero));
        // "use" and the right icon show only for a sold burner, while "pick up" shows for both.
        Assert.Equal("pick up\nuse", texto.text);
        Assert.True(izq.activeSelf && der.activeSelf);

        j.mirada.ShowLookText(j.Nuevo<IncensoItem>(23533, Vector3.zero, vendido: false));
        Assert.Equal("pick up", texto.text);
        Assert.False(der.activeSelf);
    }

    [Fact]
    public void A_tilted_hanging_burner_is_made_upright_about_its_hook_tip_while_attached()
    {
        using var j = new Juego();
        j.Arrancar();
        IncensoItem colgante = j.Nuevo<IncensoItem>(23542, new Vector3(0f, 2f, 0f));
        Transform t = colgante.itemRigidbodyC.transform;
        Quaternion torcido = Quaternion.Euler(30f, 40f, 10f);
        t.rotation = torcido;
        // puntaGancho is local to the rigidbody copy, so it is scaled by that copy's lossy scale
        // and rotated before being added to its position.
        Vector3 Punta() { return t.position + t.rotation * Vector3.Scale(colgante.puntaGancho, t.lossyScale); }
        Vector3 punta = Punta();
        // A frame while the burner is not attached leaves the tilt, so uprighting depends on being
        // attached.
        Engine.Frame();
        Juego.Cerca(torcido, t.rotation);

        // Once attached, the next frame sets the burner's up to world up while its hook tip stays
        // at the same world point, so it turns about the tip. The item then takes its rigidbody
        // copy's rotation.
        colgante.itemRigidbodyC.SetAttached(true);
        Engine.Frame();
        Juego.Cerca(Vector3.up, t.up);
        Juego.Cerca(punta, Punta());
        Juego.Cerca(t.rotation, colgante.transform.rotation);
    }
}
