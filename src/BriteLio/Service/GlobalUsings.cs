global using IHost = BriteLio.Config.Hosting.IHost;
global using BriteLio.Transport.Models.Tasks;
