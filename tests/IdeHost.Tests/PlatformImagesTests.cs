using SolbeTec;
using SolbeTec.Resources;

namespace IdeHost.Tests;

/// <summary>
/// The platform image generator (048) through the started IDE: on a project with Windows options, the user picks a
/// source image and an icon, a fill type, and generates; the options' images are written under the project's options
/// folder at the sizes the options ask for, the options name them and the project is saved.
/// </summary>
[Collection("started IDE")]
public class PlatformImagesTests(StartedIde ide)
{
    [Fact]
    public void GeneratedImagesAreWrittenAtTheOptionsSizesAndTheOptionsNameThem()
    {
        string dir = Directory.CreateTempSubdirectory("images").FullName;
        Directory.CreateDirectory(Path.Combine(dir, "options", "windows"));
        File.WriteAllText(Path.Combine(dir, "options", "windows", "options_windows.yy"),
            "{\n  \"name\": \"Windows\",\n  \"option_windows_icon\": \"${base_options_dir}/windows/icons/icon.ico\",\n  \"resourceType\": \"GMWindowsOptions\",\n  \"resourceVersion\": \"1.0\",\n}");
        File.WriteAllText(Path.Combine(dir, "Img.yyp"),
            "{\n  \"AudioGroups\": [],\n  \"configs\": {\"children\": [], \"name\": \"Default\",},\n  \"Folders\": [],\n  \"IncludedFiles\": [],\n  \"name\": \"Img\",\n  \"resources\": [],\n  \"resourceType\": \"GMProject\",\n  \"resourceVersion\": \"1.7\",\n  \"RoomOrderNodes\": [],\n  \"TextureGroups\": [],\n}");
        // 64x32: its left half red, its right half blue (pixels B G R A).
        var source = new ImageFile(64, 32);
        for (int i = 0; i < 64 * 32; i++)
            (i % 64 < 32 ? new byte[] { 0, 0, 255, 255 } : new byte[] { 255, 0, 0, 255 }).CopyTo(source.Pixels, i * 4);
        string sourceFile = Path.Combine(dir, "source.png");
        source.SavePNG(sourceFile);

        if (ProjectManager.Current != null)
        {
            ide.Run("close_project_ss");
            ide.Run(":answer no");
        }
        Assert.Contains("Opened project", ide.Run($":open \"{Path.Combine(dir, "Img.yyp")}\""));
        ide.Run("platform_image_generator");
        ide.Run($":type image_file_path {sourceFile}");
        ide.Run($":type icon_file_path {sourceFile}");
        ide.Run(":select image_options CropToFit");
        ide.Run(":click generate_button");
        // Once every image is written the project is saved with the options naming them.
        string optionsFile = Path.Combine(dir, "options", "windows", "options_windows.yy");
        for (int i = 0; i < 150 && !File.ReadAllText(optionsFile).Contains("${options_dir}"); i++)
            ide.Run(":wait 0.2");

        // The icon: square (the source's longer side), the source kept whole in its middle on the background (black).
        byte[] icon = File.ReadAllBytes(Path.Combine(dir, "options", "windows", "icons", "icon.ico"));
        Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0, 64, 64 }, icon[..8]);
        var iconImage = new ImageFile(new MemoryStream(icon[22..]));
        Assert.Equal(new byte[] { 0, 0, 0, 255 }, iconImage.Pixels[..4]);
        Assert.Equal(new byte[] { 0, 0, 255, 255 }, iconImage.Pixels[(32 * 64 * 4)..(32 * 64 * 4 + 4)]);
        // The splash keeps the source's size; the installer header (150x57, a 24-bit BMP) is cut to fill it: its top
        // left pixel is red, its top right blue.
        Assert.Equal((64, 32), Size(Path.Combine(dir, "options", "windows", "splash", "splash.png")));
        byte[] bmp = File.ReadAllBytes(Path.Combine(dir, "options", "windows", "installer", "header.bmp"));
        Assert.Equal((150, 57, 24), (BitConverter.ToInt32(bmp, 18), BitConverter.ToInt32(bmp, 22), (int)BitConverter.ToInt16(bmp, 28)));
        int top = 54 + 56 * ((150 * 3 + 3) & ~3);
        Assert.Equal(new byte[] { 0, 0, 255 }, bmp[top..(top + 3)]);
        Assert.Equal(new byte[] { 255, 0, 0 }, bmp[(top + 149 * 3)..(top + 150 * 3)]);

        string options = File.ReadAllText(optionsFile);
        Assert.Contains("\"option_windows_icon\": \"${options_dir}/windows/icons/icon.ico\"", options);
        Assert.Contains("\"option_windows_installer_header\": \"${options_dir}/windows/installer/header.bmp\"", options);
        ide.Run(":close PlatformImageGeneration");
    }

    [Fact]
    public void AFileNamedPngThatHoldsNoImageIsReportedAsAnUnknownFormat()
    {
        string notImage = Path.Combine(Directory.CreateTempSubdirectory("images").FullName, "notes.png");
        File.WriteAllText(notImage, "not an image");
        ide.Run("platform_image_generator");
        Assert.Contains("TelvoTia_UnknownFileFormat", ide.Run($":type image_file_path {notImage}") + ide.Run(":windows"));
        ProjectFlowTests.CloseAll(ide);
    }

    private static (int, int) Size(string _png)
    {
        using var file = File.OpenRead(_png);
        var image = new ImageFile(file);
        return (image.Width, image.Height);
    }
}
