// Prints the feature name of the FeatureEnum value named on the command line, e.g.
// dotnet run -- VirtualPrivateNetworksController_Start
using PRIDALIN.RalteRio.Enums;

if (args.Length != 1 || !Enum.TryParse<FeatureEnum>(args[0], ignoreCase: true, out var feature))
{
    Console.Error.WriteLine("Usage: dotnet run -- <FeatureEnum value name or number>");
    return 1;
}

Console.WriteLine(feature.ToFeatureName());
return 0;
