// Stand-in for the platform's XAML build: for each .xaml with an x:Class, writes the part of that
// partial class that holds a field for each x:Name and an InitializeComponent, which has the
// platform build the tree from the markup (Application.LoadComponent).
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class XamlBuild : Task
{
    [Required]
    public ITaskItem[] Pages { get; set; }

    [Required]
    public string OutputPath { get; set; }

    [Output]
    public ITaskItem[] Generated { get; set; }

    public override bool Execute()
    {
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        this.Generated = this.Pages.Select(page =>
        {
            XElement root = XElement.Load(page.ItemSpec);
            string fullName = (string)root.Attribute(x + "Class");
            string fileName = Path.GetFileName(page.ItemSpec);
            int dot = fullName.LastIndexOf('.');
            string fields = string.Concat(root.Descendants().Where(e => e.Attribute(x + "Name") != null)
                .Select(e => "        internal " + e.Name.LocalName + " " + e.Attribute(x + "Name").Value + ";\n"));
            string file = Path.Combine(this.OutputPath, fileName + ".g.cs");
            // The platform sets the fields as it builds the tree.
            File.WriteAllText(file, "#pragma warning disable 649\nnamespace " + fullName.Substring(0, dot) + "\n{\n"
                + "    using Windows.UI.Xaml;\n    using Windows.UI.Xaml.Controls;\n\n"
                + "    partial class " + fullName.Substring(dot + 1) + "\n    {\n" + fields + "\n"
                + "        public void InitializeComponent()\n        {\n"
                + "            Application.LoadComponent(this, new System.Uri(\"ms-appx:///" + fileName + "\"));\n"
                + "        }\n    }\n}\n");
            return (ITaskItem)new TaskItem(file);
        }).ToArray();
        return true;
    }
}
