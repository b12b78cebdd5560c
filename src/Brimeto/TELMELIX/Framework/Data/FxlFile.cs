/*
 * Loads an FXL library from a JSON text file into layer definitions, line style definitions and
 * codes, and offers index lookup and case-insensitive name lookup over them. The constructor fills
 * this object in place, so any list the JSON omits stays empty. GetItem is the shared
 * bounds-checked lookup that the code and attribute lists also use.
 */
namespace Brimeto.TELMELIX.Framework.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;

    public class FxlCodeLayerDefinition
    {
        public string sName, sLineStyleName;
        public uint dwColor;
    }

    public class FxlCodeLineStyleDefinition
    {
        public string sName, sDescription, sUnitReference, sUnitLength, sPatternType, sColorXML, sPatternXML;
    }

    /// <summary>
    /// An FXL feature library read from a ".fxl" JSON file: layer and line style
    /// definitions and feature codes.
    /// </summary>
    public class FxlFile
    {
        /// <summary>
        /// The code name of issue markup points.
        /// </summary>
        public static readonly string IssueMarkupCodeName = "ISSUE";

        [JsonProperty("LayerDefinitions")]
        private List<FxlCodeLayerDefinition> m_layers = new List<FxlCodeLayerDefinition>();

        [JsonProperty("LineStyleDefinitions")]
        private List<FxlCodeLineStyleDefinition> m_lineStyles = new List<FxlCodeLineStyleDefinition>();

        [JsonProperty("Codes")]
        private List<FxlCode> m_codes = new List<FxlCode>();

        public FxlFile(string fileName)
        {
            // ReadAllText throws when the file cannot be read; PopulateObject fills the marked
            // lists, building each code through its JSON constructor.
            JsonConvert.PopulateObject(File.ReadAllText(fileName), this);
        }

        public int GetLayerDefinitionCount()
        {
            return m_layers.Count;
        }

        public bool GetLayerDefinition(int index, out FxlCodeLayerDefinition definition)
        {
            return GetItem(m_layers, index, out definition);
        }

        public int GetLineStyleDefinitionCount()
        {
            return m_lineStyles.Count;
        }

        public bool GetLineStyleDefinition(int index, out FxlCodeLineStyleDefinition definition)
        {
            return GetItem(m_lineStyles, index, out definition);
        }

        public bool FindCode(string codeName, out FxlCode code)
        {
            // The first code whose name matches without case wins, so "issue" finds a code named
            // "ISSUE".
            code = m_codes.Find(c => string.Equals(c.GetCodeName(), codeName, StringComparison.OrdinalIgnoreCase));
            return code != null;
        }

        internal static bool GetItem<T>(List<T> items, int index, out T item) where T : class
        {
            // With 3 items, index 3 or -1 gives null and false; a null element at a valid index
            // also gives false.
            item = (index >= 0 && index < items.Count) ? items[index] : null;
            return item != null;
        }
    }
}
