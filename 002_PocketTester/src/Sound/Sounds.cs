namespace Sound
{
	using System;
	using System.Runtime.InteropServices;
	using System.Collections;
	using System.IO;
	using System.Reflection;

	/// <summary>
	/// Plays the .wav files found beside the program and in \My Documents.
	/// </summary>
	public class Sounds
	{
		[DllImport("coredll")]
		public static extern bool PlaySound(string szSound, IntPtr hMod, PlaySoundFlags flags);
		
		public enum PlaySoundFlags : int
		{
			SND_SYNC = 0x0000,  /* play synchronously (default) */
			SND_ASYNC = 0x0001,  /* play asynchronously */
			SND_NODEFAULT = 0x0002,  /* silence (!default) if sound not found */
			SND_MEMORY = 0x0004,  /* pszSound points to a memory file */
			SND_LOOP = 0x0008,  /* loop the sound until next sndPlaySound */
			SND_NOSTOP = 0x0010,  /* don't stop any currently playing sound */
			SND_NOWAIT = 0x00002000, /* don't wait if the driver is busy */
			SND_ALIAS = 0x00010000, /* name is a registry alias */
			SND_ALIAS_ID = 0x00110000, /* alias is a predefined id */
			SND_FILENAME = 0x00020000, /* name is file name */
			SND_RESOURCE = 0x00040004  /* name is resource name or atom */
		} 

		private static Hashtable soundFiles;

		private static string delimStr = " ";
		private static char [] delimiter = delimStr.ToCharArray();


		public static string dirName;

		/// <summary>The file last played (off the device nothing is played, only remembered).</summary>
		public static string lastPlayed;

		static Sounds()
		{
			dirName = CowCardAxim.NativeMethods.programFolder();

			soundFiles = new Hashtable();

			DirectoryInfo di = new DirectoryInfo(dirName);
			FileInfo [] fis = di.GetFiles("*.wav");
			for (int i = 0; i < fis.Length; i++)
			{
				// Keys are the upper-cased name up to the first dot, so "Beep.wav" and
				// "beep.x.wav" both key as "BEEP"; lookups upper-case the caller's name to match.
				string key = fis[i].Name.ToUpper();
				int dot = key.IndexOf('.');
				string baseName = key.Substring(0, dot);
				soundFiles[baseName] = fis[i];
			}
			// This second pass runs after the program folder, so a same-named file in \My
			// Documents replaces the program folder's entry.
			di = new DirectoryInfo(CowCardAxim.NativeMethods.hostPath("\\My Documents"));

			fis = di.GetFiles("*.wav");
			for (int i = 0; i < fis.Length; i++)
			{
				string key = fis[i].Name.ToUpper();
				int dot = key.IndexOf('.');
				string baseName = key.Substring(0, dot);
				soundFiles[baseName] = fis[i];
			}
		}

		static void PlayFile(string strFileName)
		{
			// Returns at once; a later PlaySound call cuts this sound off.
			lastPlayed = strFileName;
			if (Environment.OSVersion.Platform == PlatformID.WinCE) PlaySound(strFileName, 
				IntPtr.Zero, 
				PlaySoundFlags.SND_FILENAME | PlaySoundFlags.SND_ASYNC);
		}

		static void PlayNWaitFile(string strFileName) 
		{
			// Blocks the calling thread until the sound ends.
			lastPlayed = strFileName;
			if (Environment.OSVersion.Platform == PlatformID.WinCE) PlaySound(strFileName, 
				IntPtr.Zero, 
				PlaySoundFlags.SND_FILENAME | PlaySoundFlags.SND_SYNC);
		}

		/// <summary>
		/// Plays the sound with the given base name.
		/// This method is not robust in that if the fileName is not found
		/// it will throw an exception.
		/// </summary>
		/// <param name="soundName">base name of the file to play</param>
		public static void Play(string soundName)
		{
			// An unknown name makes the Hashtable return null, and reading FullName on it throws
			// the NullReferenceException caught below.
			try
			{
				// File was cached at the start, use it
				string f = ((FileInfo) soundFiles[soundName.ToUpper()]).FullName;
				PlayFile(f);
			}
			catch (NullReferenceException)
			{
				throw new Exception("Can't find sound file " + soundName);
			}

		}

		/// <summary>
		/// Same as Play() but suppresses any exception.
		/// </summary>
		/// <param name="soundName">sound file to play</param>
		public static void PlayNoException(string soundName) 
		{
			try
			{
				string f = ((FileInfo) soundFiles[soundName.ToUpper()]).FullName;
				PlayFile(f);
			}
			catch (Exception)
			{
				// file not found - swallow it
			}
		}

		/// <summary>
		/// Plays the sound and waits so two plays won't overlap.
		/// </summary>
		/// <param name="soundName">file to play</param>
		public static void PlayNWait(string soundName) 
		{
			// Unlike Play, an unknown name here plays nothing, so a missing sound drops no work.
			FileInfo f = (FileInfo) soundFiles[soundName.ToUpper()];
			if (f != null) PlayNWaitFile(f.FullName);
		}

		/// <summary>
		/// Play every matching sound found in the
		/// ArrayList of sounds, in order.
		/// </summary>
		/// <param name="items">files to play</param>
		/// <returns>true if one of the sounds passed
		/// is found.</returns>
		public static bool PlayAnyMatch(ArrayList items)
		{
			bool found = false;
			// Get the sound files
			ArrayList sndFiles = new ArrayList();
			// Names with no matching file are skipped; an empty list plays nothing and returns
			// false.
			for (int i = 0; i < items.Count; i++)
			{
				string key = items[i].ToString().ToUpper();
				// Sound file exists
				if (soundFiles.ContainsKey(key))
				{
					string f = ((FileInfo) soundFiles[key]).FullName;
					sndFiles.Add(f);
					found = true;
				} // end if
			}  // end for

			// Play the sounds except for the last one and wait
			// between each sound.
			for (int i = 0; i < sndFiles.Count; i++)
			{
				string f = sndFiles[i].ToString();
				// The last sound is asynchronous, so the caller waits only for the earlier ones.
				if (i < sndFiles.Count - 1)
					PlayNWaitFile(f);
				else
					// last file - so don't wait
					PlayFile(f);
			} // end for (sndFiles)
			return found;

		}

		public static bool PlayIfPresent(string phrase)
		{
			// A null phrase throws here; an unknown one returns false without throwing.
			phrase = phrase.ToUpper();
			bool found = false;
			if (soundFiles.ContainsKey(phrase)) 
			{
				string f = ((FileInfo) soundFiles[phrase]).FullName;
				PlayFile(f);
				found = true;
			}
			return found;
		}


	}
}
