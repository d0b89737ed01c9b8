using Newtonsoft.Json;

namespace Galvefen.Foundation.Message
{
    public static class MsgHelper
    {
        /// <summary>
        /// JSON text of an object (NaN and 2-D arrays included).
        /// </summary>
        public static string Serializer(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
