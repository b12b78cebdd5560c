/*
 * Declares the interfaces of utility design objects. Node points are utility objects that are also
 * points; line polylines report lengths, stations, reversal and inspection collections; run
 * polylines walk through their member objects one after another and can look a line up by object
 * id.
 */
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.TELMELIX.Resources.Strings;

namespace Brimeto.TELMELIX.Framework.Data
{
    // The utility design objects are the caller's; IGCUtilityObject sits in Resources.Strings.

    public interface IGCUtilityNodePoint : IGCUtilityObject, IGCPoint
    {
    }

    public interface IGCUtilityLinePolyline : IGCUtilityObject
    {
        double UnitLength { get; }
        /// <summary>
        /// Nullable, so a line may carry no tolerance.
        /// </summary>
        double? XYTolerance { get; }
        double Length { get; }
        double EndStation { get; }
        bool IsReversed { get; }
        /// <summary>
        /// Pairs each inspection collection id with its name text.
        /// </summary>
        IEnumerable<KeyValuePair<Guid, NLSmartString>> AllInspectionCollections { get; }

        /// <summary>
        /// Gives the station for a location along the line.
        /// </summary>
        double Station(NLLocation location);
        SCS900Polyline ConvertToPolySeg();
    }

    public interface IGCUtilityRunPolyline
    {
        bool IsReversed { get; }

        IGCShapeObject GetFirstObject();
        /// <summary>
        /// Shaped for a walk that starts at GetFirstObject and moves on while GetNextObject returns
        /// true.
        /// </summary>
        bool GetNextObject(IGCShapeObject current, out IGCShapeObject next);
        bool ContainsObject(IGCShapeObject obj);
        IGCShapeObject GetLineObjectByObjectId(Guid objectId);
    }
}
