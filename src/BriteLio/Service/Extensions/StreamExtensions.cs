using System.Text;

namespace BriteLio.Service.Extensions;

public static class StreamExtensions
{
    /// <summary>
    /// The strings, written one after another in the given encoding, as a readable stream at
    /// position 0.
    /// </summary>
    public static Stream Stream(this IEnumerable<string> lines, Encoding encoding)
    {
        var stream = new MemoryStream();
        foreach (var line in lines)
        {
            var bytes = encoding.GetBytes(line);
            stream.Write(bytes, 0, bytes.Length);
        }
        stream.Position = 0;
        return stream;
    }
}
