/*
 * Groups enumerations for survey units, angle units, station formats, coordinate order, azimuth
 * style and grid coordinates. None of the members has an explicit value, so each numbers from 0 in
 * declaration order, and reordering them changes any stored integer.
 */
namespace Brimeto.Notelib
{
    public static class Units
    {
        public enum SurveyUnits
        {
            USSurveyFeet,
            IntlFeet,
            Meter
        }

        public enum AngleUnits
        {
            AngleDms,
            Gons
        }

        public enum StationFormats
        {
            StationPlus2d,
            StationPlus3d,
            StationPlus2dFt
        }

        public enum CoordinateOrders
        {
            NE,
            EN
        }

        public enum AzimuthFormats
        {
            Azimuth,
            Bearing
        }

        public enum GridCoordinate
        {
            USOHN83Ft,
            USOHS83Ft,
            USLL83Ft,
            WLL84Ft
        }
    }
}
