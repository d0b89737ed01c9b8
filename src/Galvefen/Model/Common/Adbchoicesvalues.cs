namespace Galvefen.Model.Common
{
    /// <summary>
    /// One value of a code table (AdbchoicesShortname names the table).
    /// </summary>
    public class Adbchoicesvalues
    {
        public string AdbchoicesShortname { get; set; }
        public string Internalvalue { get; set; }
        public string Itemdisplayname { get; set; }
    }
}
