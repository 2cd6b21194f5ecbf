// Stand-in for the phone's devices: the vibration motor (Microsoft.Devices.VibrateController) and the
// speaker (the XNA framework's Microsoft.Xna.Framework.Audio). Neither is on this machine: each writes one
// line on standard error when it starts and stops buzzing or playing.
using System;
using System.IO;
using System.Text;

namespace Microsoft.Devices
{
  public sealed class VibrateController
  {
    public static VibrateController Default { get; } = new VibrateController();

    /// <summary>
    /// Any duration is accepted and only logged in this stub, unlike the phone's controller, which
    /// throws ArgumentOutOfRangeException for a negative duration or one over five seconds.
    /// </summary>
    public void Start(TimeSpan duration)
    {
      Console.Error.WriteLine("vibration: buzzing for " + duration.TotalMilliseconds + " ms");
    }

    public void Stop()
    {
      Console.Error.WriteLine("vibration: stopped");
    }
  }
}

namespace Microsoft.Xna.Framework.Audio
{
  public sealed class SoundEffect : IDisposable
  {
    private readonly int sampleRate;
    private readonly int dataBytes;

    public bool IsDisposed { get; private set; }

    private SoundEffect(int sampleRate, int dataBytes)
    {
      this.sampleRate = sampleRate;
      this.dataBytes = dataBytes;
    }

    /// <summary>
    /// Takes a PCM WAV (RIFF, WAVE, a "fmt " chunk of format 1, a "data" chunk); anything else is refused.
    /// </summary>
    public static SoundEffect FromStream(Stream stream)
    {
      var reader = new BinaryReader(stream);
      if (ReadTag(reader) != "RIFF") throw new ArgumentException("not a RIFF file");
      reader.ReadInt32();
      if (ReadTag(reader) != "WAVE") throw new ArgumentException("not a WAVE file");
      int sampleRate = 0;
      bool pcm = false;
      while (stream.Position + 8 <= stream.Length)
      {
        var tag = ReadTag(reader);
        var size = reader.ReadInt32();
        if (tag == "fmt ")
        {
          pcm = reader.ReadInt16() == 1;
          reader.ReadInt16();
          sampleRate = reader.ReadInt32();
          reader.ReadBytes(size - 8);
        }
        else if (tag == "data")
        {
          if (!pcm) throw new ArgumentException("not PCM");
          return new SoundEffect(sampleRate, size);
        }
        else
        {
          reader.ReadBytes(size);
        }
      }
      throw new ArgumentException("no PCM data");
    }

    private static string ReadTag(BinaryReader reader)
    {
      return Encoding.ASCII.GetString(reader.ReadBytes(4));
    }

    public SoundEffectInstance CreateInstance()
    {
      return new SoundEffectInstance(dataBytes + " bytes at " + sampleRate + " Hz");
    }

    public void Dispose()
    {
      IsDisposed = true;
    }
  }

  public sealed class SoundEffectInstance : IDisposable
  {
    private readonly string description;
    private bool playing;

    internal SoundEffectInstance(string description)
    {
      this.description = description;
    }

    public bool IsLooped { get; set; }
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Play only logs here, and playing stays set until Dispose, whereas a real instance that is
    /// not looped stops when its sound ends.
    /// </summary>
    public void Play()
    {
      playing = true;
      Console.Error.WriteLine("speaker: playing " + description + (IsLooped ? ", looped" : ""));
    }

    public void Dispose()
    {
      if (playing) Console.Error.WriteLine("speaker: stopped");
      playing = false;
      IsDisposed = true;
    }
  }
}
