/*
 * Contract that exposes a single Changed event of type ChangedEventHandler.
 */
namespace Xceed.Zip.Sfx {
    internal interface INotifyChanges {
        #region Events

        #region Changed
        event ChangedEventHandler Changed;
        #endregion

        #endregion
    }
}
