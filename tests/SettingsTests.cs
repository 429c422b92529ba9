/*
 * Covers the BepInEx settings file that a start writes. Section and key names must be English,
 * hand edits must survive a restart, a value outside its allowed list is replaced, and the locked
 * runestone position is rewritten to its default. The last test reads
 * ConfigurationManagerAttributes tags by reflection to check visibility and advanced flags.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void The_settings_file_is_written_in_English()
    {
        using var j = new Juego();
        j.Arrancar();
        string texto = File.ReadAllText(j.Archivo);
        Assert.Contains("[Runestone trail]", texto);
        // Vector3 entries are stored as JSON with x, y and z. Stone 1's default is the same
        // island-local point TrailTests uses for stone 1.
        Assert.Contains("\nStone 1 position = {\"x\":-62.83,\"y\":1.21,\"z\":-12.8}", texto);
        Assert.Contains("[Katana]", texto);
        Assert.Contains("\nPrice = 600", texto);
        Assert.DoesNotContain("[Gincana]", texto);
        Assert.DoesNotContain("Precio", texto);
    }

    [Fact]
    public void Values_edited_in_the_file_are_kept_held_to_their_list_or_forced_back_when_locked()
    {
        // carpeta outlives the first Juego, so the second start in k reads the edited file from
        // the same folder.
        string carpeta;
        using (var j = new Juego())
        {
            j.Arrancar();
            carpeta = j.carpeta;
        }
        // Juego.Editar changes the file directly between the two starts.
        Juego.Editar(carpeta, "Katana", "Price", "777");
        Juego.Editar(carpeta, "Katana", "Shop position", "{\"x\":1,\"y\":2,\"z\":3}");
        Juego.Editar(carpeta, "Katana", "Hammer fixing", "ceiling");
        Juego.Editar(carpeta, "Runestone trail", "Stone 1 position", "{\"x\":1,\"y\":2,\"z\":3}");

        using var k = new Juego(carpeta);
        k.Arrancar();
        Assert.Equal(777, k.EnDirectorio(23534).GetComponent<ShipItem>().value);
        Assert.Equal(new Vector3(1f, 2f, 3f), k.Ajuste<Vector3>("Katana", "Shop position").Value);
        // "ceiling" is not accepted for Hammer fixing, so "wall" is read back instead.
        Assert.Equal("wall", k.Ajuste<string>("Katana", "Hammer fixing").Value);
        // Stone 1 position is locked. The edit to 1,2,3 is dropped, and the file again holds the
        // default.
        Assert.Equal(new Vector3(-62.83f, 1.21f, -12.8f), k.Ajuste<Vector3>("Runestone trail", "Stone 1 position").Value);
        Assert.Contains("\nStone 1 position = {\"x\":-62.83,\"y\":1.21,\"z\":-12.8}", File.ReadAllText(k.Archivo));
    }

    [Fact]
    public void Entries_are_tagged_for_the_settings_browser()
    {
        using var j = new Juego();
        j.Arrancar();
        object Etiqueta(string seccion, string clave, string campo)
        {
            object[] tags = j.plugin.Config[new ConfigDefinition(seccion, clave)].Description.Tags;
            // The tag is matched by type name. Etiqueta gives null when an entry has no such tag
            // or the field itself is null.
            object t = tags.SingleOrDefault(x => x.GetType().Name == "ConfigurationManagerAttributes");
            return t?.GetType().GetField(campo).GetValue(t);
        }
        Assert.Equal(false, Etiqueta("Runestone trail", "Stone 1 position", "Browsable"));
        Assert.Equal(false, Etiqueta("General", "Item to place (dev)", "Browsable"));
        Assert.Equal(false, Etiqueta("Round shields", "Row 1 count", "Browsable"));
        // Price carries the tag, since IsAdvanced is set, but Browsable is left null, so the entry
        // stays listed.
        Assert.Null(Etiqueta("Katana", "Price", "Browsable"));
        Assert.Equal(true, Etiqueta("Katana", "Price", "IsAdvanced"));
        Assert.Equal(true, Etiqueta("Runestone trail", "Stone 1 found in saves", "IsAdvanced"));
        Assert.Empty(j.plugin.Config[new ConfigDefinition("Textures", "Texture style")].Description.Tags);
        Assert.Equal("Detailed", j.Ajuste<string>("Textures", "Texture style").Value);
    }
}
