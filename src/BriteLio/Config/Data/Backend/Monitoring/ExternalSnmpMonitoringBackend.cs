/*
 * Builds one snmpget command line from the printer's SNMP settings and runs it through the host
 * shell on a worker thread. It then maps each requested OID to its value text. Credentials chooses
 * the version and security flags, and Get parses the -Oqn output, where each value line starts
 * with its numeric OID.
 */
using System.Text;
using BriteLio.Common.Hosting;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.Monitoring;

/// <summary>
/// Queries with net-snmp's snmpget: v3 when the config has it on, else v2c with the community.
/// </summary>
public class ExternalSnmpMonitoringBackend : IExternalSnmpMonitoringBackend
{
    private readonly IHost _host;

    public ExternalSnmpMonitoringBackend(IHost host)
    {
        _host = host;
    }

    public Task<Dictionary<string, string>> Get(string address, PrinterSnmpConfig config, IReadOnlyList<string> oids)
    {
        var credentials = Credentials(config);
        if (credentials == null)
            return Task.FromResult<Dictionary<string, string>>(null);

        // An address containing a colon is taken as IPv6 and bracketed; fe80::1 on port 161
        // becomes udp6:[fe80::1]:161.
        var target = address.Contains(':') ? $"udp6:[{address}]:{config.Port}" : $"udp:{address}:{config.Port}";
        // -m '' loads no MIBs and -Oqn prints numeric OIDs with bare values, as the parsing below
        // expects. -t 1 -r 1 limits the wait on a silent device to about two seconds.
        var commandLine = $"snmpget -m '' -t 1 -r 1 -Oqn {credentials} {Shell.Quote(target)} {string.Join(" ", oids)}";
        return Task.Run(() =>
        {
            var result = _host.Shell.Run(commandLine);
            if (!result.Success)
                return null;
            // Each value starts with its OID; a line that doesn't belongs to the value before it.
            var raw = new Dictionary<string, string>();
            string oid = null;
            foreach (var line in result.Output.Split('\n'))
            {
                var space = line.IndexOf(' ');
                // A line starts an entry only when its text before the first space equals a
                // requested OID exactly; lines before the first match are dropped.
                if (space > 0 && oids.Contains(line[..space]))
                    raw[oid = line[..space]] = line[(space + 1)..];
                else if (oid != null)
                    raw[oid] += "\n" + line;
            }
            var values = new Dictionary<string, string>();
            foreach (var (key, text) in raw)
            {
                var value = text.Trim();
                // Objects the device lacks come back as "No Such Object" or "No Such Instance"
                // text and are left out of the result.
                if (value.StartsWith("No Such "))
                    continue;
                // One pair of surrounding quotes is stripped, so "\"Ready\"" becomes Ready; a lone
                // quote character is kept.
                values[key] = value.Length > 1 && value[0] == '"' && value[^1] == '"' ? value[1..^1] : value;
            }
            return values;
        });
    }

    /// <summary>
    /// v3 wins over v1 and sets its security level from the passwords present: no auth password
    /// gives noAuthNoPriv, an auth password alone gives authNoPriv, and both give authPriv. The v1
    /// community is sent as v2c.
    /// </summary>
    private static string Credentials(PrinterSnmpConfig config)
    {
        if (config.V3Enabled && config.V3Config != null)
        {
            var v3 = config.V3Config;
            var text = new StringBuilder("-v3 -u ").Append(Shell.Quote(v3.UserName));
            if (string.IsNullOrEmpty(v3.AuthPassword))
                return text.Append(" -l noAuthNoPriv").ToString();
            text.Append(" -a ").Append(Shell.Quote(v3.AuthProtocol)).Append(" -A ").Append(Shell.Quote(v3.AuthPassword));
            if (string.IsNullOrEmpty(v3.PrivPassword))
                return text.Append(" -l authNoPriv").ToString();
            return text.Append(" -l authPriv -x ").Append(Shell.Quote(v3.PrivProtocol)).Append(" -X ").Append(Shell.Quote(v3.PrivPassword)).ToString();
        }
        if (config.V1Enabled && config.V1Config != null)
            return "-v2c -c " + Shell.Quote(config.V1Config.Community);
        return null;
    }

}
