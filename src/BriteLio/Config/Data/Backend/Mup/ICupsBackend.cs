using BriteLio.Transport.Models.Mup;

namespace BriteLio.Config.Data.Backend.Mup;

/// <summary>
/// The lists the device's CUPS server keeps: drivers, queues and jobs.
/// </summary>
public interface ICupsBackend
{
    IEnumerable<MupDriverMapping> GetModels();
    List<string> GetPrinters();
    List<string> GetJobs(int? state);
}
