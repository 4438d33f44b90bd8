/*
 * Builds custom-theory repository URLs from a prefix read from an environment variable, falling
 * back to a built-in default when it is unset, and classifies a theory URL as official or as
 * coming from the repository. Release URLs embed the app version string and beta URLs use the main
 * branch. UseBetaUrl chooses between the two for RepositoryUrl and RepositoryJsonFile. The two
 * checks match release and tag paths through a wildcard mask and accept beta paths only while
 * UseBetaUrl is set.
 */
using System;

namespace ExponentialIdle
{
   public static class CustomTheoryRepository
   {
      public static bool UseBetaUrl { get; set; } = false;

      public static readonly string RepositoryUrlPrefix = Environment.GetEnvironmentVariable("CUSTOM_THEORY_REPOSITORY_URL") ?? "https://raw.githubusercontent.com/solvevel/custom-theories/";
      public static readonly string RepositoryUrlBeta = $"{RepositoryUrlPrefix}main/";
      public static readonly string RepositoryUrlRelease = $"{RepositoryUrlPrefix}v{ AppVersion.VersionString}/";
      public static readonly string RepositoryOfficialFolder = "official/";
      public static readonly string RepositorySeasonsFolder = "seasons/";
      public static readonly string RepositoryOfficialUrlBeta = $"{RepositoryUrlBeta}{RepositoryOfficialFolder}";
      public static readonly string RepositoryOfficialUrlRelease = $"{RepositoryUrlRelease}{RepositoryOfficialFolder}";

      public static string RepositoryUrl
      {
         get => UseBetaUrl ? RepositoryUrlBeta : RepositoryUrlRelease;
      }
      public static string RepositoryJsonFile
      {
         get => (UseBetaUrl ? RepositoryUrlBeta : RepositoryUrlRelease) + "theories.json";
      }

      public static bool IsOfficial(string url)
      {
         // Both the plain release path and its refs/tags form are accepted. Each asterisk matches
         // exactly one character, so each wildcard slot takes one character of the URL.
         string releaseOfficialPrefix = RepositoryUrlPrefix + "v1.4.**/" + RepositoryOfficialFolder;
         string tagRefOfficialPrefix = RepositoryUrlPrefix + "refs/tags/v1.4.**/" + RepositoryOfficialFolder;

         return StartsWith(url, releaseOfficialPrefix)
            || StartsWith(url, tagRefOfficialPrefix)
            || UseBetaUrl && url.StartsWith(RepositoryOfficialUrlBeta);
      }

      public static bool IsFromRepository(string url)
      {
         string releasePrefix = RepositoryUrlPrefix + "v1.4.**/";
         string tagRefPrefix = RepositoryUrlPrefix + "refs/tags/v1.4.**/";

         return StartsWith(url, releasePrefix)
            || StartsWith(url, tagRefPrefix)
            || UseBetaUrl && url.StartsWith(RepositoryUrlBeta);
      }

      /// <summary>
      /// Compares value against mask position by position, where '*' matches any single character.
      /// It returns false if value ends before the mask does and ignores anything in value past the
      /// mask's end, so an empty mask matches any string.
      /// </summary>
      private static bool StartsWith(string value, string mask)
      {
         for (int i = 0; i < mask.Length; i++)
         {
            if (i >= value.Length)
               return false;
            if (mask[i] != '*' && mask[i] != value[i])
               return false;
         }

         return true;
      }
   }
}
