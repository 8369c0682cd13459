using BriteLio.Transport.Models.Mup;

namespace BriteLio.Config.Data.Backend.Mup;

/// <summary>
/// The drivers CUPS has installed, and the search over them.
/// </summary>
public class MupDriverBackend : IMupDriverBackend
{
    private readonly ICupsBackend _cups;

    public MupDriverBackend(ICupsBackend cups)
    {
        _cups = cups;
    }

    public IEnumerable<MupDriverMapping> LoadData()
    {
        return _cups.GetModels();
    }

    /// <summary>
    /// The drivers whose vendor and model text contains every (lower-case) search term; with
    /// forceDriverFilter the terms are matched against the driver name instead.
    /// </summary>
    public IEnumerable<MupDriverItem> GetPrinterToDriverMapping(MupDriverMapping[] mapping, string[] searchList, bool forceDriverFilter)
    {
        var list = new MupDriverList();
        list.AddRange(mapping
            .Where(m => searchList.All((forceDriverFilter ? m.Driver : $"{m.Vendor} {m.Model}").ToLowerInvariant().Contains))
            .Select(m => new MupDriverItem { Vendor = m.Vendor, Model = m.Model, Driver = m.Driver }));
        return list;
    }
}
