/*
 * ShapeAttribute declares no members, so as a dictionary key it compares by object reference. Each
 * static readonly field below is a separate instance, and PointAttributes.Description and
 * PolylineAttributes.Description are therefore different keys even though they share a name.
 * ShapeAttributeMap stores values in a dictionary and keeps a separate list that records each key
 * once, in the order it was first set; GetAttributes walks that list. IShapeAttributeMap exposes
 * only reading, while the class adds a setter.
 */
using System.Collections.Generic;

namespace Brimeto.TELMELIX.Framework.Data
{
    /// <summary>
    /// An attribute key. Keys are compared by reference; each attribute class holds its own instances.
    /// </summary>
    public class ShapeAttribute
    {
    }

    public interface IShapeAttributeMap
    {
        object this[ShapeAttribute attribute] { get; }
        IEnumerator<ShapeAttribute> GetAttributes();
    }

    /// <summary>
    /// Attribute values in the order their keys were first set; a missing key reads as null.
    /// </summary>
    public class ShapeAttributeMap : IShapeAttributeMap
    {
        /// <summary>
        /// Holds each key once and only grows, because the map has no removal.
        /// </summary>
        private readonly List<ShapeAttribute> order = new List<ShapeAttribute>();
        private readonly Dictionary<ShapeAttribute, object> values = new Dictionary<ShapeAttribute, object>();

        public object this[ShapeAttribute attribute]
        {
            get
            {
                object value;
                // A key that was never set and a key set to null both read as null; only
                // GetAttributes tells them apart, since it lists the second.
                return values.TryGetValue(attribute, out value) ? value : null;
            }
            set
            {
                // Setting an existing key again keeps its first position: set Name, then
                // Description, then Name again, and the order stays Name, Description.
                if (!values.ContainsKey(attribute))
                {
                    order.Add(attribute);
                }
                // A null key makes the dictionary throw ArgumentNullException, both in ContainsKey
                // above and here.
                values[attribute] = value;
            }
        }

        public IEnumerator<ShapeAttribute> GetAttributes()
        {
            // Setting a new key while this enumerator is in use invalidates it, and its next
            // MoveNext throws InvalidOperationException.
            return order.GetEnumerator();
        }
    }

    public static class PointAttributes
    {
        /// <summary>
        /// Each field gets its own instance once, when the class is initialized, so two fields
        /// never compare equal as keys.
        /// </summary>
        public static readonly ShapeAttribute
            Name = new ShapeAttribute(), Description = new ShapeAttribute(), DataGroup = new ShapeAttribute(),
            CreatedTime = new ShapeAttribute(), RecordType = new ShapeAttribute(), ReceiverInfo = new ShapeAttribute(),
            GpsRawData = new ShapeAttribute(), GpsRawDopData = new ShapeAttribute(), GPSTime = new ShapeAttribute(),
            TiltData = new ShapeAttribute(), InsData = new ShapeAttribute(), TsRawData = new ShapeAttribute(),
            ControllerInfo = new ShapeAttribute(), TSInfo = new ShapeAttribute(), DesignPoint = new ShapeAttribute(),
            Curve = new ShapeAttribute(), ReferenceLineInfo = new ShapeAttribute(), MeasuredStationOffset = new ShapeAttribute(),
            DesignStationOffset = new ShapeAttribute(), OffsetInfo = new ShapeAttribute(), DesignSurfaceInfo = new ShapeAttribute(),
            TopOfStakeElv = new ShapeAttribute(), HingePoint = new ShapeAttribute(), StakeRefPoint = new ShapeAttribute(),
            CutFill = new ShapeAttribute(), CutFillTolerances = new ShapeAttribute(), RoadFeature = new ShapeAttribute(),
            OperatorInfo = new ShapeAttribute(), VclDesignRef = new ShapeAttribute(), VclDesignProps = new ShapeAttribute(),
            InspectionCritieraResults = new ShapeAttribute(), InspectionResultIssuePhotos = new ShapeAttribute(),
            InspectionResultGroup = new ShapeAttribute(), InspectionResultIssue = new ShapeAttribute(),
            LinkedResultID = new ShapeAttribute(), InspectionID = new ShapeAttribute(), InspectionInfo = new ShapeAttribute(),
            TsDRTargetOffset = new ShapeAttribute(), BenchMyRoverOffset = new ShapeAttribute(), TSTargetInfo = new ShapeAttribute(),
            UtilityLocatorData = new ShapeAttribute(), CustomFields = new ShapeAttribute(), ThicknessInfo = new ShapeAttribute(),
            WorkOrderInfo = new ShapeAttribute(), TsReptitionShotList = new ShapeAttribute();
    }

    public static class PolylineAttributes
    {
        /// <summary>
        /// These instances are distinct from the PointAttributes keys of the same names.
        /// </summary>
        public static readonly ShapeAttribute
            Description = new ShapeAttribute(), StartStation = new ShapeAttribute(), DataGroup = new ShapeAttribute(),
            CreatedTime = new ShapeAttribute(), FirstPointName = new ShapeAttribute();
    }

    public static class TsSetupDataAttributes
    {
        /// <summary>
        /// These instances are distinct from the PointAttributes keys of the same names, such as
        /// OperatorInfo and TSInfo.
        /// </summary>
        public static readonly ShapeAttribute
            OperatorInfo = new ShapeAttribute(), WorkOrderInfo = new ShapeAttribute(), TSInfo = new ShapeAttribute(),
            TsAccuracy = new ShapeAttribute(), TsSetupPointCount = new ShapeAttribute(), TsAtmosphereInfo = new ShapeAttribute(),
            TsNetworkMeasurementInfo = new ShapeAttribute(), TsSetupPoint = new ShapeAttribute(),
            TsSetupPointTargetInfo = new ShapeAttribute(), TsSetupPointTargetExtraInfo = new ShapeAttribute(),
            TsReptitionShot = new ShapeAttribute(), TsDRTargetOffset = new ShapeAttribute();
    }
}
