namespace BriteLio.Transport.Models.Printing;

/// <summary>
/// A printer to be added to the configuration; it gets a free PrnUIdx and the New flag.
/// </summary>
public class AddPrinter : Printer
{
}
