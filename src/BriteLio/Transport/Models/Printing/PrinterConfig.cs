using Newtonsoft.Json;

namespace BriteLio.Transport.Models.Printing;

public class PrinterConfig : ModelBase, ICloneable
{
    public IEnumerable<Printer> Printers { get; set; } = new List<Printer>();

    /// <summary>A deep copy.</summary>
    public object Clone()
    {
        return JsonConvert.DeserializeObject<PrinterConfig>(JsonConvert.SerializeObject(this));
    }
}
