using System;

namespace TodoXaml
{
    /// <summary>
    /// Text to speech; this device has no voice, so the text is written to its output.
    /// </summary>
    public class Speech : ITextToSpeech
    {
        public void Speak(string text)
        {
            Console.WriteLine("Speech: " + text);
        }
    }
}
