using System;
using System.Collections.Generic;
using System.Linq;

namespace PrefabPluginTests.Library
{
    public static class GraphBuilder
    {
        /// <summary>
        /// Construct a directed graph of nodes from node A to node B from nominal names by generating instances of nodes calling the various linking methods from the named nominal ones.
        /// The definition of directed connectivity by name provides test writers the ability to reconstruct complex topologies.
        /// E.g. "A->B A->C B->D E->A B->E B->F B->G".
        /// </summary>
        /// <remarks>
        /// Stateless, callers are free to pass static functions unless calling context is needed.
        /// Native to the input, this source code also expresses the idea that this method is independent of the order of links passed.
        /// <para><paramref name="connectivity"/> is limited to directed connections only, and it is the caller's responsibility to construct an undirected
        /// link by passing the directed links in both directions explicitly.</para>
        /// </remarks>
        /// <param name="connectivity">See summary</param>
        /// <param name="constructNamedNode"></param>
        /// <param name="addLinkFromTo"></param>
        /// <returns>All nodes as typed <see cref="T"/></returns>
        /// <exception cref="ArgumentException"></exception>
        public static List<T> MakeNodes<T>(string connectivity, Func<string, T> constructNamedNode, Action<T, T> addLinkFromTo)
        {
            // Nodes are keyed by name, so each name is constructed exactly once however often it
            // appears.
            var nodes = new Dictionary<string, T>();

            T Get(string name)
            {
                if (!nodes.TryGetValue(name, out var node))
                {
                    node = constructNamedNode(name);
                    nodes[name] = node;
                }
                return node;
            }

            // Tokens are split on whitespace, so an arc must not contain spaces. "A -> B" yields
            // the token "->", whose sides are empty, so it throws.
            var links = connectivity.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var link in links)
            {
                if (link.Contains("->"))
                {
                    // Chained arcs such as "A->B->C" split into three parts and are rejected.
                    var parts = link.Split(new[] { "->" }, StringSplitOptions.None);
                    if (parts.Length != 2)
                        throw new ArgumentException($"Invalid arc format: '{link}'");

                    string leftName = parts[0].Trim();
                    string rightName = parts[1].Trim();
                    if (string.IsNullOrEmpty(leftName) || string.IsNullOrEmpty(rightName))
                        throw new ArgumentException($"Invalid arc format: '{link}'");

                    var from = Get(leftName);
                    var to = Get(rightName);
                    // A repeated arc calls addLinkFromTo again, and "A->A" passes the same node as
                    // both ends.
                    addLinkFromTo(from, to);
                }
                else
                {
                    // A token without "->" creates an isolated node with no links.
                    Get(link.Trim());
                }
            }

            // Nodes come from the dictionary's values, so the order of the result is not tied to
            // the input order.
            return nodes.Values.ToList();
        }
    }
}
