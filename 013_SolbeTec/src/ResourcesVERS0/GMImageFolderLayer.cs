/*
 * A folder layer holds an ordered list of image layers, any of which may itself be a folder, and
 * acts as a resource container for them. After loading, PostDeserialise points each child's parent
 * at the folder, runs the child's own post-deserialise, and only then removes bad references.
 * Listing and name lookup walk nested folders depth first when asked to recurse, while adding
 * accepts only folder layers. The folder has no path of its own, so GetPath yields an empty
 * string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
	[DataContract]
	public class GMImageFolderLayer : GMImageLayer, IResourceContainer
	{
        /// <summary>
        /// Starts as an empty list, so a freshly built folder can be iterated before anything is
        /// added.
        /// </summary>
        private ResourceList<GMImageLayer> mLayers = new ResourceList<GMImageLayer>();

        [DataMember]
        [InspectableIgnore]
        public ResourceList<GMImageLayer> layers { get { return GetValue<ResourceList<GMImageLayer>>(mLayers); } set { SetValueAndAlwaysThrowChange<ResourceList<GMImageLayer>>(value, ref mLayers); } }

        #region ResourceBase

        public override string GetPath( string _name = null )
        {
            return string.Empty;
        }

        /// <summary>
        /// Each child is given this folder as its parent before its own post-deserialise runs.
        /// Bad references are removed only after every child has been processed.
        /// </summary>
        public override void PostDeserialise( GMProject _project )
        {
            base.PostDeserialise( _project );

            foreach( GMImageLayer lay in layers )
            {
                lay.parent = this;
                lay.PostDeserialise( _project );
            }

            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();

            if( layers != null ) layers.Owner = this;
        }

        #endregion

        #region IResourceContainer

        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// Nested folder contents go in before the nested folder itself, then the sort delegate
        /// runs on the whole list; nested calls sort their own part first. Example: a folder
        /// holding [B, d], where B holds [c], gives the unsorted list [c, B, d] before the final
        /// sort.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources( ContainerSortDelegate _sort, bool _recursive )
        {
            List<ResourceBase> lUnsorted = new List<ResourceBase>();

            foreach( GMImageLayer layer in layers )
            {
                GMImageFolderLayer folder = layer as GMImageFolderLayer;
                if( _recursive && folder != null )
                {
                    lUnsorted.AddRange( folder.GetResources( _sort, _recursive ) );
                }

                lUnsorted.Add( layer );
            }

            return _sort( lUnsorted );
        }

        /// <summary>
        /// Rejects the folder itself and any resource already parented to it. Only folder layers
        /// are added, so a plain image layer returns false. While the project is loading, the
        /// duplicate check is skipped.
        /// </summary>
        public bool AddResource( ResourceBase _res )
        {
            if( _res == this ) return false;
            if( _res.parent == this ) return false;

            GMImageFolderLayer folder = _res as GMImageFolderLayer;
            if( folder != null )
            {
                if( ProjectInfo.IsLoading || layers.Contains( folder ) == false )
                {
                    layers.Add( folder );
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only image layers can be removed here; any other resource returns false.
        /// </summary>
        public bool RemoveResource( ResourceBase _res )
        {
            GMImageLayer layer = _res as GMImageLayer;
            if( layer != null )
            {
                return layers.Remove( layer );
            }

            return false;
        }

        /// <summary>
        /// Checks this folder's own name first, then each child in order. With recursion, a nested
        /// folder is searched fully before its later siblings. The path argument is only handed
        /// down to nested calls, and _res is null on failure.
        /// </summary>
        public bool GetResource( string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res )
        {
            if( _resourceName == this.name )
            {
                _res = this;
                return true;
            }

            foreach( GMImageLayer layer in layers )
            {
                if( _resourceName == layer.name )
                {
                    _res = layer;
                    return true;
                }
                else if( _recursive == true )
                {
                    GMImageFolderLayer folder = layer as GMImageFolderLayer;
                    if( folder != null )
                    {
                        if( folder.GetResource( _resourceName, _resourcePath, _recursive, out _res ) == true )
                        {
                            return true;
                        }
                    }
                }
            }

            _res = null;
            return false;
        }

        #endregion
	}
}
