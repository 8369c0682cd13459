namespace BriteLio.Transport.Models.Time;

/// <summary>
/// The stored time settings: the time server part and the local system time part.
/// </summary>
public class TimeConfig : ModelBase
{
    public TimeNtpConfig Ntp { get; set; } = new TimeNtpConfig();
    public TimeSysConfig Sys { get; set; } = new TimeSysConfig();
}
