/*
 * Drives the plug-in's holders the way a player does, through the pointer's pick-up and drop,
 * clicks, key presses and elapsed frames. The tests cover the katana stand, the sword rack, the
 * lantern post's adjustable height, the lamp bracket, the look prompt with an item in hand, and an
 * item's pose in the hand. Each test starts a fresh game, copies items from the directory by
 * index, and compares world poses with points in the holder's local space within Juego.Cerca's
 * margins.
 */
using AdornosMod;
using UnityEngine;
using Xunit;

public class HolderTests
{
    static GameObject Lampara(Juego j) { return j.Prefab("oil lamp", typeof(ShipItem), typeof(HangableItem)); }

    // What the game does on a click with an item in hand: a target that takes items placed on it, or
    // one the held item allows, is given the item, and if it takes it the item leaves the hand.
    static bool Clic(Juego j, ShipItem enMano, ShipItem objetivo)
    {
        j.puntero.PickUpItem(enMano);
        // Because of the &&, OnItemClick runs only when the target or the held item allows the
        // click, so a refused item never reaches the holder.
        bool toma = (objetivo.allowPlacingItems || enMano.AllowOnItemClick(objetivo)) && objetivo.OnItemClick(enMano);
        j.puntero.DropItem();
        // At the default 0.1 s step, 0.2 s is two frames, and they run before the caller reads any
        // pose.
        j.Segundos(0.2f);
        return toma;
    }

    [Fact]
    public void A_katana_clicked_onto_its_stand_is_held_at_its_pose_and_follows_it_until_taken()
    {
        using var j = new Juego();
        j.Arrancar();
        SoporteItem soporte = j.Nuevo<SoporteItem>(23535, new Vector3(0f, 0f, 5f));
        AdornoItem katana = j.Nuevo<AdornoItem>(23534, new Vector3(3f, 0f, 0f));
        // Index 23538 is refused by the katana stand, so the click returns false and the stand
        // stays empty.
        Assert.False(Clic(j, j.Nuevo<AdornoItem>(23538, new Vector3(6f, 0f, 0f)), soporte));
        // A downward velocity is set first, so the test can show that placing the katana stops it.
        katana.GetItemRigidbody().velocity = new Vector3(0f, -3f, 0f);
        Assert.True(Clic(j, katana, soporte));
        Assert.Equal(Vector3.zero, katana.GetItemRigidbody().velocity);
        Transform apoyo = soporte.itemRigidbodyC.transform;
        // poseKatana is a point in the stand's local space, and TransformPoint gives the world
        // point where the katana must sit.
        Juego.Cerca(apoyo.TransformPoint(SoporteItem.poseKatana), katana.transform.position);

        // Moving and turning the stand after placing shows that the katana is kept at the pose
        // every frame, not set there once.
        apoyo.position += new Vector3(1f, 0f, 2f);
        apoyo.rotation = Quaternion.Euler(0f, 40f, 0f);
        j.Segundos(0.2f);
        Juego.Cerca(apoyo.TransformPoint(SoporteItem.poseKatana), katana.transform.position);
        Juego.Cerca(apoyo.rotation, katana.transform.rotation);

        // Picking the katana up releases it, so after the drop a further 1 m move of the stand
        // leaves it more than 1 m from the pose.
        j.puntero.PickUpItem(katana);
        j.Segundos(0.5f);
        j.puntero.DropItem();
        apoyo.position += new Vector3(1f, 0f, 0f);
        j.Segundos(0.2f);
        Assert.True(Vector3.Distance(apoyo.TransformPoint(SoporteItem.poseKatana), katana.transform.position) > 1f);
    }

