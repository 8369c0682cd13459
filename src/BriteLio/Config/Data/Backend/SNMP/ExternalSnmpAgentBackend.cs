/*
 * Renders an SnmpAgentConfig into snmpd configuration text, writes it with owner-only read and
 * write permission (0600), then restarts or stops the agent unit. SaveData takes the proxy switch
 * from the stored manager settings. ExternalSnmpManagerBackend instead passes the stored agent
 * settings with a new switch, so either save rewrites the whole file.
 */
using System.Text;
using BriteLio.Config.Hosting;
using BriteLio.Transport.Models.SNMP;

namespace BriteLio.Config.Data.Backend.SNMP;

/// <summary>
/// Writes the device agent's (net-snmp snmpd) configuration file that the setting
/// SnmpAgentConfigPath names, and restarts the agent through systemctl.
/// </summary>
public class ExternalSnmpAgentBackend : IExternalDataBackend<SnmpAgentConfig>, IExternalSnmpAgentBackend
{
    public const string AgentUnit = "snmpd";

    private readonly ISettings _settings;
    private readonly IHost _host;
    private readonly IInternalSnmpManagerBackend _managerSettings;

    public ExternalSnmpAgentBackend(ISettings settings, IHost host, IInternalSnmpManagerBackend managerSettings)
    {
        _settings = settings;
        _host = host;
        _managerSettings = managerSettings;
    }

    public void SaveData(SnmpAgentConfig data)
    {
        // ProxyEnabled comes from the stored manager settings, so saving agent settings keeps the
        // current proxy switch in the file.
        Apply(data, _managerSettings.LoadData().ProxyEnabled);
    }

    public void Apply(SnmpAgentConfig agent, bool proxyEnabled)
    {
        var path = _settings.SnmpAgentConfigPath;
        _host.FileSystem.WriteAllText(path, Render(agent, proxyEnabled));
        // The file holds the community string and the v3 passwords.
        _host.FileSystem.Chmod(path, 0b110_000_000);

        // The unit is restarted while either version is on. With both off it is stopped, even with
        // proxyEnabled set, and the written file stays in place.
        var on = agent.V1Enabled || agent.V3Enabled;
        var result = _host.Shell.Run($"systemctl {(on ? "restart" : "stop")} {AgentUnit}");
        if (!result.Success)
            throw new CommandException("ERROR_SNMP_AGENT_RESTART");
    }

    private static string Render(SnmpAgentConfig agent, bool proxyEnabled)
    {
        var text = new StringBuilder("# SNMP agent configuration, written by the hub; changes here are overwritten.\n");
        if (agent.V1Enabled && agent.V1Config != null)
        {
            text.Append(agent.V1Config.WriteRight ? "rwcommunity " : "rocommunity ")
                .Append(agent.V1Config.Community).Append(" default\n");
        }
        var v3 = agent.V3Config;
        if (agent.V3Enabled && v3 != null)
        {
            text.Append("createUser ").Append(v3.UserName);
            // The level follows the passwords: auth needs AuthPassword, and priv needs both
            // passwords. A PrivPassword without an AuthPassword is not written and gives noauth.
            var level = "noauth";
            if (!string.IsNullOrEmpty(v3.AuthPassword))
            {
                text.Append(' ').Append(v3.AuthProtocol).Append(' ').Append(v3.AuthPassword);
                level = "auth";
                if (!string.IsNullOrEmpty(v3.PrivPassword))
                {
                    text.Append(' ').Append(v3.PrivProtocol).Append(' ').Append(v3.PrivPassword);
                    level = "priv";
                }
            }
            // For user ops with only an auth password and WriteRight false, this renders
            // 'createUser ops AUTHPROTO AUTHPASS' and then 'rouser ops auth'.
            text.Append('\n').Append(v3.WriteRight ? "rwuser " : "rouser ").Append(v3.UserName).Append(' ').Append(level).Append('\n');
        }
        // The proxy lets the hub's printer sub-agents answer through this agent (AgentX master).
        if (proxyEnabled)
            text.Append("master agentx\n");
        return text.ToString();
    }
}
