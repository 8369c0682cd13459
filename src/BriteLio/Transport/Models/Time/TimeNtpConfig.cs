namespace BriteLio.Transport.Models.Time;

public class TimeNtpConfig : ModelBase
{
    public bool UseNtp { get; set; } = true;
    public string Server { get; set; } = "pool.ntp.org";
}