    [Fact]
    public void The_rack_takes_swords_by_click_and_by_nearness_until_full_and_lets_them_go_when_carried()
    {
        using var j = new Juego();
        j.Arrancar();
        EspaderoItem espadero = j.Nuevo<EspaderoItem>(23544, new Vector3(0f, 1f, 5f));
        Transform apoyo = espadero.itemRigidbodyC.transform;
        AdornoItem vikinga = j.Nuevo<AdornoItem>(20462, new Vector3(3f, 0f, 0f)), mandoble = j.Nuevo<AdornoItem>(23536, new Vector3(4f, 0f, 0f));
        // Swords lie on the rack turned 90° about its local z axis, so the expected rotation is
        // the rack's rotation composed with that turn.
        Quaternion tumbada = apoyo.rotation * Quaternion.Euler(0f, 0f, 90f);

        Assert.True(Clic(j, vikinga, espadero));
        // Clicking a sword already on the rack puts the held one on the rack too.
        Assert.True(Clic(j, mandoble, vikinga));
        // Slot heights come from Plugin.EspHuecos plus a lift for each sword, and the x offset
        // also differs by sword: -0.30 for the viking sword and -0.33 for index 23536.
        Juego.Cerca(apoyo.TransformPoint(new Vector3(-0.30f, Plugin.EspHuecos[0] + 0.036f, -0.067f)), vikinga.transform.position);
        Juego.Cerca(apoyo.TransformPoint(new Vector3(-0.33f, Plugin.EspHuecos[1] + 0.036f, -0.067f)), mandoble.transform.position);
        Juego.Cerca(tumbada, vikinga.transform.rotation);

        AdornoItem cimitarra = j.Nuevo<AdornoItem>(23537, new Vector3(5f, 0f, 0f));
        // The scimitar is put 5 cm from slot 3 while slot 2 is still free, and it ends in slot 3,
        // so nearness chooses the slot closest to the sword.
        Vector3 hueco3 = apoyo.TransformPoint(new Vector3(-0.30f, Plugin.EspHuecos[3] + 0.032f, -0.067f));
        cimitarra.itemRigidbodyC.transform.position = hueco3 + new Vector3(0.05f, 0f, 0f);
        j.Segundos(0.3f);
        Juego.Cerca(hueco3, cimitarra.transform.position);

        // With the katana clicked on, four swords are on the rack and the fifth one is refused.
        Assert.True(Clic(j, j.Nuevo<AdornoItem>(23534, new Vector3(6f, 0f, 0f)), espadero));
        AdornoItem quinta = j.Nuevo<AdornoItem>(23549, new Vector3(7f, 0f, 0f));
        Assert.False(Clic(j, quinta, espadero));

        // Carrying the rack moves it more than 1 m while the racked sword stays where it was, so
        // lifting the rack lets its swords go.
        Vector3 antes = vikinga.transform.position;
        j.puntero.PickUpItem(espadero);
        j.Segundos(0.2f);
        Assert.True(Vector3.Distance(antes, espadero.transform.position) > 1f);
        Assert.Equal(antes, vikinga.transform.position);
    }

    [Fact]
    public void A_carried_lantern_post_changes_height_in_steps_with_its_mesh_colliders_tip_and_prompt()
    {
        using var j = new Juego();
        j.Arrancar();
        SoporteLamparaItem poste = j.Nuevo<SoporteLamparaItem>(23550, new Vector3(0f, 0f, 5f));
        j.puntero.PickUpItem(poste);
        // Each press is one key press and one 0.02 s frame, all while the post is held.
        j.Pulsar(KeyCode.PageUp);
        j.Pulsar(KeyCode.PageUp);
        Assert.Equal("2.5 m\nPgUp/PgDn change height", poste.lookText);
        // The placeholder post is 2.385 m tall; everything above 1 m rises 0.2.
        Assert.Equal(2.585f, poste.GetComponent<MeshFilter>().sharedMesh.bounds.max.y, 3);
        // The directory's mesh still measures 2.385 m, so the height change did not reach the
        // directory's item.
        Assert.Equal(2.385f, j.EnDirectorio(23550).GetComponent<MeshFilter>().sharedMesh.bounds.max.y, 3);
        // Both the item's box and the box on its rigidbody copy grow to the new height with their
        // centre halfway up: 2.585 tall, centre at 1.2925.
        foreach (BoxCollider caja in new[] { poste.GetComponent<BoxCollider>(), poste.itemRigidbodyC.GetComponent<BoxCollider>() })
        {
            Assert.Equal(2.585f, caja.size.y, 3);
            Assert.Equal(2.585f / 2f, caja.center.y, 3);
        }

        j.puntero.DropItem();
        j.Segundos(0.1f);
        // The height prompt shows only while the post is carried, and dropping it clears the
        // prompt.
        Assert.Equal("", poste.lookText);
        ShipItem lampara = j.EnMundo<ShipItem>(Lampara(j), new Vector3(3f, 0f, 0f));
        Assert.True(Clic(j, lampara, poste));
        // The lamp hangs at the post's tip for the raised height, 2.256 m up and 0.54 m to the
        // side in the post's space.
        Juego.Cerca(poste.itemRigidbodyC.transform.TransformPoint(new Vector3(-0.54f, 2.256f, 0f)), lampara.transform.position);

        j.puntero.PickUpItem(poste);
        // After ten presses in all the height reads 3.0 m and the box is 3.085 m. Going from 2.5
        // to 3.0 m adds the same 0.5 to the box as to the height.
        for (int i = 0; i < 8; i++) j.Pulsar(KeyCode.PageUp);
        Assert.StartsWith("3.0 m\n", poste.lookText);
        Assert.Equal(3.085f, poste.GetComponent<BoxCollider>().size.y, 3);
    }

