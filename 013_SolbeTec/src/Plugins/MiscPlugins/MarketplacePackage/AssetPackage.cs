/*
 * Data-contract types describe a package manifest: AssetPackage holds identifying strings and a
 * list of ResourceItem entries, and each entry pairs a resource path and a view path with a type
 * string and a Guid. ErrorResult carries a failure message with at most one argument.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace SolbeTec.Plugins.MiscPlugins.MarketplacePackage
{
    // datacontract type for package json
    [DataContract]
    class AssetPackage
    {
        [DataMember]
        public string name;
        [DataMember]
        public string version;
        [DataMember]
        public string packageID;
        [DataMember]
        public string publisherName;
        [DataMember]
        public string packageType;
        [DataMember]
        public string projectType;

        [DataMember]
        public List<ResourceItem> resources;

        public AssetPackage(string _id, string _name, string _version, string _publisherName)
        {
            packageID = _id;
            name = _name;
            version = _version;
            // A null publisher is stored as an empty string, so this field is never null after
            // construction.
            publisherName = _publisherName != null ? _publisherName : string.Empty;
        }
    }

    [DataContract]
    class ResourceItem
    {
        [DataMember]
        public string resourcePath;
        [DataMember]
        public string viewPath;
        [DataMember]
        public string resourceType;
        [DataMember]
        public Guid id;

        public ResourceItem(string _type, string _resPath, string _viewPath, Guid _id)
        {
            resourcePath = _resPath;
            viewPath = _viewPath;
            resourceType = _type;
            id = _id;
        }
    }

    class ErrorResult
    {
        public string Message;
        public string[] MessageArgs;

        /// <summary>
        /// When `_arg` is null, MessageArgs stays null; otherwise it becomes a one-element array,
        /// so callers must check for null before reading it.
        /// </summary>
        public ErrorResult( string _msg, string _arg=null )
        {
            Message = _msg;
            if ( _arg != null )
            {
                MessageArgs = new string[] { _arg };
            }
        }
    }
}
