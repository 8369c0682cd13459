namespace BriteLio.Config.Data.Backend.DalroTo;

public class DalroToBackend : IInternDalroToBackend
{
}
