/*
 * Three string identifiers, ProgressBar, Title and CurrentFolder, valued 0 to 2.
 */
namespace Xceed.Zip.Sfx
{
  public enum DialogStrings
  {
    ProgressBar,
    Title,
    CurrentFolder
  } ;
}
