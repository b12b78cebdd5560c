/*
 * Declares the shape interfaces of design objects. Any shape answers attribute lookups by a single
 * key or by several; points add a location and a name, and inspection points add inspection state.
 * Segments expose their two end points, and IShapeObjectStore receives the points and polylines
 * that are loaded.
 */
using System;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Framework.Data
{
    public interface IGCShapeObject
    {
        /// <summary>
        /// With one argument this overload is picked over the params one, because C# prefers the
        /// normal form to the expanded form; this[a, b] picks the map.
        /// </summary>
        object this[ShapeAttribute attribute] { get; }
        IShapeAttributeMap this[params ShapeAttribute[] attributes] { get; }
    }

    public interface IGCPoint : IGCShapeObject
    {
        NLLocation Location { get; }
        string Name { get; }
    }

    public interface IGCInspectionPoint : IGCPoint
    {
        /// <summary>
        /// Read-only state flags of the point's inspection.
        /// </summary>
        bool IsLinkedInspection { get; }
        bool IsInspectionDesign { get; }
        bool IsInspectionAutoSaved { get; }
        bool IsInspectionMeasured { get; }
        bool IsReinspection { get; }
        DateTime GpsTime { get; }
        Guid CriteriaCollectionGuid { get; }
    }

    public interface IGCPolyline : IGCShapeObject
    {
    }

    public interface IGCReadonlyPolyline
    {
    }

    public interface IGCSegment
    {
        /// <summary>
        /// Segments report their kind and both end points.
        /// </summary>
        SegmentType Type { get; }
        IGCPoint Point1 { get; }
        IGCPoint Point2 { get; }
    }

    public interface IGCLineSegment : IGCSegment
    {
    }

    /// <summary>
    /// Not derived from IGCSegment, so it carries only its radius point and side.
    /// </summary>
    public interface IGCArcSegment
    {
        NLLocation RadiusPoint { get; }
        bool Left { get; }
    }

    public interface IGCJobFeature
    {
    }

    public interface IGCShapeLayer
    {
    }

    /// <summary>
    /// The caller's store that LoadShapeObjects fills.
    /// </summary>
    public interface IShapeObjectStore
    {
        /// <summary>
        /// Called once for each point loaded.
        /// </summary>
        void AddPoint(IGCPoint point);
        void AddPolyline(IGCPolyline polyline);
    }
}
