namespace Galvefen.Foundation.Message
{
    /// <summary>
    /// A server's answer: Header (Code 0 = success) and Body.
    /// </summary>
    public class GalvefenMsg<T>
    {
        public MsgHeader Header { get; set; } = new MsgHeader();

        public T Body { get; set; }
    }

    public class MsgHeader
    {
        /// <summary>
        /// 0 means success.
        /// </summary>
        public int Code { get; set; }

        public string Message { get; set; }
    }
}
