namespace BriteLio.Transport.Translation;

/// <summary>
/// Keys of the translation tables that the back end answers with.
/// </summary>
public enum TranslationKey
{
    ERROR_INVALID_THEME,
    ERROR_FIRMWARE_DOWNLOAD_FAILED,
    ERROR_BACKUP_DATA_INVALID,
    ERROR_CERT_INVALID_DUPLICATE_THUMBPRINT,
    ERROR_CERT_PASSWORD_INVALID,
    CERTIFICATE_NOT_FOUND,
    FAILED_CERTIFICATE_SERVER,
    InvalidCertificateSelection,
}
