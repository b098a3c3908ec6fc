// Stand-in for the Lexware Office public REST API: starts the in-memory server
// (dotnet run --project stubs/LexwareApi -- --urls http://127.0.0.1:5081 --ApiKey <key>).

using LexwareApi;

LexwareApiServer.Build(args).Run();
