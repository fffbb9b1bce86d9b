/*
 * Newtonsoft converters that serialize resource references as small link targets instead of whole
 * objects. Writing emits a resource's name and link path, plus its link for single references.
 * Reading turns each valid target into a ResourceLocator built from the JSON path and records it
 * with ProjectInfo.AddIdReferenceLink. Single references that carry a link also get a new instance
 * created and registered with ProjectInfo.Loading. UndoConverter narrows ConverterBase to
 * IUndoCommand types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.Resources
{
    public sealed class ResourceLinkConverter : JsonConverter
    {
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {


            ResourceBase res = value as ResourceBase;

            // Only these three fields are written, not the resource's own data.
            ResourceLinkTarget target = new ResourceLinkTarget()
            {
                name = res.name,
                path = res.LinkPath(),
                link = res.link
            };

            serializer.Serialize(writer, target);

        }

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
           
            // Current position in structure
            string input = reader.Path.Replace('[', '/').Replace("]", "").Replace('.', '/');
            // The path is captured before Deserialize moves the reader. Example: "rooms[2].layer"
            // becomes "rooms/2/layer", giving depth 3; a bare property name gives depth 1.
            int depth = input.Split(['/'], StringSplitOptions.RemoveEmptyEntries).Length;

            // Deserialize
            ResourceLinkTarget target = serializer.Deserialize<ResourceLinkTarget>(reader);

            // Validity Check
            if (target != null && !string.IsNullOrWhiteSpace(target.name) && !string.IsNullOrWhiteSpace(target.path))
            {
                IChangeable? owner = serializer.Context.Context as IChangeable;
                // The last flag is true only for a top-level property whose owner is a
                // ResourceBase.
                ResourceLocator locator = new ResourceLocator(owner, input, owner is ResourceBase && depth == 1);


                if (!string.IsNullOrWhiteSpace(target.link))
                {
                    // Instantiate
                    var result = locator.GetProperty();
                    // The instance is created from the declared property type that the locator
                    // finds, not from anything in the JSON.
                    ResourceBase instance = result?.Item2 == null ? null : ResourceActivator.CreateInstance(result.Item2.PropertyType, null) as ResourceBase;

                    if (instance != null)
                    {
                        instance.name = target.name;
                        instance.link = target.link;
                    }

                    // Set value
                    if (result != null && instance != null)
                    {
                        // Assigned only when the instance's type is the property type or derives
                        // from it.
                        if (instance.GetType() == result.Item2?.PropertyType || instance.GetType().IsSubclassOf(result.Item2?.PropertyType))
                        {
                            result.Item2.SetValue(result.Item1, instance);

                            ProjectInfo.Loading.AddResource(instance);
                            ProjectInfo.Loading.AddResourceToStorage(instance, true);

                        }
                    }
                }

                // Record reference
                ProjectInfo.AddIdReferenceLink(locator, target.name, target.path);
            }

            // The converter itself yields null; the reference survives only through the recorded
            // link.
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(ResourceBase).IsAssignableFrom(objectType);
        }

     
    }
    // Stores a reference key into the main reference table
    public sealed class ResourceLinkListConverter<T> : JsonConverter where T : ResourceBase
    {
        public override bool CanRead { get { return true; } }
        public override bool CanWrite { get { return true; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
           
            IList list = value as IList;
            if (list != null)
            {
                // Each element becomes a name and path pair; link is not written for list entries.
                var ListTargets = list.OfType<ResourceBase>()
                    .Select(res => new ResourceLinkTarget
                    {
                        name = res.name,
                        path = res.LinkPath(),
                        
                    }).ToList();

                serializer.Serialize(writer, ListTargets);
            }
            else
            {
                serializer.Serialize(writer, null);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            

            var Targets = serializer.Deserialize<List<ResourceLinkTarget>>(reader);

            
            IList<T> existingList = existingValue as IList<T>;
            // Counts only valid targets, so each locator index matches the number of placeholders
            // already added to existingList.
            int i = 0;
            foreach (var target in Targets ?? Enumerable.Empty<ResourceLinkTarget>())
            {
                // Validity Check
                if (target != null && !string.IsNullOrWhiteSpace(target.name) && !string.IsNullOrWhiteSpace(target.path))
                {
                    ProjectInfo.AddIdReferenceLink(
                        new ResourceLocator
                        (
                            serializer.Context.Context as ResourceBase,
                            reader.Path.Replace('[', '/').Replace("]", "").Replace('.', '/') + "/" + i++, false
                        ),

                        target.name, target.path
                    );
                    // One null placeholder is appended per recorded target, so the list grows in
                    // step with i.
                    existingList.Add(null);
                }
            }
            // Returns the same list instance it filled, not a new one.
            return existingValue;

        }

       

        public override bool CanConvert(Type objectType)
        {
            // Accepts any IList type; the element type T is not checked here.
            return typeof(IList).IsAssignableFrom(objectType);
        }
    }

    public class UndoConverter : ConverterBase
    {
        public override bool CanConvert(Type o)
        {
            return typeof(IUndoCommand).IsAssignableFrom(o);
        }
    }
}
