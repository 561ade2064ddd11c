/*
 * Three public orders for central directory headers, Default, Fast and Physical, valued 0 to 2.
 */
namespace Xceed.Zip {
    public enum CentralDirectoryHeaderOrder {
        Default,
        Fast,
        Physical
    };
}
