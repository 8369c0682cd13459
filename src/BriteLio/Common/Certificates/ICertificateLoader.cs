namespace BriteLio.Common.Certificates;

/// <summary>
/// Imports certificate files (PKCS#12, PEM, DER) into the certificate store. A PKCS#12 file that
/// needs a password is kept as an unconfirmed entry until it is unlocked or deleted.
/// </summary>
public interface ICertificateLoader
{
    ICertificateStore Store { get; }

    /// <summary>
    /// Stores the certificates of a file that opens without a password; a PKCS#12 file is kept as
    /// an unconfirmed entry (Ids) until it is opened. Throws when the data is no certificate file.
    /// </summary>
    CertificateImportResult Import(byte[] data);

    /// <summary>Opens the unconfirmed entry with the password and stores its certificates.</summary>
    CertificateImportResult Import(string unconfirmedId, string password);

    /// <summary>The unconfirmed entries, oldest first.</summary>
    IEnumerable<string> ListUnconfirmed();

    /// <summary>Removes these unconfirmed entries.</summary>
    void Delete(IEnumerable<string> ids);
}
