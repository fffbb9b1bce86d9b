/*
 * Data-contract types that describe an asset package and its resource entries for serialization.
 * AssetPackage's constructor fills the id, name, version and publisher. packageType, projectType
 * and resources stay null until something assigns them. ResourceItem pairs a resource path and a
 * view path with a type string and a Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.User.Packaging;

namespace SolbeTec.Plugins.LocalPackage
{
    [DataContract]
    internal class AssetPackage
    {
        [DataMember] public string name;
        [DataMember] public string version;
        [DataMember] public string packageID;
        [DataMember] public string publisherName;
        [DataMember] public string packageType;
        [DataMember] public string projectType;
        [DataMember] public List<ResourceItem> resources;

        public AssetPackage(string _id, string _name, string _version, string _publisherName)
        {
            packageID = _id;
            name = _name;
            version = _version;
            // A null publisher becomes an empty string, so a package built through this
            // constructor never serializes a null publisherName.
            publisherName = _publisherName ?? string.Empty;
        }
    }

    [DataContract]
    internal class ResourceItem
    {
        [DataMember] public string resourcePath;
        [DataMember] public string viewPath;
        [DataMember] public string resourceType;
        [DataMember] public Guid id;

        public ResourceItem(string _type, string _resPath, string _viewPath, Guid _id)
        {
            resourcePath = _resPath;
            viewPath = _viewPath;
            resourceType = _type;
            id = _id;
        }
    }

}
