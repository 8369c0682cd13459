using System.ComponentModel.DataAnnotations;

namespace BriteLio.Transport.Models.Service;

public class DalroToDefConfig : ModelBase
{
    [Range(1, 65535, ErrorMessage = "ERROR_PORT_INVALID")]
    public int Port { get; set; } = 4000;
}
