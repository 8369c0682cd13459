// Stand-in endpoints for the Ezeep calls the appliance makes; not the real service.
public static class EzeepStub
{
    public static void MapEzeep(this WebApplication app)
    {
    }
}
