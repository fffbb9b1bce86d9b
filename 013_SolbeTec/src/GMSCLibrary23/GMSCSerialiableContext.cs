namespace GMSCLibrary23
{
    // Passed from the deserialiser to IJsonGMSCDeserialise
    // carries user context for the deserialisation process.
    public struct GMSCUserDeserialisationContext
    {
        /// <summary>
        /// These are structs, so they are copied when passed. Setting UserContextObject on a copy
        /// does not change the caller's value.
        /// </summary>
        public object UserContextObject;
    }

    // Passed from the serialiser to IJsonGMSCSerialise
    // carries user context for the serialisation process.
    public struct GMSCUserSerialisationContext
    {
        public object UserContextObject;
    }
}
