/*
 * Loads a packaged WAV once and plays it looped on demand. Play discards any earlier instance
 * first, so at most one loop sounds at a time, and Stop disposes it.
 */
using System;
using System.Windows;
using Microsoft.Xna.Framework.Audio;

namespace TimeKeeper
{
  public sealed class MediaRepeater
  {
    #region Property

    private SoundEffect Sound { get; set; }
    private SoundEffectInstance Player { get; set; }

    #endregion

    #region Constructor

    public MediaRepeater(Uri uri)
    {
      Sound = null;
      Player = null;
      SetSource(uri);
    }

    #endregion

    #region Method

    private void SetSource(Uri uri)
    {
      if (Sound != null && !Sound.IsDisposed)
      {
        Sound.Dispose();
        Sound = null;
      }
      // The stream can be closed right away because FromStream reads the whole sound into memory.
      using (var stream = Application.GetResourceStream(uri).Stream)
        Sound = SoundEffect.FromStream(stream);
    }

    public void Play()
    {
      Stop();
      Player = Sound.CreateInstance();
      Player.IsLooped = true;
      Player.Play();
    }

    public void Stop()
    {
      if (Player == null) return;
      if (Player.IsDisposed) return;
      Player.Dispose();
      Player = null;
    }

    #endregion
  }
}
