// Stand-in endpoints for the PersonalPrinting calls the appliance makes; not the real service.
public static class PersonalPrintingStub
{
    public static void MapPersonalPrinting(this WebApplication app)
    {
    }
}
