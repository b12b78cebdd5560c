/*
 * Models the attribute definitions of FXL feature codes and the user values later set on copies of
 * them. The abstract base holds the name, the keyin mode and an availability flag; the generic
 * subclass adds a typed value, and each concrete class reports its kind through Type().
 * NewInstance clones a definition and clears its value, and the list subclass also copies its item
 * list so the copy does not share it. FxlAttributeConverter reads one attribute object from JSON,
 * picks the concrete class from its "Type" value and lets the serializer fill in the rest; it
 * never writes.
 */
namespace Brimeto.TELMELIX.Framework.Data
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// An attribute of an FXL code: its definition and, once set, the user's value.
    /// </summary>
    public abstract class FXLAttribute
    {
        /// <summary>
        /// Each FXL_TYPE_* name is an alias with the same number as its Fxl* member (FxlDouble 0
        /// through FxlTime 7, so FXL_TYPE_PHOTO is 4 like FxlPhoto), and the converter's switch
        /// treats both spellings alike.
        /// </summary>
        public enum AttributeType
        {
            FxlDouble,
            FxlInteger,
            FxlString,
            FxlFile,
            FxlPhoto,
            FxlList,
            FxlDate,
            FxlTime,
            FXL_TYPE_DOUBLE = FxlDouble,
            FXL_TYPE_INTEGER = FxlInteger,
            FXL_TYPE_STRING = FxlString,
            FXL_TYPE_PHOTO = FxlPhoto,
            FXL_TYPE_LIST = FxlList,
            FXL_TYPE_DATE = FxlDate,
            FXL_TYPE_TIME = FxlTime
        }

        public enum KeyinProperties
        {
            Normal,
            ReadOnly
        }

        [JsonProperty("Name")]
        public string m_sName;

        [JsonProperty("KeyinProperties")]
        public KeyinProperties m_eKeyinProperties;

        /// <summary>
        /// Neither public nor marked with JsonProperty, so reading JSON leaves it false;
        /// SetUserValue is what sets it.
        /// </summary>
        protected bool m_bUserValueAvailable;

        public abstract AttributeType Type();

        public bool IsUserValueAvailable()
        {
            return m_bUserValueAvailable;
        }

        /// <summary>
        /// The base counts a value as empty only when none was set; the string subclass also counts
        /// null and "" as empty.
        /// </summary>
        public virtual bool IsUserValueEmpty()
        {
            return !m_bUserValueAvailable;
        }

        // A copy of this attribute's definition without a user value.
        internal virtual FXLAttribute NewInstance()
        {
            // MemberwiseClone is shallow, so reference fields such as a list are shared with the
            // original until a subclass replaces them.
            FXLAttribute copy = (FXLAttribute)MemberwiseClone();
            // ClearUserValue is virtual, so the generic subclass also resets its typed value on
            // the copy.
            copy.ClearUserValue();
            return copy;
        }

        protected virtual void ClearUserValue()
        {
            m_bUserValueAvailable = false;
        }
    }

    /// <summary>
    /// An FXL attribute holding a user value of type T.
    /// </summary>
    public abstract class FXLValueAttribute<T> : FXLAttribute
    {
        /// <summary>
        /// Private and unmarked, so it is not read from or written to JSON.
        /// </summary>
        private T m_userValue;

        public T GetUserValue()
        {
            return m_userValue;
        }

        public void SetUserValue(T value)
        {
            m_userValue = value;
            // Any value marks the attribute available, even null or default: after
            // SetUserValue(null) on a string attribute, IsUserValueAvailable is true while
            // IsUserValueEmpty is also true.
            m_bUserValueAvailable = true;
        }

        protected override void ClearUserValue()
        {
            base.ClearUserValue();
            // Resets to default(T): 0 for numbers, null for strings and DateTime.MinValue for
            // dates and times.
            m_userValue = default(T);
        }
    }

    public class FXLDoubleAttribute : FXLValueAttribute<double>
    {
        /// <summary>
        /// Filled from the definition's "Precision" key.
        /// </summary>
        [JsonProperty("Precision")]
        public int m_nPrecision;

        public override AttributeType Type()
        {
            return AttributeType.FxlDouble;
        }
    }

    public class FXLIntegerAttribute : FXLValueAttribute<int>
    {
        public override AttributeType Type()
        {
            return AttributeType.FxlInteger;
        }
    }

    public class FXLStringAttribute : FXLValueAttribute<string>
    {
        public override AttributeType Type()
        {
            return AttributeType.FxlString;
        }

        public override bool IsUserValueEmpty()
        {
            // Set to "" gives empty; never set gives empty; set to "A" gives not empty.
            return base.IsUserValueEmpty() || string.IsNullOrEmpty(GetUserValue());
        }
    }

    /// <summary>
    /// File, photo and list attributes keep a string value and inherit its emptiness rule.
    /// </summary>
    public class FXLFileAttribute : FXLStringAttribute
    {
        public override AttributeType Type()
        {
            return AttributeType.FxlFile;
        }
    }

    public class FXLPhotoAttribute : FXLStringAttribute
    {
        public override AttributeType Type()
        {
            return AttributeType.FxlPhoto;
        }
    }

    public class FXLListAttribute : FXLStringAttribute
    {
        [JsonProperty("Items")]
        public List<string> m_items = new List<string>();

        public override AttributeType Type()
        {
            return AttributeType.FxlList;
        }

        internal override FXLAttribute NewInstance()
        {
            FXLListAttribute copy = (FXLListAttribute)base.NewInstance();
            // Gives the copy its own list, since the shallow clone would otherwise share m_items
            // with the library definition.
            copy.m_items = new List<string>(m_items);
            return copy;
        }
    }

    public class FXLDateAttribute : FXLValueAttribute<DateTime>
    {
        public override AttributeType Type()
        {
            return AttributeType.FxlDate;
        }
    }

    public class FXLTimeAttribute : FXLValueAttribute<DateTime>
    {
        public override AttributeType Type()
        {
            return AttributeType.FxlTime;
        }
    }

    // Reads an attribute definition of the .fxl JSON: its "Type" picks the class.
    internal class FxlAttributeConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false the serializer does not call WriteJson and writes these objects
        /// itself.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches the base type and every subclass.
            return typeof(FXLAttribute).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // Loads the whole object first so "Type" can be read before the concrete instance
            // exists; the object must have a "Type" key.
            JObject json = JObject.Load(reader);
            FXLAttribute attribute;
            switch (json["Type"].ToObject<FXLAttribute.AttributeType>())
            {
                case FXLAttribute.AttributeType.FxlDouble: attribute = new FXLDoubleAttribute(); break;
                case FXLAttribute.AttributeType.FxlInteger: attribute = new FXLIntegerAttribute(); break;
                case FXLAttribute.AttributeType.FxlFile: attribute = new FXLFileAttribute(); break;
                case FXLAttribute.AttributeType.FxlPhoto: attribute = new FXLPhotoAttribute(); break;
                case FXLAttribute.AttributeType.FxlList: attribute = new FXLListAttribute(); break;
                case FXLAttribute.AttributeType.FxlDate: attribute = new FXLDateAttribute(); break;
                case FXLAttribute.AttributeType.FxlTime: attribute = new FXLTimeAttribute(); break;
                // FxlString and any other value give a plain string attribute.
                default: attribute = new FXLStringAttribute(); break;
            }
            // The original reader is already past this object, so a fresh reader over the loaded
            // JObject fills the new instance; "Type" has no matching member and is skipped.
            serializer.Populate(json.CreateReader(), attribute);
            return attribute;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not reached while CanWrite is false.
            throw new NotSupportedException();
        }
    }
}
