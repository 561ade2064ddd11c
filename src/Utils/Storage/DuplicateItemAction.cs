/*
 * Three actions for a duplicate item, Replace, Rename and Skip, valued 0, 1 and 2.
 */
namespace Xceed.Utils.Storage
{
  internal enum DuplicateItemAction
  {
    Replace,
    Rename,
    Skip
  }
}
