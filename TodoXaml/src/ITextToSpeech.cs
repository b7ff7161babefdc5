/*
 * Declares a platform service that speaks the given text aloud.
 */
using Xamarin.Forms;

namespace TodoXaml
{
    public interface ITextToSpeech
    {
        void Speak(string text);
    }
}
