namespace Pingo.Utils.Constants
{
    public static class LocalParams
    {
        /// <summary>
        /// Ticks to add to the local clock to get the server's time.
        /// </summary>
        public static long ADD_ServerTimeTicks = 0;
    }
}
