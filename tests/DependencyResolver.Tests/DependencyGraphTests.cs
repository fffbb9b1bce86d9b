/*
 * Checks DependencyGraph.TryBuild on small package sets written as strings. For each dependency it
 * must pick the lowest version that meets every range involved, and link each node to its
 * dependents. It must also report cycles and give a load order with dependencies first. When a set
 * can't be resolved, TryBuild must return null instead.
 */
using DependencyResolver;
using Semver;

namespace DependencyResolver.Tests;

public class DependencyGraphTests
{
    // "name@version: dep range, dep range" -> a node; ranges are read as the package manager reads
    // them (PackageDependencyCollectionConverter: Loose | IncludeAllPrerelease).
    static UnconnectedNode Pkg(string spec)
    {
        var parts = spec.Split(':', 2);
        var nv = parts[0].Trim().Split('@');
        var deps = parts.Length < 2 || parts[1].Trim() == "" ? new List<Dependency>() :
            parts[1].Split(',').Select(d =>
            {
                // Each dependency splits at its first space into name and range, so a range may
                // hold spaces: "lib >=1.1.0 <2.0.0" gives lib and ">=1.1.0 <2.0.0".
                var t = d.Trim().Split(' ', 2);
                return new Dependency(t[0], SemVersionRange.Parse(t[1],
                    SemVersionRangeOptions.Loose | SemVersionRangeOptions.IncludeAllPrerelease));
            }).ToList();
        return new UnconnectedNode(nv[0], SemVersion.Parse(nv[1]), deps);
    }

    static DependencyGraph? Build(params string[] specs) => DependencyGraph.TryBuild(specs.Select(Pkg).ToList());

    [Fact]
    public void Resolves_lowest_satisfying_versions_and_loads_dependencies_first()
    {
        // app allows lib 1.2.0 or 1.5.0 and util 2.1.0 or 2.4.0; the lowest of each, lib 1.2.0 and
        // util 2.1.0, also meet lib 1.2.0's own need of util >=2.1.0, so that is the expected
        // pick.
        var graph = Build(
            "app@1.0.0: lib >=1.1.0 <2.0.0, util ^2.0.0",
            "lib@2.0.0:",
            "lib@1.5.0: util 2.*",
            "lib@1.2.0: util >=2.1.0",
            "lib@1.0.0:",
            "util@3.0.0:",
            "util@2.4.0:",
            "util@2.1.0:");

        Assert.NotNull(graph);
        var app = graph.FindNode("app", SemVersion.Parse("1.0.0"));
        Assert.NotNull(app);
        Assert.Equal(new[] { "lib@1.2.0", "util@2.1.0" },
            app.Dependencies.Select(n => $"{n.Name}@{n.Version}"));
        var lib = app.Dependencies[0];
        Assert.Equal("util@2.1.0", $"{lib.Dependencies.Single().Name}@{lib.Dependencies.Single().Version}");
        // Links run both ways: lib lists app among its dependents.
        Assert.Contains(app, lib.Dependents);

        Assert.False(graph.IsCyclic);
        var order = graph.LoadOrder.ToList();
        // All eight nodes are in the order, including the versions nobody picked.
        Assert.Equal(8, order.Count);
        foreach (var node in order)
            Assert.All(node.Dependencies, dep => Assert.True(order.IndexOf(dep) < order.IndexOf(node)));
        Assert.Null(graph.FindNode("lib", SemVersion.Parse("9.9.9")));
    }

    /// <summary>
    /// Rows: app needs a lib that doesn't exist; app needs lib ^1 while its tool needs lib ^2 and
    /// only lib 1.3.0 exists; one name and version given twice. The first column only names the
    /// case.
    /// </summary>
    [Theory]
    [InlineData("missing package", new[] { "app@1.0.0: lib ^1.0.0" })]
    [InlineData("no version satisfies both ranges", new[] { "app@1.0.0: lib ^1.0.0, tool ^1.0.0", "tool@1.0.0: lib ^2.0.0", "lib@1.3.0:" })]
    [InlineData("same name and version twice", new[] { "lib@1.0.0:", "lib@1.0.0:" })]
    public void Unresolvable_graphs_give_null(string why, string[] specs)
    {
        Assert.Null(Build(specs));
    }

    /// <summary>
    /// a, b and c need each other in a ring, so the graph is cyclic and has no load order; in the
    /// diamond, left and right share base, which is not a cycle and loads first.
    /// </summary>
    [Theory]
    [InlineData(true, new[] { "a@1.0.0: b ^1.0.0", "b@1.0.0: c ^1.0.0", "c@1.0.0: a ^1.0.0" })]
    [InlineData(false, new[] { "top@1.0.0: left ^1.0.0, right ^1.0.0", "left@1.0.0: base ^1.0.0", "right@1.0.0: base ^1.0.0", "base@1.0.0:" })]
    public void Cycles_are_reported_and_a_shared_dependency_is_not_a_cycle(bool cyclic, string[] specs)
    {
        var graph = Build(specs);

        Assert.NotNull(graph);
        Assert.Equal(cyclic, graph.IsCyclic);
        if (cyclic) Assert.Null(graph.LoadOrder);
        else Assert.Equal("base", graph.LoadOrder[0].Name);
    }
}
