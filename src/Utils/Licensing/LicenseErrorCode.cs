namespace Xceed.Utils.Licensing
{
  /// <summary>
  /// Why a licence key was refused; None when it was accepted.
  /// </summary>
  internal enum LicenseErrorCode
  {
    None,
    EmptyKey,
    WrongLicensee,
    MalformedKey,
    WrongProduct,
    WrongVersion,
    InvalidSignature
  }
}
