/*
 * A list of MupDriverItem entries with no members of its own.
 */
namespace BriteLio.Transport.Models.Mup;

public class MupDriverList : List<MupDriverItem>
{
}
