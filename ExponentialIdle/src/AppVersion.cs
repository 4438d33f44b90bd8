/*
 * Holds the build's display version string and its integer version number.
 */
namespace ExponentialIdle
{
   public static class AppVersion
   {
      public static readonly string VersionString = "1.4.40";
      public static readonly int VersionNumber = 149;
   }
}
