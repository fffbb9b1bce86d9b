/*
 * Image layer that groups other image layers and exposes them through the resource-container
 * interface. After a load it re-parents and post-deserialises each child, recursing through nested
 * folders, and then removes bad references. Lookups walk the children by name. Listing flattens
 * them depth first and applies a sort supplied by the caller. Adding accepts only sub-folders,
 * while removing accepts any image layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using GMSCLibrary23;
using Newtonsoft.Json;
using GMSPluginInterfaces23;

namespace SolbeTec.ResourcesAUG23
{
        [DataContract]
		public class GMImageFolderLayer : GMImageLayer, IResourceContainer
        {
            /// <summary>
            /// Child layers, which may be plain image layers or nested folders.
            /// </summary>
            private ResourceList<GMImageLayer> mLayers = new ResourceList<GMImageLayer>();
            #region Serialised Properties
            [DataMember]
            [InspectableIgnore]
            public ResourceList<GMImageLayer> layers
            {
                get
                {
                    return GetValue(mLayers, "layers");
                }
                set
                {
                    SetValueAndAlwaysThrowChange(value, ref mLayers, "layers");
                }
            }
            #endregion
            public override string GetPath(string _name = null)
            {//Override to prevent unnecessary stuff in the path.
                return string.Empty;
            }
            #region Methods

            public override void PostDeserialise(GMProject _project)
            {
                base.PostDeserialise(_project);

                // Children get this folder as their parent. Recursion through nested folders does
                // the same, so every layer's parent is the folder that holds it.
                foreach (var l in layers)
                {
                    l.parent = this;
                    l.PostDeserialise(_project);
                }

                // Runs only after every child, nested folders included, has finished its own
                // post-deserialise.
                RemoveBadReferences();
            }

            protected override void SetIChangeableOwners()
            {
                base.SetIChangeableOwners();

                if (layers != null)
                {
                    layers.Owner = this;
                }
            }
            /// <summary>
            /// Fixed answers: no children, but sub-resources, which are the entries of layers.
            /// </summary>
            public bool ContainsChildren()
            {
                return false;
            }

            public bool ContainsSubResources()
            {
                return true;
            }
            
            /// <summary>
            /// With _recursive set, flattens depth first: a sub-folder's contents come before the sub-folder itself.
            /// _sort runs on each level's list. For folder A holding folder B, where B holds layer
            /// c, B yields sorted [c, B] and A sorts that same set again.
            /// </summary>
            public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
            {
                List<ResourceBase> list = new List<ResourceBase>();
                foreach (var res in layers)
                {
                    var subFolder = res as GMImageFolderLayer;
                    if (_recursive && subFolder != null)
                    {
                        list.AddRange(subFolder.GetResources(_sort, _recursive));
                    }

                    list.Add(res);
                }

                // The result is whatever _sort returns, so the caller decides the order and any
                // filtering.
                return _sort(list);
            }

            /// <summary>
            /// Rejects this folder itself and anything whose parent is already this folder. Accepts
            /// only GMImageFolderLayer; a plain image layer returns false. The added folder's
            /// parent is not assigned here.
            /// </summary>
            public bool AddResource(ResourceBase _res)
            {
                if (_res == this)
                {
                    return false;
                }

                if (_res.parent == this)
                {
                    return false;
                }

                GMImageFolderLayer subFolder = _res as GMImageFolderLayer;
                if (subFolder != null)
                {
                    // While the project is loading, the Contains check is skipped, so the same
                    // folder can be added twice. At other times, a folder already in layers
                    // returns false.
                    if (ProjectInfo.IsLoading || !layers.Contains(subFolder))
                    {
                        layers.Add(subFolder);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Only image layers can be removed this way. Anything else returns false.
            /// </summary>
            public bool RemoveResource(ResourceBase _res)
            {
                var imageFolder = _res as GMImageLayer;
                return imageFolder != null && layers.Remove(imageFolder);
            }

            /// <summary>
            /// Matches by name only. It checks this folder's own name first, then each child in
            /// order, comparing a child's name before recursing into it when that child is a
            /// folder. The first match wins. Example: folder A holds [x, B] and B holds y.
            /// Searching "y" checks A, x, B, then y inside B.
            /// </summary>
            public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
            {
                if (_resourceName == name)
                {
                    _res = this;
                    return true;
                }

                foreach (var layer in layers)
                {
                    if (_resourceName == layer.name)
                    {
                        _res = layer;
                        return true;
                    }
                    if (_recursive)
                    {
                        var imageFolderLayer= layer as GMImageFolderLayer;
                        if (imageFolderLayer != null && imageFolderLayer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                        {
                            return true;
                        }
                    }
                }
                // Assigned on the not-found path because an out parameter must be set before
                // returning.
                _res = null;
                return false;
            }
            #endregion
        }
}
