namespace BriteLio.Transport.Models.EAP;

/// <summary>
/// 802.1X methods. The certificate and network controllers spell them differently; the names
/// with equal values are the same method, so that both agree which certificates it needs:
/// EAP-TLS and PEAP need a root and a client certificate, EAP-TTLS only the root.
/// </summary>
public enum EAPTypes
{
    None = 0,
    EAP_TLS = 1,
    EAPTLS = EAP_TLS,
    PEAP_MSCHAPv2 = 2,
    PEAP = PEAP_MSCHAPv2,
    EAP_TTLS = 3,
    PEAPMSCHAP = EAP_TTLS,
}
