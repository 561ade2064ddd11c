namespace Xceed.Utils.Threading {
    /// <summary>
    /// A sequential write stream that can also seek and change its size.
    /// </summary>
    internal interface IWriteStream :
        ISequentialWriteStream, ISeekStream {
    }
}
