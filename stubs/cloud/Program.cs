// Stand-in for the cloud services the appliance reaches (firmware versions, the ezeep connector
// service, universal-print sign-in and registration, personal printing servers). It answers only
// the calls the program makes, on 127.0.0.1. It is not the real service.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.MapFirmware();
app.MapEzeep();
app.MapUniversalPrint();
app.MapPersonalPrinting();
app.Run();
