// Stand-in for the VPN service's HTTP API. Start it with: dotnet run -- --urls http://127.0.0.1:5080
VpnApi.VpnApiServer.Build(args).Run();
