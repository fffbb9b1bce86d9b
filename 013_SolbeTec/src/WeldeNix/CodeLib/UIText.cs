using System.IO;
using System.Windows.Forms;

namespace WeldeNix.CodeLib
{
    /// <summary>
    /// Sets the texts of a form from a language text: one "Name=Text" line per control, named as
    /// in the designer (the form's own name sets its title); "Name.Property=Text" sets another text
    /// property, e.g. a FolderBrowser's Caption or ButtonText. Lines starting with '#' and lines
    /// naming nothing on the form are skipped.
    /// </summary>
    public static class UIText
    {
        public static void Load(Form form, string file)
        {
            using (StreamReader sr = new StreamReader(file))
            {
                Read(form, sr);
            }
        }

        public static void Read(Form form, StreamReader sr)
        {
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                int i = line.IndexOf('=');
                if (line.StartsWith("#") || i <= 0) continue;
                string name = line.Substring(0, i).Trim();
                string text = line.Substring(i + 1);

                if (name == form.Name)
                {
                    form.Text = text;
                    continue;
                }
                string property = "Text";
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    property = name.Substring(dot + 1);
                    name = name.Substring(0, dot);
                }
                Control[] found = form.Controls.Find(name, true);
                if (found.Length == 0) continue;
                System.Reflection.PropertyInfo pi = found[0].GetType().GetProperty(property);
                if (pi != null) pi.SetValue(found[0], text, null);
            }
        }
    }
}
