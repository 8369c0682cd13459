using System.ComponentModel.DataAnnotations;

namespace BriteLio.Transport.Models.Service;

public class DalroToConConfig : ModelBase
{
    [Range(1, 65535, ErrorMessage = "ERROR_PORT_INVALID")]
    public int Port { get; set; } = 4001;
}
