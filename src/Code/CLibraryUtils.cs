/*
 * Lenient conversions, plus XML round-tripping of objects with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Welravia.Library.Utils {

    public static class CLibraryUtils {

        public static int ForceInt(object value, int defaultValue) {

            int _result;
            // Null becomes "" through ForceString and fails to parse. So ForceInt(null, 0) and
            // ForceInt("1x", 0) both give 0, while " 7 " gives 7.
            return int.TryParse(ForceString(value), out _result) ? _result : defaultValue;

        }

        public static string ForceString(object value) {
            return Convert.ToString(value) ?? "";
        }

        // XML of the value's own type
        public static string Serialize<T>(T value) {

            using (StringWriter _writer = new StringWriter()) {
                new XmlSerializer(value.GetType()).Serialize(_writer, value);
                return _writer.ToString();
            }

        }

        public static T Deserialize<T>(string xml) {

            using (StringReader _reader = new StringReader(xml)) {
                // The XML root must match T, which holds for text written by Serialize from a
                // value whose runtime type is T.
                return (T)new XmlSerializer(typeof(T)).Deserialize(_reader);
            }

        }

    }

}
