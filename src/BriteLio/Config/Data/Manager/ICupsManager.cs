/*
 * Declares lookups of supported models by model and manufacturer, of printers, and of jobs by an
 * optional state.
 */
namespace BriteLio.Config.Data.Manager;

public interface ICupsManager
{
    List<string> GetSupportedModels(string model, string manufacturer);
    List<string> GetPrinters();
    List<string> GetJobs(int? state);
}
