
/*
 * Adds an extension that puts middleware of type IHeaderWriterMiddleware into the application's
 * request pipeline.
 */
namespace BriteLio.Service
{
    public static class HeadWriterRegister
    {
        public static void UseHeaderWriterMiddleware(this IApplicationBuilder builder)
        {
            builder.UseMiddleware<IHeaderWriterMiddleware>();
        }
    }
}
