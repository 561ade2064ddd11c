namespace Xceed.Utils.Licensing
{
  /// <summary>
  /// The products a licence key can name; a key spells the member's name.
  /// </summary>
  internal enum LicenseProduct
  {
    XceedZipNET,
    XceedZipNETSfx,
    XceedFtpNET,
    XceedGridNET,
    XceedInputValidatorNET
  }
}
