/*
 * Reads JSON with Json.NET and converts between DateTime and Unix seconds for the services and
 * repositories.
 */
using System;
using System.Dynamic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelreRo.FenneVex.Common
{
    /// <summary>
    /// JSON 读写；无类型读取得到 dynamic 对象，数组为 List&lt;object&gt;
    /// </summary>
    public static class JsonHelper
    {
        public static dynamic Deserialize(string json)
        {
            // ExpandoObjectConverter turns nested objects into ExpandoObject and arrays into
            // List<object>; the top level must be a JSON object.
            return JsonConvert.DeserializeObject<ExpandoObject>(json, new ExpandoObjectConverter());
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// Unix 时间（秒）
    /// </summary>
    public static class UnixTimeUtil
    {
        public static int GetUnixTime(DateTime time)
        {
            // A DateTime of Unspecified kind, as DateTime.Parse returns, is taken as local time.
            return (int)new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss" 本地时间，无时间（null 或 0）为空串
        /// </summary>
        public static string GetTimeString(int? time)
        {
            // The lifted comparison is false for null, so null, zero and negative values all give
            // an empty string.
            return time > 0 ? DateTimeOffset.FromUnixTimeSeconds(time.Value).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss") : string.Empty;
        }
    }
}
