namespace caldaZo.Common.components.interfaces
{
    /// <summary>
    /// Controls the on-screen keyboard, implemented by the platform head.
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
