using BriteLio.Transport.Models.PersonalPrinting;

namespace BriteLio.Config.Data.Backend.PersonalPrinting;

public interface ICardReaderBackend
{
    /// <summary>The card readers currently attached to the device.</summary>
    PPReader[] GetUsbCardReaders();
}
