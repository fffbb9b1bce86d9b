/*
 * Makes throwaway solution folders on disk and drives Form1 the way a user would, reading its
 * private controls by field name through reflection. After each step that raises UI events, the
 * helpers pump the message loop with Application.DoEvents so that handlers have run before a test
 * reads results. Parallel tests are turned off for the assembly because the tests share one
 * message loop and the form's settings.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using WeldeNix.ProjectTool;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeldeNix.Tests
{
    /// <summary>A solution folder to work on, and the form driven as a user would drive it.</summary>
    static class Demo
    {
        public static string NewFolder()
        {
            // A GUID keeps every folder apart, so tests never share files.
            string dir = Path.Combine(Path.GetTempPath(), "weldenix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Demo.sln with one project App (Program.cs, Properties\AssemblyInfo.cs, an old readme.txt).</summary>
        public static string Solution()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "App", "Properties"));
            // The solution lists one project, App, at App\App.csproj relative to the root.
            File.WriteAllText(Path.Combine(root, "Demo.sln"),
                "Microsoft Visual Studio Solution File, Format Version 12.00\r\n" +
                "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"App\", \"App\\App.csproj\", \"{6B2A0D51-7A2C-4C8E-9E0B-2F5E1C3D4A10}\"\r\n" +
                "EndProject\r\n");
            // A minimal project: Program.cs and AssemblyInfo.cs are compiled, readme.txt is a None
            // item, and output goes to bin\Debug, where the build test looks for App.exe.
            File.WriteAllText(Path.Combine(root, "App", "App.csproj"),
                "<Project ToolsVersion=\"4.0\" DefaultTargets=\"Build\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n" +
                "  <PropertyGroup><OutputType>Exe</OutputType><AssemblyName>App</AssemblyName>" +
                "<TargetFrameworkVersion>v4.5</TargetFrameworkVersion><OutputPath>bin\\Debug\\</OutputPath></PropertyGroup>\n" +
                "  <ItemGroup><Reference Include=\"System\" /></ItemGroup>\n" +
                "  <ItemGroup><Compile Include=\"Program.cs\" /><Compile Include=\"Properties\\AssemblyInfo.cs\" /></ItemGroup>\n" +
                "  <ItemGroup><None Include=\"readme.txt\" /></ItemGroup>\n" +
                "  <Import Project=\"$(MSBuildToolsPath)\\Microsoft.CSharp.targets\" />\n" +
                "</Project>\n");
            // The file has four CRLF lines and 41 characters when the line breaks are not counted,
            // which are the counts the statistics test expects.
            File.WriteAllText(Path.Combine(root, "App", "Program.cs"), "class Program\r\n{\r\n    static void Main() { }\r\n}\r\n");
            File.WriteAllText(Path.Combine(root, "App", "Properties", "AssemblyInfo.cs"), "using System.Reflection;\n");
            File.WriteAllText(Path.Combine(root, "App", "readme.txt"), "read me");
            // readme.txt is backdated far before any base date the tests use, so a differential
            // backup leaves it out.
            File.SetLastWriteTime(Path.Combine(root, "App", "readme.txt"), new DateTime(2000, 1, 1));
            return root;
        }

        public static Form1 Start()
        {
            // The form is shown and pumped once, so its load handlers have run before a test sets
            // any control.
            Form1 form = new Form1();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(Form1 form, string field)
        {
            // Controls are private instance fields, and a misspelt name makes GetField return
            // null, which fails here with a NullReferenceException.
            return (T)typeof(Form1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        public static void SelectTab(Form1 form, string page)
        {
            // In these tests, selecting a tab starts its work (the backup name, the statistics
            // grid), so the loop is pumped straight afterwards.
            Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, page);
            Application.DoEvents();
        }

        /// <summary>Clicks the button and closes the message box it may show.</summary>
        public static void Click(Form1 form, string button)
        {
            // PerformClick runs the handler synchronously, so a message box it shows would block
            // the test. The timer ticks inside that box's own message loop and closes the first
            // form that was not open before the click; recording the forms open beforehand keeps
            // the main form from being closed.
            var before = new System.Collections.Generic.List<Form>();
            foreach (Form open in Application.OpenForms) before.Add(open);
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (!before.Contains(open)) { timer.Stop(); open.Close(); return; }
                }
            };
            timer.Start();
            Get<Button>(form, button).PerformClick();
            // The timer is stopped once the handler returns, which also covers the case where no
            // box appeared.
            timer.Stop();
            Application.DoEvents();
        }
    }
}
