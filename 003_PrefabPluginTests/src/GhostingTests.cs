/*
 * Defines a test resource type with hand-written JSON read and write routines for the GMSC
 * serialiser, plus a string helper for normalising line endings. Write emits a tagged record with
 * %Name, OutwardLinks and an optional parent field, turning resource references into symbolic
 * links. Parse reads the same fields in the same order and keeps the symbolic data, handing the
 * reader callbacks that later turn it back into OutwardLinks and parent.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using GMSCJsonLibrary;
using Microsoft.VisualStudio.TestPlatform.ObjectModel;
using SerialisationCompiledCode;
using Xunit;
using SolbeTec.Resources.FastSerialisation;
using Assert = Xunit.Assert;
using PrefabPluginTests.Library;

namespace PrefabPluginTests
{
    [DataContract]
    public class GMTestResource : SolbeTec.Resources.ResourceBase
    {
        public System.Collections.Generic.List<SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink> m_links;
        public SolbeTec.Resources.FastSerialisation.FolderSymbolicLink m_parentFolderLink;

        /// <summary>
        /// Returns null when the requested type is not named ResourceBase or the header tag is not
        /// GMTestResource, so a caller can tell the record was not taken. Otherwise the properties
        /// are checked in the order Write emits them.
        /// </summary>
        public static object Parse(GMSCJsonLibrary.RecordHeader header, GMSCJsonLibrary.GMSCJsonReader rdr, System.Type type)
        {
            var newObj = new PrefabPluginTests.GMTestResource();
            if (type.Name != "ResourceBase")
            {
                return null;
            }
            if (!header.IsTag("GMTestResource", 0, rdr))
            {
                return null;
            }

            // Start reading properties

            if (rdr.ExpectPropertyName("%Name"))
            {
                string name;
                @SerialisationCompiledCode.BasicTypesFunctions.@Read(rdr, out name);
                newObj.name = name;
            }
            if (rdr.ExpectPropertyName("OutwardLinks"))
            {
                System.Collections.Generic.List<SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink> symbolicLinkData;
                // The links are read in symbolic form here. The callback given to DeferToLinkPhase
                // captures symbolicLinkData and newObj, and it assigns the resolved OutwardLinks
                // list only when the reader invokes it.
                @SerialisationCompiledCode.Code.@ReadExact(rdr, out symbolicLinkData);
                rdr.DeferToLinkPhase((userParam) =>
                {
                    newObj.OutwardLinks = SerialisationCompiledCode.ExtensionsForReader.ResolveList<SolbeTec.Resources.ResourceBase>(
                        rdr.UserDeserialisationContext, new System.Collections.Generic.List<SolbeTec.Resources.ResourceBase>(), symbolicLinkData, newObj, userParam);
                });
            }
            // Uses IsPropertyName rather than ExpectPropertyName, to match Write, which emits this
            // field only when ShouldSerializeparent allows it.
            if (rdr.IsPropertyName("parent"))
            {
                SolbeTec.Resources.FastSerialisation.FolderSymbolicLink symbolicLinkData = default;
                {
                    var keyheader = rdr.Header(0);
                    @SerialisationCompiledCode.Code.@ReadExact(rdr, keyheader, ref symbolicLinkData);
                }
                rdr.DeferToLinkPhase((userParam) =>
                {
                    newObj.parent = SerialisationCompiledCode.ExtensionsForReader.Resolve(
                        rdr.UserDeserialisationContext, symbolicLinkData, newObj, userParam);
                });
            }
            
            // Registers the new object with the deserialisation context together with the current
            // parentage stack, and records the result on the reader.
            rdr.RecordNotes(SerialisationCompiledCode.ExtensionsForReader.NotifyCreated(rdr.UserDeserialisationContext, newObj, rdr.ParentageStack));
            return newObj;
        }

        /// <summary>
        /// Throws for any source that is not a GMTestResource. This includes a null source, because
        /// the as-cast yields null. Fields are written between StartRecord/Push and EndRecord/Pop,
        /// in the order Parse reads them.
        /// </summary>
        public static void Write(object source, GMSCJsonWriter @wtr)
        {
            var me = source as PrefabPluginTests.GMTestResource;
            if (me != null)
            {
                if (source == null)
                {
                    wtr.WriteNull();
                    return;
                }
                
                wtr.StartRecord();
                wtr.WriteTag("GMTestResource");
                wtr.Push(source);

                wtr.NamedField("%Name");
                var name = @me.name;
                @SerialisationCompiledCode.BasicTypesFunctions.@Write(wtr, ref name);
                wtr.NamedField("OutwardLinks");
                if (me.OutwardLinks != null)
                {
                    System.Collections.Generic.List<SolbeTec.Resources.FastSerialisation.ResourceSymbolicLink> _symbolicLink1;
                    SerialisationCompiledCode.ExtensionsForWriter.GetSymbolicLink<SolbeTec.Resources.ResourceBase>(wtr.FileRootNode, me.OutwardLinks, out _symbolicLink1);
                    var _symbolicLink = _symbolicLink1;
                    @SerialisationCompiledCode.Code.@WriteExact(wtr, ref _symbolicLink);
                }
                else
                {
                    wtr.WriteNull();
                }
                // When ShouldSerializeparent returns false, not even the field name is written.
                // When it returns true but parent is null, an explicit null is written.
                if (me.ShouldSerializeparent())
                {
                    wtr.NamedField("parent");
                    if (me.parent != null)
                    {
                        SolbeTec.Resources.FastSerialisation.FolderSymbolicLink _wtr = default;
                        SerialisationCompiledCode.ExtensionsForWriter.GetSymbolicLink(wtr.FileRootNode, me.parent, ref _wtr);
                        var _symbolicLink = _wtr;
                        @SerialisationCompiledCode.Code.@WriteExact(wtr, ref _symbolicLink);
                    }
                    else
                    {
                        wtr.WriteNull();
                    }
                }
                wtr.EndRecord();
                wtr.Pop();
                return;
            }
            throw new Exception("Incorrect type for runtime unit-test json writer");
        }



        // 
        // Custom code following
        // 

        /// <summary>
        /// The resources we want to connect to
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<SolbeTec.Resources.ResourceBase> OutwardLinks { get; set; } = new();

        public GMTestResource AddLink(SolbeTec.Resources.ResourceBase target)
        {
            this.OutwardLinks.Add(target);
            return this;
        }

        // for testing
        public override string GetDirectory(string _name)
        {
            // Falls back from the argument to the resource's own name and then to an empty string.
            // For example, GetDirectory(null) on a resource named "A" combines the mock folder
            // with "A".
            return SolbeTec.Resources.FileIO.PathCombine(UnitTestResourceCustomisationGhosting.MockRelPathFolder, _name ?? name ?? string.Empty);
        }
    }

    public static class StringExtensionMethods
    {
        /// <summary>
        /// Replacing \r\n before \r keeps a Windows line end as a single \n, so "a\r\nb\rc" becomes
        /// "a\nb\nc" rather than "a\n\nb\nc".
        /// </summary>
        public static string WithUnixLineEnds(this string s)
        {
            return s.Replace("\r\n", "\n").Replace("\r", "\n");
        }
    }
}
