/*
 * Pairs a name string with a value string; Theory.QuaternaryValues holds a list of these, built
 * lazily by subclasses.
 */
namespace ExponentialIdle
{
   public class QuaternaryEntry
   {
      public string Name
      {
         get;
         set;
      }

      public string Value
      {
         get;
         set;
      }

      public QuaternaryEntry()
      {
      }

      public QuaternaryEntry(string name, string value)
      {
         Name = name;
         Value = value;
      }
   }
}
