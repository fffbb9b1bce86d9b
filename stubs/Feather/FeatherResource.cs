// Stand-in for the Feather GML engine: the type of the project resource a token, script or
// context belongs to. Until the 013 resource model (SolbeTec.Resources) builds, it is any object;
// once it does, this alias becomes SolbeTec.Resources.ResourceBase (see Feather.csproj).
global using FeatherResource = object;
