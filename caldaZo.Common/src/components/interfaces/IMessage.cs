namespace caldaZo.Common.components.interfaces
{
    /// <summary>
    /// A short notice shown over the app (a toast on the phone), implemented by the platform head.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
