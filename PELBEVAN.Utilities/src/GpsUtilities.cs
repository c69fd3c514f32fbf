/*
 * Converts NMEA-style "degrees,minutes,hemisphere" latitude and longitude strings into signed
 * decimal degrees, with south and west made negative. Input of the wrong length, field count or
 * hemisphere letter yields NaN, while degree or minute fields that are not numbers make the
 * Convert calls throw instead.
 */
using System;
using System.Globalization;

namespace PELBEVAN.Utilities
{
    /// <summary>
    /// GPS関係のヘルパーメソッド群
    /// </summary>
    public static class GpsUtilities
    {
        /// <summary>NEMAフォーマットの緯度文字列から10進数表現のDouble値に変換します。 </summary>
        /// <param name="latitudeString">NEMA緯度フォーマット文字列（35,21.0520,N）</param>
        public static double ParseLatitude(string latitudeString)
        {
            // Only the exact width of the documented form is accepted, two degree digits and
            // minutes with four decimals; "35,21.0520,N" is 12 characters.
            if (latitudeString.Length != 12)
                return double.NaN;

            string[] latitudeData = latitudeString.Split(new Char[] { ',' });
            if (latitudeData.Length != 3 || (latitudeData[2] != "N" && latitudeData[2] != "S"))
                return double.NaN;

            // NMEA minutes always use a dot as the decimal separator, whatever the current culture.
            int degree = Convert.ToInt32(latitudeData[0]);
            double minutes = Convert.ToDouble(latitudeData[1], CultureInfo.InvariantCulture);
            // Minutes become fractions of a degree: 35 + 21.0520 / 60 gives about 35.350867.
            double parsedLatitude = degree + (1.0 / 60.0 * minutes);

            if (latitudeData[2] == "S")
                parsedLatitude = -parsedLatitude;

            return parsedLatitude;
        }

        /// <summary>NEMAフォーマットの経度文字列から10進数表現のDouble値に変換します。 </summary>
        /// <param name="longitudeString">NEMA経度フォーマット文字列 (139,45.1234,E)</param>
        public static double ParseLongitude(string longitudeString)
        {
            // Longitude has three degree digits, so the accepted width is 13, as in
            // "139,45.1234,E".
            if (longitudeString.Length != 13)
                return double.NaN;

            string[] longitudeData = longitudeString.Split(new Char[] { ',' });
            if (longitudeData.Length != 3 || (longitudeData[2] != "E" && longitudeData[2] != "W"))
                return double.NaN;

            int degree = Convert.ToInt32(longitudeData[0]);
            double minutes = Convert.ToDouble(longitudeData[1], CultureInfo.InvariantCulture);

            double parsedLongitude = degree + (1.0 / 60.0 * minutes);
            if (longitudeData[2] == "W")
                parsedLongitude = -parsedLongitude;

            return parsedLongitude;
        }
    }
}
