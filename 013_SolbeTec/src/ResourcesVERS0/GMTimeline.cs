/*
 * Models a timeline resource whose moments each carry an event, and lets the project tree treat it
 * as a container of those moments and their events. Setting momentList moves the change handler
 * from the old list to the new one, and any change in the list makes the project's watcher drop
 * and re-add the timeline. After loading, each moment is linked back to the timeline and then
 * deserialised, and bad references are removed. Lookup, removal and deletion walk momentList,
 * while AddResource returns false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.Inspector;

// GMTimeline, which ResourcesVERS0 lacks, taken from the AUG23 model (src/ResourcesAUG23), where it shares a file with other classes.
namespace SolbeTec.Resources
{
    [DataContract]
    public class GMTimeline : ResourceBase, IResourceContainer
    {
        ResourceList<GMMoment> mMomentList = new ResourceList<GMMoment>();

        [DataMember]
        public ResourceList<GMMoment> momentList
        {
            get => Changeable.GetValue(mMomentList);
            // Unhooking the old list first stops a replaced list from still refreshing the tree;
            // the new list is then watched for every property through the wildcard.
            set
            {
                mMomentList?.StopWatchingForChange(OnMomentListChanged, Changeable.Wildcard);
                Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mMomentList, this, nameof(momentList));
                mMomentList?.StartWatchingForChange(OnMomentListChanged, Changeable.Wildcard);
            }
        }

        /// <summary>
        /// Deleting and re-adding the timeline in the watcher rebuilds its whole entry; a timeline
        /// outside a project has nothing to refresh.
        /// </summary>
        private void OnMomentListChanged(object _sender, string _property)
        {
            //refresh the whole tree if someone adds/removes a moment list
            if (project != null)
            {
                project.Watcher.DeleteResource(this);
                project.Watcher.AddResource(this);
            }
        }

        public override List<string> GetAllFilePaths()
        {
            // The timeline's own file comes first, followed by one code file per moment, taken
            // from that moment's event.
            List<string> result = [path];

            foreach (GMMoment moment in momentList)
            {
                result.Add(FileIO.PathCombine(moment.evnt.GetDirectory(), moment.evnt.GetCodePath()));
            }

            return result;
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            //moments point back to their owner.
            foreach (var m in momentList)
            {
                // The owner is set before the moment's own PostDeserialise, so that call runs with
                // its parent already in place.
                m.parent = this;
                m.PostDeserialise(_project);
            }
            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            if (momentList != null)
            {
                momentList.Owner = this;
            }
        }

        public override string GetDirectory(string _name = null)
        {
            return FileIO.PathCombine("timelines", _name ?? name ?? string.Empty);
        }

        public bool ContainsChildren()
        {
            return false;
        }

        public bool ContainsSubResources()
        {
            return true;
        }

        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            // Each moment is followed by its event, so n moments give 2n entries, which are passed
            // to _sort.
            List<ResourceBase> resources = [];
            foreach (var moment in momentList)
            {
                resources.Add(moment);
                resources.Add(moment.evnt);
            }
            return _sort(resources);
        }

        public bool AddResource(ResourceBase _res)
        {
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            foreach (var moment in momentList)
            {
                if (_res == moment)
                {
                    // Returning straight after Remove stops the foreach from going on over a list
                    // it has just changed; only moments match, never their events.
                    momentList.Remove(moment);
                    return true;
                }
            }
            return false;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A lookup by any path other than this timeline's hosted file finds nothing.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }

            // The timeline's name is checked first, then each moment's name before that moment's
            // event; the first match wins.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }

            foreach (GMMoment moment in momentList)
            {
                if (_resourceName == moment.name)
                {
                    _res = moment;
                    return true;
                }
                else if (_resourceName == moment.evnt.name)
                {
                    _res = moment.evnt;
                    return true;
                }
            }
            _res = null;
            return false;
        }

        public override void Delete()
        {
            if (momentList != null)
            {
                // The moments are deleted before the timeline itself.
                foreach (GMMoment moment in momentList)
                {
                    moment.Delete();
                }
            }
            base.Delete();
        }
    }
}
