namespace BriteLio.Transport.Models.Time;

public class TimeSysConfig : ModelBase
{
    public string TimeZone { get; set; } = "UTC";
}
