namespace BriteLio.Common.Certificates;

public class CertificateImportResult
{
    /// <summary>The file was opened; its unconfirmed entry (Ids) can be deleted.</summary>
    public bool IsSuccess { get; set; }
    /// <summary>Every certificate of the file was already stored.</summary>
    public bool IsDuplicate { get; set; }
    public IEnumerable<string> Ids { get; set; } = Array.Empty<string>();
}
