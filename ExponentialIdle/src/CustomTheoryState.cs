/*
 * Records saved progress for one custom theory: its identity, an opaque state string, completion
 * (-1 until set), best tau, current and previous version, release order and flags. TheoryFlags
 * uses separate bits, so achievements and story chapters can be marked together.
 */
using System;

namespace ExponentialIdle
{
   public class CustomTheoryState
   {
      [Flags]
      public enum TheoryFlags
      {
         None = 0,
         HasAchievements = 1,
         HasStoryChapters = 1 << 1
      }

      public string Url { get; set; }
      public string Id { get; set; }
      public string Name { get; set; }

      public string State { get; set; }
      public int Completion { get; set; } = -1;
      public BigNumber Tau { get; set; } = null;
      public int PreviousVersion { get; set; } = 1;
      public int Version { get; set; } = 1;
      public int ReleaseOrder { get; set; } = 1;
      public CustomTheoryState.TheoryFlags Flags { get; set; } = CustomTheoryState.TheoryFlags.None;

      public bool IsOfficial
      {
         get => CustomTheoryRepository.IsOfficial(Url);
      }
   }
}
