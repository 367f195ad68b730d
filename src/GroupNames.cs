/*
 * Holds six fixed group-name constants, each equal to its own identifier's text.
 */
namespace TelteTix {
  public static class GroupNames {
    public const string All = "All";
    public const string YesPlayLove = "YesPlayLove";
    public const string ArtPlayLove = "ArtPlayLove";
    public const string KidPlayLove = "KidPlayLove";
    public const string Test = "Test";
    public const string Spare = "Spare";
  }
}
