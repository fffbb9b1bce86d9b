// Stand-in for the Feather GML engine: the type of the project resource a token, script or
// context belongs to: a resource of the 013 resource model.
global using FeatherResource = SolbeTec.Resources.ResourceBase;
