namespace Cydarex.Services
{
    public interface IPhoneDialerService
    {
        /// <summary>
        /// Returns nothing, so callers cannot tell whether the dialer opened.
        /// </summary>
        void OpenDialer(string number);
    }
}
