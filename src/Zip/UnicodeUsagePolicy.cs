/*
 * Two policies, Always valued 0 and NonASCIIOnly valued 1.
 */
namespace Xceed.Zip
{
  public enum UnicodeUsagePolicy
  {
    Always,
    NonASCIIOnly
  }
}
