/*
 * Describes a timeline resource that owns a list of moments, each carrying an event with its own
 * code file. The timeline is also a container: its sub-resources are the moments and their events,
 * which can be listed, looked up by name and removed through it. Any change reported by the moment
 * list makes the timeline re-register itself with the project's watcher, so the watcher's view of
 * the sub-resources stays current. After loading, each moment is given the timeline as parent and
 * goes through its own post-load step.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMTimeline : ResourceBase, IResourceContainer
    {
        private ResourceList<GMMoment> mMomentList = new ResourceList<GMMoment>();

        [DataMember]
        public ResourceList<GMMoment> momentList
        {
            get { return GetValue<ResourceList<GMMoment>>(mMomentList); }

            // The handler is moved from the old list to the new one, so only the current list
            // notifies this timeline; without the unsubscribe, a replaced list would still trigger
            // re-registration.
            set
            {
                // Stop just passing the event on.
                if (mMomentList != null) mMomentList.StopWatchingForChange(OnMomentListChanged);
                SetValueAndAlwaysThrowChange<ResourceList<GMMoment>>(value, ref mMomentList);
                if (mMomentList != null) mMomentList.StartWatchingForChange(OnMomentListChanged);
            }
        }

        private void OnMomentListChanged(object _sender, string _property)
        {
            // Need to catch changing moment events, since it affects the sub resources
            // Workaround is to simply remove and add the the timeline in the watcher
            // (which covers sub resources as well)
            // There shouldn't really be a lot of them.
            if (project != null)
            {
               // Deleting then re-adding the timeline refreshes every moment and event the watcher
               // tracks. It is skipped when the timeline has no project.
               project.Watcher.DeleteResource(this);
               project.Watcher.AddResource(this);
            }
        }

        public override List<string> GetAllFilePaths()
        {
            List<string> result = new List<string> { path };
            foreach (var item in momentList)
            {
                // Each moment adds one entry: its event's directory combined with the event's code
                // file name.
                result.Add(FileIO.PathCombine(item.evnt.GetDirectory(), item.evnt.GetCodePath()));
            }
            return result;
        }

        public override void PostDeserialise(GMProject _project)
        {
            // The base post-load runs first. Each moment then has its parent set before its own
            // post-load step, and RemoveBadReferences runs only after all moments are processed.
            base.PostDeserialise(_project);

            // Some serialized projects are missing a step - Moments need setting the parented.
            foreach (var item in momentList)
            {
                item.parent = this;
                item.PostDeserialise(_project);
            }

            RemoveBadReferences();
        }

        protected override void SetIChangeableOwners()
        {
            if (momentList != null) momentList.Owner = this;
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
            List<ResourceBase> resources = new List<ResourceBase>();
            // The list is flat, with each moment followed by its event, whatever value _recursive
            // has. The caller's sort delegate decides the final order.
            foreach (var item in momentList) { resources.Add(item); resources.Add(item.evnt); }
            return _sort(resources);
        }

        public bool AddResource(ResourceBase _res)
        {
            // Moments cannot be added through the container interface; this always reports
            // failure.
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            foreach (var item in momentList)
            {
                // Matching is by reference, and the method returns straight after Remove, so the
                // loop never continues over the modified list.
                if (_res == item)
                {
                    momentList.Remove(item);
                    return true;
                }
            }
            return false;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // A request for any path other than this timeline's hosted file path is reported as not found.
            if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
            {
                _res = null;
                return false;
            }
            // Names are checked in order: the timeline itself, then for each moment the moment's
            // name and then its event's name; the first match wins.
            if (_resourceName == name) { _res = this;  return true;}
            foreach (var item in momentList)
            {
                if (_resourceName == item.name) { _res = item;  return true;}
                if (_resourceName == item.evnt.name) { _res = item.evnt; return true; }
            }
            _res = null;
            return false;
        }

        public override void Delete()
        {
            // Each moment is deleted before the timeline's own base delete runs.
            if (momentList != null)
            {
                foreach (GMMoment moment in momentList)
                {
                    moment.Delete();
                }
            }
            base.Delete();
        }
    }
}
