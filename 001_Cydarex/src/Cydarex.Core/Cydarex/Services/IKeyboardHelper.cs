/*
 * Single-member contract for hiding the on-screen keyboard.
 */
namespace Cydarex.Services
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
