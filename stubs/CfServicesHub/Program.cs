// Runs the stand-in for FieldTech's back-end server (CfServicesHubServer.cs) until stopped:
// dotnet run --project stubs/CfServicesHub -- --urls http://127.0.0.1:5080
using System;
using FieldTech.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

var app = CfServicesHubServer.Start(new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:5080");
Console.WriteLine("Server stand-in listening on " + string.Join(", ", app.Urls) + CfServicesHubServer.RelUrlBase);
app.WaitForShutdown();
