using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;

namespace Welravia.Web.Utils {

    public static class CUtils {

        // the value's name or number when it is defined in T, else the default
        public static T ForceValidEnumValue<T>(string value, T defaultValue) where T : struct {

            T _result;
            if (Enum.TryParse(value, true, out _result) && Enum.IsDefined(typeof(T), _result)) {
                return _result;
            }
            return defaultValue;

        }

        // "~/..." resolved against the site's virtual path; the query string is dropped unless it is asked for
        public static string GetWebsiteResolvedURL(string url, bool isIncludeQueryString = false) {

            if (url.StartsWith("~")) {
                url = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + url.Substring(1);
            }

            int _index = url.IndexOf('?');
            return (isIncludeQueryString || _index < 0) ? url : url.Substring(0, _index);

        }

        public static string GetAbsoluteURL(string url, bool isSSL = false) {
            return string.Format("{0}://{1}{2}", isSSL ? "https" : "http", HttpContext.Current.Request.Url.Authority, GetWebsiteResolvedURL(url, true));
        }

        public static string HtmlEncode(string value) {
            return HttpUtility.HtmlEncode(value);
        }

        public static string SerializeToJSON(object value, Type type) {

            using (MemoryStream _stream = new MemoryStream()) {
                new DataContractJsonSerializer(type).WriteObject(_stream, value);
                return Encoding.UTF8.GetString(_stream.ToArray());
            }

        }

        // this request's URL with the query string value of key set to value
        public static string ConstructUrlReplaceTokenQS(string key, string value) {

            HttpRequest _request = HttpContext.Current.Request;
            NameValueCollection _queryString = HttpUtility.ParseQueryString(_request.Url.Query);
            _queryString[key] = value;
            return string.Format("{0}?{1}", _request.Path, _queryString);

        }

    }

}
