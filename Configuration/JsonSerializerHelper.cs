/*
 * Thin wrappers over Json.NET's JsonConvert that turn objects into JSON text or UTF-8 bytes and
 * back, always with the default serializer settings.
 */
using Newtonsoft.Json;
using System.Text;

namespace Configuration
{
    /// <summary>
    /// 基于Newtonsoft.Json的序列化工具
    /// </summary>
    public class JsonSerializerHelper
    {
        /// <summary>
        /// 序列化为byte数组
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static byte[] Serialize(object item)
        {
            string jsonString = JsonConvert.SerializeObject(item);
            return Encoding.UTF8.GetBytes(jsonString);
        }

        public static string SerializeToString(object item)
        {
            return JsonConvert.SerializeObject(item);
        }
    
        /// <summary>
        /// 从byte数组反序列化数据
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static TEntity Deserialize<TEntity>(byte[] value)
        {
            // Only a null array is cut short, giving default(TEntity), which is null for reference
            // types; any other bytes go to the parser.
            if (value == null)
            {
                return default(TEntity);
            }

            string jsonString = Encoding.UTF8.GetString(value);
            return JsonConvert.DeserializeObject<TEntity>(jsonString);
        }
        public static TEntity Deserialize<TEntity>(string jsonString)
        {
            if (jsonString == null)
                return default(TEntity);
            return JsonConvert.DeserializeObject<TEntity>(jsonString);
        }
        /// <summary>
        /// Without a target type, Json.NET returns its own token objects such as JObject rather
        /// than a typed model; unlike the generic overload, this one does not check for null.
        /// </summary>
        public static object Deserialize(string jsonString)
        { 
            return JsonConvert.DeserializeObject(jsonString);
        }
    }
}
