// Stand-in for SAPI's SpeechLib interop (a speech device that is not here): only the members
// that BogMailTray calls. It writes the text it is asked to speak to standard output.
using System;

namespace SpeechLib
{
	public enum SpeechVoiceSpeakFlags
	{
		SVSFlagsAsync = 1
	}

	public class SpVoice
	{
		public int Speak(string Text, SpeechVoiceSpeakFlags Flags)
		{
			Console.WriteLine(Text);
			return 0;
		}
	}
}
