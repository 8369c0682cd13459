// Stand-in endpoints for the Firmware calls the appliance makes; not the real service.
public static class FirmwareStub
{
    public static void MapFirmware(this WebApplication app)
    {
    }
}
