namespace Brivalin.Common.Core
{
    /// <summary>
    /// A data component the host loads after wiring and unloads at shutdown.
    /// </summary>
    public interface IBaseData
    {
        void Load();

        void UnLoad();
    }
}
