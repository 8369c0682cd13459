namespace BriteLio.Transport.Models.Printing;

/// <summary>
/// How the hub reaches a printer: LPD (NetworkUnix), IPP, raw socket (port 9100) or USB.
/// </summary>
public enum BackendType
{
    NetworkUnix,
    Ipp,
    Socket,
    Usb,
}
