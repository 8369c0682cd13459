using BriteLio.Transport.Models.DiscoverPrinter;

namespace BriteLio.Service.Extensions
{
    /// <summary>
    /// The discovery list's filters: hidden ones, search, sort and paging.
    /// </summary>
    public static class DiscoveredPrinterExtensions
    {
        public static IEnumerable<DiscoveredPrinter> ExcludeHidden(this IEnumerable<DiscoveredPrinter> printers, bool excludeHidden)
        {
            return excludeHidden ? printers.Where(p => !p.Hide) : printers;
        }

        /// <summary>Printers whose name, IP, host name or model contains the text (case-insensitive).</summary>
        public static IEnumerable<DiscoveredPrinter> Search(this IEnumerable<DiscoveredPrinter> printers, string search)
        {
            if (string.IsNullOrWhiteSpace(search))
                return printers;
            var text = search.Trim();
            return printers.Where(p => new[] { p.Name, p.IP, p.HostName, p.Model }
                .Any(value => value != null && value.Contains(text, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Sorted by the filter's SortBy (Name, IP, HostName or Model; Name otherwise).</summary>
        public static IEnumerable<DiscoveredPrinter> Sort(this IEnumerable<DiscoveredPrinter> printers, DiscoverFilter filter)
        {
            Func<DiscoveredPrinter, object> key = filter?.SortBy?.ToLowerInvariant() switch
            {
                "ip" => p => System.Net.IPAddress.TryParse(p.IP, out var ip) ? new Version(string.Join('.', ip.GetAddressBytes().Take(4))) : new Version(),
                "hostname" => p => p.HostName ?? string.Empty,
                "model" => p => p.Model ?? string.Empty,
                _ => p => p.Name ?? string.Empty,
            };
            var comparer = Comparer<object>.Create((a, b) => a is string sa && b is string sb
                ? StringComparer.OrdinalIgnoreCase.Compare(sa, sb)
                : Comparer<object>.Default.Compare(a, b));
            return filter?.Ascend == false ? printers.OrderByDescending(key, comparer) : printers.OrderBy(key, comparer);
        }

        /// <summary>Count printers from Index on; a Count of 0 or less means all.</summary>
        public static IEnumerable<DiscoveredPrinter> Paging(this IEnumerable<DiscoveredPrinter> printers, DiscoverFilter filter)
        {
            var skipped = printers.Skip(Math.Max(filter?.Index ?? 0, 0));
            return filter?.Count > 0 ? skipped.Take(filter.Count) : skipped;
        }
    }
}
