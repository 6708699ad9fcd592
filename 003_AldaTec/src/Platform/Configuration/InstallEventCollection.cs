using System;

using AldaTec.ComponentModel;


namespace AldaTec.Platform.Configuration
{
  /// <summary>
  /// Represents a collection of <see cref="InstallEvent"/>.
  /// </summary>
  [Serializable]
  public class InstallEventCollection : ElementCollection<InstallEvent>
  {
    /// <summary>
    /// Every element in the collection uses the given platform settings as its defaults.
    /// </summary>
    internal InstallEventCollection(PlatformSettings defaultSettings)
      : base(defaultSettings)
    {
    }
  }
}
