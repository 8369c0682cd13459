// Stand-in endpoints for the UniversalPrint calls the appliance makes; not the real service.
public static class UniversalPrintStub
{
    public static void MapUniversalPrint(this WebApplication app)
    {
    }
}
