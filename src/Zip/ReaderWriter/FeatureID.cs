/*
 * Declares only NoFeatureSpecified, valued 0, and is a different type from Xceed.Zip.FeatureID
 * even though they share a name.
 */
namespace Xceed.Zip.ReaderWriter {
    internal enum FeatureID {
        NoFeatureSpecified = 0
    }; // ENUM FEATUREID
}
