/*
 * Holds the feature codes of an FXL library and pairs a code with the user's values for its
 * attributes. FxlAttributeList keeps the attribute list that JSON fills element by element through
 * FxlAttributeConverter. FxlCode adds the name, feature kind, property and symbols, and JSON
 * builds it through its internal constructor. FxlCodeAttribute either copies every definition of a
 * given code without values, or starts from a new empty code and grows both lists together through
 * AppendAttribute. Index lookups go through FxlFile.GetItem.
 */
namespace Brimeto.TELMELIX.Framework.Data
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public enum FXLFILE_FEATURE
    {
        Point,
        Line
    }

    public class FxlCodeProperty
    {
        /// <summary>
        /// Public, unmarked fields, so JSON keys that match their names fill them.
        /// </summary>
        public bool bIncludeInSurface, bIsBreakline, bReverseDirection;
        public string sName, sLayer, sCategory, sFieldLineStyle, sLineStyleName;
        public uint dwColor;
        public double dLineStyleScale;
    }

    public class FxlCodeSymbol
    {
        public string sName, sDescription, sSymbolName, sDimensioning;
        public uint dwColor;
        public bool bRotationValueFixed, bScaleValueFixed, bDimensionOneValueFixed, bDimensionTwoValueFixed,
            bDimensionThreeValueFixed;
        public double dRotationValue, dScaleValue, dDimensionOneValue, dDimensionTwoValue, dDimensionThreeValue;
        public string sRotationValueParamName, sScaleValueParamName, sDimensionOneValueParamName,
            sDimensionTwoValueParamName, sDimensionThreeValueParamName;
    }

    /// <summary>
    /// A list of FXL attributes, found by index or by name (ignoring case).
    /// </summary>
    public abstract class FxlAttributeList
    {
        /// <summary>
        /// ItemConverterType sends each element through FxlAttributeConverter, so every element
        /// becomes its concrete subclass; the JsonProperty mark lets this protected field be read.
        /// </summary>
        [JsonProperty("Attributes", ItemConverterType = typeof(FxlAttributeConverter))]
        protected List<FXLAttribute> m_attributes = new List<FXLAttribute>();

        public int GetAttributeCount()
        {
            return m_attributes.Count;
        }

        public bool GetAttribute(int index, out FXLAttribute attribute)
        {
            // An index outside 0..Count-1 gives false and a null attribute.
            return FxlFile.GetItem(m_attributes, index, out attribute);
        }

        public bool GetAttribute(string name, out FXLAttribute attribute)
        {
            // Find returns the first match, so with "Depth" and "DEPTH" both present a search for
            // "depth" yields the first; a null name matches only an attribute whose name is null.
            attribute = m_attributes.Find(a => string.Equals(a.m_sName, name, StringComparison.OrdinalIgnoreCase));
            return attribute != null;
        }
    }

    /// <summary>
    /// A feature code of an FXL library with its attribute definitions.
    /// </summary>
    public class FxlCode : FxlAttributeList
    {
        [JsonProperty("Name")]
        private string m_sName;

        [JsonProperty("Feature")]
        private FXLFILE_FEATURE m_eFeature;

        [JsonProperty("Property")]
        private FxlCodeProperty m_property = new FxlCodeProperty();

        [JsonProperty("Symbols")]
        private List<FxlCodeSymbol> m_symbols = new List<FxlCodeSymbol>();

        /// <summary>
        /// The serializer passes the JSON "Name" and "Feature" values to these parameters, matching
        /// names without case, and then fills the other marked fields.
        /// </summary>
        [JsonConstructor]
        internal FxlCode(string name, FXLFILE_FEATURE feature)
        {
            m_sName = name;
            m_eFeature = feature;
        }

        public string GetCodeName()
        {
            return m_sName;
        }

        public bool IsPointFeatureCode()
        {
            return m_eFeature == FXLFILE_FEATURE.Point;
        }

        public bool IsCodeInSurface()
        {
            return m_property.bIncludeInSurface;
        }

        public FxlCodeProperty GetProperty()
        {
            return m_property;
        }

        public int GetSymbolCount()
        {
            return m_symbols.Count;
        }

        public bool GetSymbol(int index, out FxlCodeSymbol symbol)
        {
            return FxlFile.GetItem(m_symbols, index, out symbol);
        }

        internal void AddAttribute(FXLAttribute attribute)
        {
            // Internal: AppendAttribute adds definitions through it.
            m_attributes.Add(attribute);
        }
    }

    /// <summary>
    /// An FXL code with the user's values of its attributes.
    /// </summary>
    public class FxlCodeAttribute : FxlAttributeList
    {
        private FxlCode m_code;

        public FxlCodeAttribute(FxlCode code)
        {
            m_code = code;
            // Each definition is copied through NewInstance, so values set on this list leave the
            // library's definitions untouched; i is always in range, so the lookup result is not
            // checked.
            for (int i = 0; i < code.GetAttributeCount(); i++)
            {
                FXLAttribute definition;
                code.GetAttribute(i, out definition);
                m_attributes.Add(definition.NewInstance());
            }
        }

        public FxlCodeAttribute(string codeName, FXLFILE_FEATURE feature)
        {
            // A new code owned by this object, with no attributes until AppendAttribute adds them.
            m_code = new FxlCode(codeName, feature);
        }

        public bool IsDataValid()
        {
            // Valid only when the code has a non-empty name: FxlCodeAttribute("",
            // FXLFILE_FEATURE.Point) is not valid.
            return !string.IsNullOrEmpty(m_code.GetCodeName());
        }

        public string GetCodeName()
        {
            return m_code.GetCodeName();
        }

        public FxlCode GetFxlCode()
        {
            return m_code;
        }

        // Adds an attribute with its value; the code gains its definition.
        public void AppendAttribute(FXLAttribute attribute)
        {
            // Keeps the attribute with its value here, while the code gets a copy without a value,
            // so both lists keep the same order and length.
            m_attributes.Add(attribute);
            // When this object was built from a library code, that same FxlCode gains the new
            // definition as well.
            m_code.AddAttribute(attribute.NewInstance());
        }
    }
}
