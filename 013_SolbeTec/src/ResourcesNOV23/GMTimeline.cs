/*
 * Timeline resource made of moments, each carrying an event with its own code file. The moment
 * list is watched for changes, and any change removes the timeline from the project's watcher and
 * adds it back, so its index is rebuilt. As a resource container, the timeline exposes its moments
 * and their events for lookup, listing and removal, but AddResource refuses everything.
 * Post-deserialise and delete are passed on to each moment.
 */
using GMCommon;
using GMProject;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMTimeline : ResourceBase, IResourceContainer, IProvideText
{
  ResourceList<GMMoment> mMomentList = new();

  [DataMember]
  public ResourceList<GMMoment> momentList
  {
    get => GetValue(mMomentList);
    set
    {
      // NB: The list has a change handler attached, so we have to manually unhook it before replacing the list, otherwise we get multiple copies of that
      // event handler being called
      mMomentList?.StopWatchingForChange(OnMomentListChanged);
      SetValueAndAlwaysThrowChangeIn(value, ref mMomentList, this, nameof(momentList));
      mMomentList?.StartWatchingForChange(OnMomentListChanged);
    }
  }

  /// <summary>
  /// One link per moment event, ordered by moment value rather than by list order.
  /// </summary>
  IReadOnlyList<DocumentLink> IProvideText.DocumentLinks => momentList.OrderBy(x => x.moment).Select(x => x.evnt.DocumentLink).ToList();
  string IProvideText.CreateNewDocumentCommand => @"gmtimeline_create_new_document";
  string IProvideText.DeleteDocumentCommand => @"gmtimeline_delete_document";
  string IProvideText.DocumentContextMenuCommand => @"gmtimeline_document_context_menu";
  string IProvideText.DocumentLinksSourceProperty => @"momentList";

  /// <summary>
  /// Hooked by the momentList setter. Without a project there is no watcher to update, so nothing
  /// happens.
  /// </summary>
  private void OnMomentListChanged(object _sender, string _property)
  {
    // force a re index of the project
    if (project != null)
    {
      project.Watcher.DeleteResource(this);
      project.Watcher.AddResource(this);
    }
  }

  public override List<string> GetAllFilePaths()
  {
    List<string> result = new()
    {
      path
    };
    // Each moment adds its event's code file, built from the event's directory and code path. An
    // empty list leaves only the timeline's own path.
    foreach (var moment in momentList)
    {
      result.Add(FileIO.PathCombine(moment.evnt.GetDirectory(), moment.evnt.GetCodePath()));
    }
    return result;
  }

  public override void PostDeserialise(GMProject _project)
  {
    // The base runs first. Each moment is then given this timeline as its parent before its own
    // PostDeserialise runs. Bad references are removed only after all moments are set up.
    base.PostDeserialise(_project);
    foreach (GMMoment moment in momentList)
    {
      moment.parent = this;
      moment.PostDeserialise(_project);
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

  public override string GetDirectory(string _name = null) => FileIO.PathCombine("timelines", _name ?? name ?? string.Empty);

  public bool ContainsChildren() => false;
  public bool ContainsSubResources() => true;

  public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
  {
    // The result is a flat list in which each moment is followed by its event, passed through
    // _sort.
    List<ResourceBase> resources = new();
    foreach (GMMoment moment in momentList)
    {
      resources.Add(moment);
      resources.Add(moment.evnt);
    }
    return _sort(resources);
  }

  public bool AddResource(ResourceBase _res) => false;
  public bool RemoveResource(ResourceBase _res)
  {
    foreach (GMMoment moment in momentList)
    {
      if (_res == moment)
      {
        // Returning right after Remove exits the foreach before it moves on over the changed list,
        // which would otherwise throw. Only moments are matched, so passing an event returns
        // false.
        momentList.Remove(moment);
        return true;
      }
    }
    return false;
  }
  public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
  {
    // A request for any path other than this timeline's own hosted file path is answered "not found".
    if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
    {
      _res = null;
      return false;
    }
    // Names are checked in this order: the timeline itself, then for each moment its own name
    // before its event's name. The first match wins.
    if (_resourceName == name)
    {
      _res = this;
      return true;
    }

    foreach (GMMoment instance in momentList)
    {
      if (_resourceName == instance.name)
      {
        _res = instance;
        return true;
      }
      if (_resourceName == instance.evnt.name)
      {
        _res = instance.evnt;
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
      // Each moment is deleted before the timeline's own base delete runs.
      foreach (GMMoment instance in momentList)
      {
        instance.Delete();
      }
    }
    base.Delete();
  }
}