    [Fact]
    public void The_lamp_bracket_claims_a_lamp_near_its_tip_and_hangs_it_upright_by_its_hook()
    {
        using var j = new Juego();
        j.Arrancar();
        SoporteLamparaItem soporte = j.Nuevo<SoporteLamparaItem>(23545, new Vector3(0f, 2f, 5f));
        Transform apoyo = soporte.itemRigidbodyC.transform;
        // The bracket is turned 30° so that the tip and upright checks depend on its rotation.
        apoyo.rotation = Quaternion.Euler(0f, 30f, 0f);
        Vector3 punta = apoyo.TransformPoint(Plugin.PuntaLampara());
        // The lamp starts 0.1 m off the tip in x and y, and within 0.3 s it is claimed by nearness
        // with no click.
        ShipItem lampara = j.EnMundo<ShipItem>(Lampara(j), punta + new Vector3(0.1f, -0.1f, 0f));
        j.Segundos(0.3f);
        Juego.Cerca(punta, lampara.transform.position);
        // Upright means the lamp takes the bracket's rotation, 30° about y, with no tilt of its
        // own.
        Juego.Cerca(apoyo.rotation, lampara.transform.rotation);

        // A hanging burner hangs by its hook tip.
        SoporteLamparaItem otro = j.Nuevo<SoporteLamparaItem>(23545, new Vector3(5f, 2f, 5f));
        IncensoItem colgante = j.Nuevo<IncensoItem>(23542, new Vector3(8f, 0f, 0f));
        Assert.True(Clic(j, colgante, otro));
        // The burner's origin sits at the tip minus its hook-tip point, so the hook rather than
        // the origin meets the tip. This bracket is unrotated, so the subtraction needs no
        // rotation.
        Juego.Cerca(otro.itemRigidbodyC.transform.TransformPoint(Plugin.PuntaLampara()) - colgante.puntaGancho, colgante.transform.position);
    }

    [Fact]
    public void With_an_item_in_hand_the_prompt_offers_the_rack_or_stand_that_takes_it()
    {
        using var j = new Juego();
        j.Arrancar();
        TextMesh texto = j.mirada.GetComponentInChildren<TextMesh>();
        GameObject izq = j.mirada.transform.Find("left icon").gameObject;
        EspaderoItem espadero = j.Nuevo<EspaderoItem>(23544, new Vector3(0f, 0f, 5f));
        SoporteItem soporte = j.Nuevo<SoporteItem>(23535, new Vector3(2f, 0f, 5f));
        SoporteLamparaItem brazo = j.Nuevo<SoporteLamparaItem>(23545, new Vector3(4f, 0f, 5f));

        // The prompt depends on the pair. The viking sword gets "place sword" at the rack but no
        // text at the katana stand, while the katana gets "place" at the stand.
        j.puntero.PickUpItem(j.Nuevo<AdornoItem>(20462, Vector3.zero));
        j.mirada.ShowLookText(espadero);
        Assert.Equal("place sword\n", texto.text);
        Assert.True(izq.activeSelf);
        j.mirada.ShowLookText(soporte);
        Assert.Equal("", texto.text);

        j.puntero.PickUpItem(j.Nuevo<AdornoItem>(23534, Vector3.zero));
        j.mirada.ShowLookText(soporte);
        Assert.Equal("place\n", texto.text);
        Assert.True(izq.activeSelf);

        // An oil lamp in hand gets no prompt at the bracket, even though the bracket claims lamps
        // near its tip by nearness.
        j.puntero.PickUpItem(j.EnMundo<ShipItem>(Lampara(j), Vector3.zero));
        j.mirada.ShowLookText(brazo);
        Assert.Equal("", texto.text);
    }

    [Fact]
    public void A_held_helmet_turns_half_round_in_the_hand_and_a_katana_does_not()
    {
        using var j = new Juego();
        j.Arrancar();
        // The camera is turned so the expected hand poses differ from the identity rotation.
        j.camara.transform.rotation = Quaternion.Euler(10f, 30f, 0f);
        AdornoItem casco = j.Nuevo<AdornoItem>(20461, new Vector3(3f, 0f, 0f));
        j.puntero.PickUpItem(casco);
        j.Segundos(0.1f);
        // A held helmet takes the camera's rotation turned 180° about its local up axis, while the
        // katana below keeps the camera's rotation unchanged.
        Juego.Cerca(j.camara.transform.rotation * Quaternion.AngleAxis(180f, Vector3.up), casco.transform.rotation);

        AdornoItem katana = j.Nuevo<AdornoItem>(23534, new Vector3(4f, 0f, 0f));
        j.puntero.PickUpItem(katana);
        j.Segundos(0.1f);
        Juego.Cerca(j.camara.transform.rotation, katana.transform.rotation);
    }
}
