/*
 * Holds the metadata and script text for one custom theory, with version and release order
 * starting at 1 and permissions empty. IsOfficial defers to the repository's URL check.
 */
using System;

namespace ExponentialIdle
{
   public class CustomTheoryDescriptor
   {
      public static string SdkUrl
      {
         get => "SDK";
      }

      public string Url { get; set; }
      public string Id { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public string Authors { get; set; }
      public string Script { get; set; }
      public int Version { get; set; } = 1;
      public int ReleaseOrder { get; set; } = 1;
      public string Permissions { get; set; } = "";

      public bool IsOfficial
      {
         get => CustomTheoryRepository.IsOfficial(Url);
      }
   }
}
