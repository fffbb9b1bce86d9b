using GMSCJsonTree;
using System.Text;
using Xunit;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.Prefabs;
using static SolbeTec.Plugins.PrefabPlugin.PrefabCustomisationModule;
using SolbeTec.Core;
using GMSCJsonLibrary;
using SerialisationCompiledCode;
using PrefabPluginTests.Library;

namespace PrefabPluginTests
	{
    public class UnitTestResourceCustomisationGhosting
        {
        static object StaticInitLock = new object();
        static bool StaticInitDone = false;
        /// <summary>
        /// Registration adds to process-wide parser and writer lists, so it must run once only. A
        /// second run would add GMTestResource.Parse and its writer again. The lock lets tests that
        /// run in parallel share the one-time setup.
        /// </summary>
        private static void StaticInit()
            {
            lock (StaticInitLock)
                {
                if (StaticInitDone)
                    { return; }

                StaticInitDone = true;

                SerialisationCompiledCode.ExtensionsForReader.ExtendedParserFunctions.Add(GMTestResource.Parse);
                SerialisationCompiledCode.ExtensionsForWriter.ExtendedWriterFunctions.Add(typeof(GMTestResource), GMTestResource.Write);
                if (MessageIO.onShowDebugInfo == null) // could have been initialised by another unit-test module
                    { MessageIO.SetDefaultMessageFunctions(); }

                if (SolbeTec.Resources.FileIO.onWriteAllLines == null) // could have been initialised by another unit-test module
                    { SolbeTec.Resources.FileIO.SetDefaultFileFunctions(); }

                SolbeTec.Core.Utils.Language.Initialise();
                }
            }

        static string MockGameName = "TestGameProj";
        static string MockGameFolder = $"/NonExistantUsersGames/{MockGameName}";
        public static string MockRelPathFolder = "mock-resources";

        /// <summary>
        /// The package folder becomes "/NonExistent/Central/Prefabs/com.yoyotests.test1-1.0.0". Its
        /// .yyp is that folder plus "/com.yoyotests.test1-1.0.0.yyp".
        /// </summary>
        static string MockPrefabPackageId = $"com.yoyotests.test1";
        static string MockPrefabVersion = $"1.0.0";

        static string MockCentralPrefabsFolder = $"/NonExistent/Central/Prefabs";
        static string MockMyPrefabPackageFolder = $"{MockCentralPrefabsFolder}/{MockPrefabPackageId}-{MockPrefabVersion}";


        /// <summary>
        /// In each spec, "prefab" lists resources and their outward links ("C-&gt;D" means C links
        /// to D). "take X gives ..." is the selection and the expected result, checked after each
        /// take.
        /// </summary>
        [Theory]

        [InlineData($"prefab  A                                  | take  A  gives  A /        ")]
        [InlineData($"prefab  B                                  | take  B  gives  B /        ")]
        [InlineData($"prefab  C->D                               | take  C  gives  C / D      ")]
        [InlineData($"prefab  E->F  F->E                         | take  E  gives  E,F /      ")]
        [InlineData($"prefab  G->H  H->G  H->I  H->J             | take  G  gives  G,H / I,J  ")]
        [InlineData($"prefab  K->L  L->K  L->M  L->N  N->O  O->N | take  K  gives  K,L / M,N,O")]
        [InlineData($"prefab  P->Q  Q->P  Q->R  R->Q  Q->T  R->S | take  P  gives  P,Q,R / S,T")]

        // These test have the user's game project being empty
        // The 'gives' spec divides into (user selection) / (things which are excluded from ghosting)

        public void Take_into_empty_project(string code)
            {
            RunTest(code);
            }

        [Theory]

        [InlineData($"prefab  A B C                              | take  A  gives  A /        ")]
        [InlineData($"prefab  A->X  B->X  C  D                   | take  A  gives  A / X       ")] // Resources that have no outward-links pointing at them from the user's selection don't need to be in the 'map'
        [InlineData($"prefab  A     B->X  C->Y  Y->C             | take  A  gives  A /        ")] // Resources that have no outward-links pointing at them from the user's selection don't need to be in the 'map'
        [InlineData($"prefab  A->X  B->X  C            D         | take  B  gives  B / X       ")] // Resources that have no outward-links pointing at them from the user's selection don't need to be in the 'map'

        public void Dont_take_things_that_arent_selected(string code)
            {
            RunTest(code);
            }

        [Theory]

        [InlineData($"prefab A->C  B->C       | take  A  gives  A / C")]
        [InlineData($"prefab A->C  B->C       | take  B  gives  B / C")]
        [InlineData($"prefab D->F  F->D  E->F | take  D  gives  D,F /")]

        // Shared node scenario where the other 'sharer' is not in the user's selection.
        // This is a false-alarm scenario for a computer programmer, but its a valid 'scenario'.
        // If the sharer is not in the user's selection (the set of things to be ghosted) then that sharing is of no importance.
        // For example:  Node P shares with Q and R.  Q is selected by the user for ghosting, but R isn't.  The variation of Q that becomes a ghost
        //  is therefore not shared.  Thus the everything else touching Q can point at it, and R can point at the original P like nothing changed.
        // A non-shared operation is sufficient in this case, while still being quick because use of this special easier relinking is not needed.

        public void Shared_node_situation_ignores_unrelated_sharers(string code)
            {
            RunTest(code);
            }


        [Theory]

        // In the 2nd argument of the 'game' element:
        //  The project has it's own resources and is not empty like the test-cases above
        //  All of the resources are being taken from the central-prefabs, and none from the project itself
        // The 'gives' spec divides into (user selection => user selection after renaming) / (things which are excluded from ghosting)

        [InlineData($"game  C->X       | prefab  C->D       | take  C  gives  C=>C1 / D ")]
        [InlineData($"game  E->X  X->E | prefab  E->F  F->E | take  E  gives  E=>E1,F / ")]
        [InlineData($"game  D->X       | prefab  C->D       | take  C  gives  C / D     ")] // This is a false-alarm scenario.  The 'link' 'X->C' does NOT dictate that the user is required to take node 'C'

        // Sharing doesn't go deep in a recursive way, for someone skim-reading these as they lay them out in a pretty spread-sheet way, its easy to make the wrong assumption that sharing is cross-linked.  It isn't.
        // It's not 'X shares' with 'C', and it's not 'C shares' with 'D'.  These are 'selection-side' or 'ghost-side' local-sharing (by X being already a ghost, or not)

        public void Auto_renaming_against_game_resources(string code)
            {
            RunTest(code);
            }


        [Theory]

        // User selects more than one resource
        // Tested against A/B/C/D/F as that bushy set picks up a wide range of scenarios
        // The 'gives' spec divides into (user selection) / (things which are excluded from ghosting)

        [InlineData($"prefab A  B  C->D  E->F F->E          | take A,C,E  gives  A,C,E,F / D      ")]  // things excluded on either side of the giver
        [InlineData($"prefab A  B->X  C->Y  E->F F->E       | take A,E    gives  A,E,F /          ")]  // things excluded from the middle of the two things

        // This is an important thing to test, selection does not involve a 'connection' between the things in the selection otherwise they would of itself imply ghosting, and it doesn't!

        public void User_selects_multiple_independent_resources(string code)
            {
            RunTest(code);
            }


        [Theory]

        // The user selects more than one resource
        // Tested against A/B/C/D/F as that bushy set picks up a wide range of scenarios
        // The 'gives' spec divides into (user selection) / (things which are excluded from ghosting)

        //  The project has it's own resources and is not empty like the test-cases above (but sharing doesn't look in both directions, it only looks at the selected resources)
        [InlineData($"game   | prefab C->D  E->F  F->E | take  C,E  gives  C,E,F / D  ")]
        [InlineData($"game   | prefab A->C  B->C       | take  A,B  gives  A,B / C    ")]
        [InlineData($"game   | prefab A->C  B->C  C->B | take  A,B  gives  A,B,C /    ")]
        [InlineData($"game C | prefab A->C  B->C  C->B | take  A,B  gives  A,B,C=>C1 /")]

        public void More_than_one_thing_in_the_users_selection(string code)
            {
            RunTest(code);
            }


        // This is where the user takes something from the central-prefabs into their project and then takes a new version, including the thing they originally took
        // If the users takes a new version of Driver2 and then the new Engine2, they should not get another Driver2',
        //  but as it happens they do because of shared-nodes.  The ghost Engine2' has to be a variant of Driver2 because Driver2 can only point at that and not the original Engine2

        [Theory]
        [InlineData($"prefab A->C  B->C       | take A gives  A / C | take B gives  B / C")]
        [InlineData($"prefab D->F  F->D  E->F | take D gives  D,F / | take E gives  E / F,D")]
        [InlineData($"prefab A->C  B->C       | take C gives  C /   | take A gives  A / C | take B gives  B / C")]

        public void Already_ghosted_it(string code)
            {
            RunTest(code);
            }
        /// <summary>
        /// The game's C forces the first take to rename to C1. Later takes that reach C keep it as
        /// a pass-through.
        /// </summary>
        [Theory]

        [InlineData("game C | prefab A->C  B->C | take C gives  C=>C1 / | take A gives  A / C | take B gives  B / C ")]

        public void Already_ghosted_it_but_with_a_rename(string code)
            {
            RunTest(code);
            }


        /// <summary>
        /// Case 2 renames C to C1 because the game already holds a C. Case 3 adds C-&gt;X. X is a
        /// pass-through, so it gets no folder or file, and its file list is the same as case 2.
        /// </summary>
        [Theory]
        [InlineData(1, $"game   | prefab A->C  B->C  C->B       | take  A,B  gives  A,B,C /    ")]
        [InlineData(2, $"game C | prefab A->C  B->C  C->B       | take  A,B  gives  A,B,C=>C1 /")]
        [InlineData(3, $"game C | prefab A->C  B->C  C->B  C->X | take  A,B  gives  A,B,C=>C1 / X")]

        public void Assert_resource_file_copying_occurs(int caseNumber, string code)
            {
            var job = RunTest(code);

            Assert.NotNull(job);

            // Assert.Equal on arrays compares element by element, so this also checks the order of
            // operations. Watching is disabled first and enabled last. All folders are created
            // before any .yy is written, and the yy.ghost.origin files come last.
            string[] commandSummaries = job.allFileSystemOperationCommands.Select(cmd => cmd.Description).ToArray();

            if (caseNumber == 1)
                {
                // These paths are built from MockGameFolder, MockGameName and MockRelPathFolder.
                // Changing any of those constants means updating every expected line.
                string[] expectedText = new string[]
                    {
                    "Disable file watching on TestGameProj: TestGameProj",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/A",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/B",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/C",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/A/A.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/B/B.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/C/C.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/A/yy.ghost.origin",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/B/yy.ghost.origin",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/C/yy.ghost.origin",
                    "Enable file watching on TestGameProj: TestGameProj",
                    };

                Assert.Equal(expectedText, commandSummaries);
                }
            else if (caseNumber == 2)
                {
                string[] expectedText = new string[]
                    {
                    "Disable file watching on TestGameProj: TestGameProj",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/A",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/B",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/C1",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/A/A.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/B/B.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/C1/C1.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/A/yy.ghost.origin",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/B/yy.ghost.origin",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/C1/yy.ghost.origin",
                    "Enable file watching on TestGameProj: TestGameProj",
                    };

                Assert.Equal(expectedText, commandSummaries);
                }
            else if (caseNumber == 3)
                {
                string[] expectedText = new string[]
                    {
                    "Disable file watching on TestGameProj: TestGameProj",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/A",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/B",
                    "Create folder /NonExistantUsersGames/TestGameProj/mock-resources/C1",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/A/A.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/B/B.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/C1/C1.yy",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/A/yy.ghost.origin",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/B/yy.ghost.origin",
                    "Write binary file /NonExistantUsersGames/TestGameProj/mock-resources/C1/yy.ghost.origin",
                    "Enable file watching on TestGameProj: TestGameProj",
                    };

                Assert.Equal(expectedText, commandSummaries);
                }
            else { throw new Exception("Nothing asserted"); }
            }



        [Theory(Skip = "Its expected files (Files/Assert_content_of_new_yy_files1..3.txt) are not in the tree, and the tests do not state their content (the JSON layout of the new .yy files and the form of a redirected link)")]
        [InlineData(1, $"game   | prefab A->C  B->C  C->B       | take  A,B  gives  A,B,C /    ")]
        [InlineData(2, $"game C | prefab A->C  B->C  C->B       | take  A,B  gives  A,B,C=>C1 /")]
        [InlineData(3, $"game C | prefab A->C  B->C  C->B  C->X | take  A,B  gives  A,B,C=>C1 / X")]

        public void Assert_content_of_new_yy_files(int caseNumber, string code)
            {
            var job = RunTest(code);

            Assert.NotNull(job);

            List<(string relPath, string contents)> tuples = job.updatedYYFileImagesWithLinkRedirections
                .Select(item => (item.Item2.SerialiserFileId.ResourceRelPath, UTF8Encoding.UTF8.GetString(item.Item2.JsonFileContent))).ToList();

            // The path is relative, so it resolves against the directory the tests run in.
            List<(string relPath, string contents)> expectedTuples =
                SectionsFile.LoadFrom( Path.Combine("Files", $"Assert_content_of_new_yy_files{caseNumber}.txt") );

            // Only the first expected section whose path matches a written .yy file is compared,
            // and that ends the test. If no path matches, the throw makes the test fail instead of
            // passing with nothing checked.
            foreach (var expect in expectedTuples)
                {
                string expectedRelPath = expect.Item1;
                string expectedContent = expect.Item2;

                foreach (var tup in tuples)
                    {
                    string relPath = tup.relPath;
                    string content = tup.contents;

                    if (expectedRelPath == relPath)
                        {
                        // Both sides are trimmed and given Unix line ends, so outer whitespace and
                        // CRLF in the expected-text file cannot fail the comparison.
                        string trimActualContent = content.Trim().WithUnixLineEnds();
                        string trimExpectedContent = expectedContent.Trim().WithUnixLineEnds();
                        Assert.Equal(trimExpectedContent, trimActualContent);
                        return;
                        }
                    }
                }

            throw new Exception("Nothing asserted");
            }



        /// <summary>
        /// Writes the .yyp, then prefab.json only when prefab metadata exists, then one file per
        /// resource at its FullPath. The game project has no metadata, so it gets no prefab.json.
        /// </summary>
        private                     void        SaveProjectToMock   ( GMProject         proj                                        
                                                                    , SerialiserFileIORedirect  mockFileIO                          )
            {
            byte[] resourceFileImage = Code.ToJsonUtf8FileImage(proj);

            mockFileIO.WriteDataFile( proj.pathToYYP, resourceFileImage);

            if (proj.mPrefabMetadata != null)
                {
                byte[] json = Code.ToJsonUtf8FileImage(proj.mPrefabMetadata);
                mockFileIO.WriteDataFile(proj.pathToPrefabJson, json);
                }

            foreach (GMProject.ResourceWeight weight in proj.resources)
                {
                var           res = weight.id;
                byte[]       file = Code.ToJsonUtf8FileImage(res);
                string    relPath = res.FullPath();

                mockFileIO.WriteDataFile(relPath, file);
                }
            }


        private                         CustomiseJob? RunTest( string          commandSpec                                    )
            {
            StaticInit();

            TestFrameworkSerialiserFileIORedirect fileIOLoadAndSaveFuncs = new TestFrameworkSerialiserFileIORedirect();

            var prefabCentralPaths = new PrefabCentralPaths(MockCentralPrefabsFolder);
#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type.
            CustomiseJob job       = null;
            GMTestResource root    = null;
            GMProject prefabProj   = null;
#pragma warning restore CS8600 // Converting null literal or possible null value to non-nullable type.


            GMProject gameProject  = new GMProject();
            ProjectBuilder gameProjectBuilder = new ProjectBuilder(gameProject);
            // The project is its own owning project, as for the prefab project below.
            gameProject.project = gameProject;
            gameProject.name    = MockGameName;
            gameProject.SerialiserSetpathToYYP($"{MockGameFolder}/{MockGameName}.yyp");



            //---------------------------------------------------------------------------------------------
            CommandProcessor cmdPro = new CommandProcessor();

            // The user could already have been working on a prefab and got themselves mid-way through it

            cmdPro.Add("game", args => // optional
                {
                // A bare "game" still saves an empty project file into the mock file system. With
                // no 'game' section, the game project is never written at all.
                if (string.IsNullOrEmpty(args) == false)
                    {
                    gameProjectBuilder.MergeResourceGraph(args);
                    }
                // Append this to the existing file-system state

                
                SaveProjectToMock(gameProjectBuilder.Project, fileIOLoadAndSaveFuncs);
                });


            // This is the prefab the user has selected and is purchasing
            // It also puts the definition of the prefab (the prefab.json) into its central container
            // This is us assuming for the scope of this unit-test that the user downloaded a package and installed it correctly
            //  to some arbitrary place in the central-repository.

            cmdPro.Add("prefab", args =>
                {
                prefabProj = new GMProject();
                prefabProj.project = prefabProj;
                ProjectBuilder prefabProjectBuilder = new ProjectBuilder(prefabProj);

                prefabProjectBuilder.CreatePrefabMetadata(MockPrefabPackageId, MockPrefabVersion)
                    .SetPathToYYP($"{MockMyPrefabPackageFolder}/{MockPrefabPackageId}-{MockPrefabVersion}.yyp");

                var nodes = prefabProjectBuilder.MergeResourceGraph(args);

                // The first node of the graph is kept as the root.
                root = nodes[0];

                SaveProjectToMock(prefabProj, fileIOLoadAndSaveFuncs);
                });

            cmdPro.Add("take", args =>
                {
                // Needs exactly one " gives " in the section. Extra spaces around it are removed
                // by the Trim calls below.
                var pair = args.Split(" gives ");

                if (pair.Length != 2)
                    { throw new Exception($"Syntax error in {args}"); }

                string userSelSpec = pair[0].Trim();
                string expectedResults = pair[1].Trim();

                // Here is the user selection of things part of the prefab

                var prefabSelection = MakeDictionaryFromUserSelection(userSelSpec, prefabProj, "My Ghosts");


                // 1. Ghost-in the prefab files within the game - this takes place within an 'un-safe-save-period' so file watching needs to be temporarily turned off
                job = new CustomiseJob(prefabSelection, gameProject,
                    (ResourceBase oldResource) => { return ToJsonUtf8FileImage(oldResource, prefabProj); }
                    );

                IEnumerable<string> passThroughItems =
                        job.processingDecisionList.Where(item => item.HandlingAdvise == HandlingAdvice.MakePassThroughLinkOrRedirect
                            && item.ExistingGhostInstances == null ).Select(item => item.PrefabInstance.name)
                    ;

                IEnumerable<string> renameItems =
                    job.processingDecisionList.Where(item => item.HandlingAdvise == HandlingAdvice.RenameInUsersProject
                            && item.ExistingGhostInstances == null ).Select(item => GhostNameOrRenamed(item.PrefabInstance));


                 // Picks items by existing ghost only, whatever their HandlingAdvise, so an item
                 // never shows in both halves.
                 IEnumerable<string> ghostedItems =
               job.processingDecisionList.Where(item => item.ExistingGhostInstances != null ).Select(item => GhostNameOrRenamed(item.PrefabInstance) + "*");


                // Rebuilds the 'gives' text from the job's decisions. Renamed or kept selection
                // items come first, then already-ghosted items with a trailing "*", then " / ",
                // then pass-through items. For example, "A,B,C=>C1 / X". With no pass-throughs
                // this is "E,F / ", which trims to "E,F /" and matches the trimmed spec. Decisions
                // of any other kind with no existing ghost do not appear at all.
                string positionAItems = string.Join(",", renameItems.Concat( ghostedItems ) );

                string positionBItems = string.Join(",", passThroughItems);

                string positionA = $"{positionAItems} / {positionBItems}";

                Assert.Equal(expectedResults.Trim(), positionA.Trim());

                // Files are written only after the decision list has matched. Each later 'take' in
                // the same spec sees the project and file state left by the earlier ones.
                CompleteItemGhosting(gameProject, job, prefabCentralPaths, fileIOLoadAndSaveFuncs);
                return;
                });


            // The spec may start with one 'game', must have exactly one 'prefab', then one or more
            // 'take' sections, in that order.
            cmdPro.Validation("(game)?(prefab)(take)+");

            cmdPro.Run(commandSpec);

            // Holds the job from the last 'take'. Every accepted spec has at least one 'take'.
            return job;
            //---------------------------------------------------------------------------------------------

            string GhostNameOrRenamed(ResourceBase prefabInstance)
                {
                // Finds the new identity by matching SourceInstance with ==. Every selected
                // instance must have a row, or the test fails with the exception below.
                var link = job.nodeIdentitiesTable.FirstOrDefault(x => prefabInstance == x.SourceInstance);

                if (link == null)
                    { throw new Exception("Cannot find new { name, path }"); }

                string oldName = prefabInstance.name;
                string newName = link.NewLink.name;

                // An unchanged name prints as "C". A clash with a game resource prints as "C=>C1",
                // which is the form the 'gives' specs use.
                if (oldName == newName)
                    { return prefabInstance.name; }

                else
                    { return $"{prefabInstance.name}=>{newName}"; }
                }

            //---------------------------------------------------------------------------------------------
            }

        /// <summary>
        /// Turns "A,C,E" into a map from each prefab resource to the asset path. Blank entries and
        /// spaces are dropped, so "A, ,C" gives A and C. An empty selection throws. Single throws
        /// when a name is missing or appears twice in the prefab. Dictionary.Add throws if the same
        /// name is picked twice, as in "A,A".
        /// </summary>
        private Dictionary<ResourceBase, string> MakeDictionaryFromUserSelection(string userSelection         , 
                                                                                 GMProject prefabProj          ,
                                                                                 string assetPath               
                                                                                 )
            {
            // The test-case spec looks like this: A,C,E
            var userSelectedItemsCSV = userSelection.Split(",", StringSplitOptions.RemoveEmptyEntries
                                                              | StringSplitOptions.TrimEntries);



            if (userSelectedItemsCSV.Length == 0)
                { throw new Exception("Must have 1 item"); }

            Dictionary<ResourceBase, string> prefabSelection = new Dictionary<ResourceBase, string>();

            foreach (var pickedItem in userSelectedItemsCSV)
                {
                // Linear search if fine for the extremely small CSV lists we will be using here

                var libraryItem = prefabProj.resources.Single(rw => rw.id.name == pickedItem).id as GMTestResource;

                prefabSelection.Add(libraryItem, assetPath);
                }

            return prefabSelection;
            }



        /// <summary>
        /// Serialises a test resource with its name, a name/path link to the prefab project as
        /// parent, and one name/path link per outward link. Any other resource type throws, since
        /// only GMTestResource is built in these tests.
        /// </summary>
        private static byte[] ToJsonUtf8FileImage(ResourceBase prefabResource, GMProject prefabProj)
            {
            // The test resources work exclusively using full paths (unit-test 'logical' paths, not actual file-system paths)

            if (prefabResource is GMTestResource res)
                {
                GMRecord r = new GMRecord();

                r.Add("$GMTestResource", GMString.Of(""));
                r.Add("%Name"          , GMString.Of(prefabResource.name));

                r.Add("parent", NamePathLinkFor(prefabProj));


                r.Add("OutwardLinks",

                    GMArray.Of(
                        res.OutwardLinks.Select(link => NamePathLinkFor(link)).ToArray()
                        )
                    );


                return r.ToUtf8JsonFileImage();
                }

            throw new Exception("We should only be using GMTestResource for resources in the test framework");
            }

        /// <summary>
        /// A link is written as a { name, path } record rather than an object reference.
        /// </summary>
        static GMNode NamePathLinkFor(ResourceBase targetRes)
            {
            GMRecord r = new GMRecord();

            r.Add("name", GMString.Of(targetRes.name));
            r.Add("path", GMString.Of(targetRes.path));

            return r;
            }

        }
    }
