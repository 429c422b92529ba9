// Stand-in for BepInEx's settings (not its code): one settings file per plug-in, read at start and
// written whenever an entry is bound or changes, with a section per section name and a "Key = value"
// line per entry under its description. Values read from the file that no entry has asked for yet are
// kept and written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Unlike BepInEx, which throws when the section or key is null or contains characters such
        /// as '=', '[' or a line break, this stub accepts any strings.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) { return other != null && Section == other.Section && Key == other.Key; }
        public override bool Equals(object obj) { return Equals(obj as ConfigDefinition); }
        public override int GetHashCode() { return HashCode.Combine(Section, Key); }
        public override string ToString() { return Section + "." + Key; }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            // A null description becomes empty text here, whereas BepInEx throws
            // ArgumentNullException.
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    // Keeps a value to one of a list; any other value becomes the first of the list.
    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        /// <summary>
        /// An empty list is accepted here, unlike BepInEx, which throws in this constructor when no
        /// acceptable value is given.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }

        public T[] AcceptableValues { get; }

        public override object Clamp(object value)
        {
            return value is T v && AcceptableValues.Any(a => a.Equals(v)) ? v : AcceptableValues[0];
        }

        public override string ToDescriptionString() { return "# Acceptable values: " + string.Join(", ", AcceptableValues); }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description ?? ConfigDescription.Empty;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; private set; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() { return Texto.Escribir(BoxedValue); }

        internal void SetSerializedValue(string texto)
        {
            object v;
            // Text that can't be read leaves the current value silently in this stub, whereas
            // BepInEx logs a warning.
            if (Texto.Leer(texto, SettingType, out v)) BoxedValue = v;
        }

        protected object Acotar(object v) { return Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(v) : v; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T valor;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            valor = (T)Acotar(defaultValue);
        }

        public T Value
        {
            get { return valor; }
            set
            {
                T nuevo = (T)Acotar(value);
                if (Equals(nuevo, valor)) return;
                valor = nuevo;
                // Changing a value here only saves the file; BepInEx also raises the entry's and
                // the file's SettingChanged events.
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue { get { return Value; } set { Value = (T)value; } }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entradas = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> sueltas = new Dictionary<ConfigDefinition, string>();
        readonly BepInPlugin dueno;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = configPath;
            dueno = ownerMetadata;
            if (File.Exists(configPath)) Leer();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public ICollection<ConfigDefinition> Keys { get { return entradas.Keys; } }
        public ConfigEntryBase this[ConfigDefinition key] { get { return entradas[key]; } }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var def = new ConfigDefinition(section, key);
            ConfigEntryBase hay;
            if (entradas.TryGetValue(def, out hay)) return (ConfigEntry<T>)hay;
            var entrada = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            string texto;
            bool guardar = SaveOnConfigSet;
            SaveOnConfigSet = false;
            if (sueltas.TryGetValue(def, out texto))
            {
                entrada.SetSerializedValue(texto);
                sueltas.Remove(def);
            }
            SaveOnConfigSet = guardar;
            entradas[def] = entrada;
            if (SaveOnConfigSet) Save();
            return entrada;
        }

        void Leer()
        {
            string seccion = "";
            foreach (string bruta in File.ReadAllLines(ConfigFilePath))
            {
                string linea = bruta.Trim();
                if (linea.Length == 0 || linea.StartsWith("#")) continue;
                if (linea.StartsWith("[") && linea.EndsWith("]")) { seccion = linea.Substring(1, linea.Length - 2); continue; }
                int igual = linea.IndexOf('=');
                if (igual < 0) continue;
                sueltas[new ConfigDefinition(seccion, linea.Substring(0, igual).Trim())] = linea.Substring(igual + 1).Trim();
            }
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (dueno != null)
                sb.Append("## Settings file was created by plugin ").Append(dueno.Name).Append(" v").Append(dueno.Version)
                  .Append("\n## Plugin GUID: ").Append(dueno.GUID).Append("\n\n");
            var todas = entradas.Keys.Concat(sueltas.Keys);
            foreach (var seccion in todas.GroupBy(d => d.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(seccion.Key).Append("]\n\n");
                foreach (ConfigDefinition def in seccion.OrderBy(d => d.Key, StringComparer.Ordinal))
                {
                    ConfigEntryBase e;
                    if (entradas.TryGetValue(def, out e))
                    {
                        if (e.Description.Description.Length > 0)
                            sb.Append("## ").Append(e.Description.Description.Replace("\n", "\n## ")).Append('\n');
                        sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(Texto.Escribir(e.DefaultValue)).Append('\n');
                        if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                        sb.Append(def.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                    }
                    else sb.Append(def.Key).Append(" = ").Append(sueltas[def]).Append("\n\n");
                }
            }
            string carpeta = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    // How values stand in the file: numbers in invariant culture, enums by name, vectors and colours
    // as {"x":..,"y":..,"z":..} and {"r":..,"g":..,"b":..,"a":..}.
    static class Texto
    {
        static readonly CultureInfo C = CultureInfo.InvariantCulture;

        internal static string Escribir(object v)
        {
            switch (v)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString(C);
                case Vector3 p: return "{\"x\":" + p.x.ToString(C) + ",\"y\":" + p.y.ToString(C) + ",\"z\":" + p.z.ToString(C) + "}";
                case Color c: return "{\"r\":" + c.r.ToString(C) + ",\"g\":" + c.g.ToString(C) + ",\"b\":" + c.b.ToString(C) + ",\"a\":" + c.a.ToString(C) + "}";
                case IFormattable n: return n.ToString(null, C);
                default: return v.ToString();
            }
        }

        internal static bool Leer(string s, Type t, out object v)
        {
            v = null;
            try
            {
                if (t == typeof(string)) v = s;
                else if (t == typeof(bool)) v = bool.Parse(s);
                else if (t == typeof(int)) v = int.Parse(s, C);
                else if (t == typeof(float)) v = float.Parse(s, C);
                else if (t.IsEnum) v = Enum.Parse(t, s, true);
                else if (t == typeof(Vector3))
                {
                    float[] n = Numeros(s, 3);
                    v = new Vector3(n[0], n[1], n[2]);
                }
                else if (t == typeof(Color))
                {
                    float[] n = Numeros(s, 4);
                    v = new Color(n[0], n[1], n[2], n[3]);
                }
                else return false;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                return false;
            }
        }

        static float[] Numeros(string s, int cuantos)
        {
            float[] n = Regex.Matches(s, @":\s*([-+0-9.eE]+)").Select(m => float.Parse(m.Groups[1].Value, C)).ToArray();
            if (n.Length != cuantos) throw new FormatException("expected " + cuantos + " numbers in " + s);
            return n;
        }
    }
}
