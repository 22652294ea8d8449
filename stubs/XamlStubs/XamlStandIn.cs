// XAML stand-in (stubs/XamlStubs): a stand-in for the first pass of WinUI's XAML compiler, used
// only where that compiler cannot run (not Windows). For each .xaml with x:Class it writes the
// partial class the C# code-behind expects: the base class of the root element, one field per
// x:Name typed as its element, InitializeComponent(), and a never-called method that attaches
// every event handler the XAML names (so a missing handler, or one with the wrong signature,
// fails the build) and names each x:DataType. For the ApplicationDefinition it also writes the
// Program.Main the real compiler generates. Nothing here loads XAML at run time; the app does not
// run off Windows. Run by XamlStubs.targets as an MSBuild inline task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class XamlStandIn : Task
{
    public ITaskItem[] Pages { get; set; }
    public ITaskItem[] ApplicationDefinitions { get; set; }
    [Required] public string OutputDirectory { get; set; }
    [Output] public ITaskItem[] Generated { get; set; }

    const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    const string XNs = "http://schemas.microsoft.com/winfx/2006/xaml";

    // Types of the default XAML namespace that are not in Microsoft.UI.Xaml.Controls.
    static readonly Dictionary<string, string> OtherNamespaces = new Dictionary<string, string>
    {
        ["Window"] = "Microsoft.UI.Xaml", ["Application"] = "Microsoft.UI.Xaml",
        ["ResourceDictionary"] = "Microsoft.UI.Xaml", ["Style"] = "Microsoft.UI.Xaml",
        ["Setter"] = "Microsoft.UI.Xaml", ["DataTemplate"] = "Microsoft.UI.Xaml",
        ["VisualStateGroup"] = "Microsoft.UI.Xaml", ["VisualState"] = "Microsoft.UI.Xaml",
        ["SolidColorBrush"] = "Microsoft.UI.Xaml.Media", ["LinearGradientBrush"] = "Microsoft.UI.Xaml.Media",
        ["MicaBackdrop"] = "Microsoft.UI.Xaml.Media", ["DesktopAcrylicBackdrop"] = "Microsoft.UI.Xaml.Media",
        ["ThemeShadow"] = "Microsoft.UI.Xaml.Media", ["FontFamily"] = "Microsoft.UI.Xaml.Media",
        ["Run"] = "Microsoft.UI.Xaml.Documents", ["Span"] = "Microsoft.UI.Xaml.Documents",
        ["Bold"] = "Microsoft.UI.Xaml.Documents", ["Italic"] = "Microsoft.UI.Xaml.Documents",
        ["Hyperlink"] = "Microsoft.UI.Xaml.Documents", ["LineBreak"] = "Microsoft.UI.Xaml.Documents",
        ["Paragraph"] = "Microsoft.UI.Xaml.Documents",
        ["Rectangle"] = "Microsoft.UI.Xaml.Shapes", ["Ellipse"] = "Microsoft.UI.Xaml.Shapes",
        ["Line"] = "Microsoft.UI.Xaml.Shapes", ["Path"] = "Microsoft.UI.Xaml.Shapes",
        ["KeyboardAccelerator"] = "Microsoft.UI.Xaml.Input",
        ["Storyboard"] = "Microsoft.UI.Xaml.Media.Animation", ["DoubleAnimation"] = "Microsoft.UI.Xaml.Media.Animation",
    };

    // An attribute is taken as an event by its name (WinUI event names end like these), unless it
    // is a flag-like property (IsX, CanX, XEnabled, ...) or a layout property ending in -ing; its
    // value must be a method name (not True/False).
    static readonly Regex EventName = new Regex("(ed|ing|Click|Changed|Down|Up|Requested|Over|Leave|Enter|Drop|Chosen|Wheel)$");
    static readonly Regex NotEvent = new Regex("^(Is|Can|Allow|Use|Should|Are|Has)[A-Z]|(Enabled|Trimming|Wrapping|Spacing|Padding|String|Binding)$");
    static readonly Regex Identifier = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");
    static readonly HashSet<string> Templates = new HashSet<string> { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate" };

    public override bool Execute()
    {
        Directory.CreateDirectory(OutputDirectory);
        var outputs = new List<ITaskItem>();
        var all = (Pages ?? new ITaskItem[0]).Select(p => (p, false)).Concat((ApplicationDefinitions ?? new ITaskItem[0]).Select(p => (p, true)));
        foreach (var (item, isApp) in all)
        {
            var path = item.GetMetadata("FullPath");
            XDocument doc;
            try { doc = XDocument.Load(path, LoadOptions.SetLineInfo); }
            catch (Exception ex) { Log.LogError(null, null, null, path, 0, 0, 0, 0, "XAML stand-in: " + ex.Message); continue; }
            var root = doc.Root;
            var cls = (string)root.Attribute(XName.Get("Class", XNs));
            if (cls == null) continue;
            var code = Generate(path, root, cls, isApp);
            if (code == null) continue;
            var outFile = Path.Combine(OutputDirectory, cls + ".g.i.cs");
            if (!File.Exists(outFile) || File.ReadAllText(outFile) != code) File.WriteAllText(outFile, code);
            outputs.Add(new TaskItem(outFile));
        }
        Generated = outputs.ToArray();
        return !Log.HasLoggedErrors;
    }

    string ClrType(string path, XElement e)
    {
        var ns = e.Name.NamespaceName;
        var name = e.Name.LocalName;
        if (ns == PresentationNs)
            return "global::" + (OtherNamespaces.TryGetValue(name, out var n) ? n : "Microsoft.UI.Xaml.Controls") + "." + name;
        if (ns.StartsWith("using:")) return "global::" + ns.Substring(6) + "." + name;
        if (ns.StartsWith("clr-namespace:")) return "global::" + ns.Substring(14).Split(';')[0] + "." + name;
        Log.LogError(null, null, null, path, Line(e), 0, 0, 0, $"XAML stand-in: unknown XAML namespace '{ns}' of <{name}>");
        return null;
    }

    static int Line(XObject o) => ((System.Xml.IXmlLineInfo)o).LineNumber;

    string ResolveTypeName(string path, XElement scope, string qname)
    {
        var i = qname.IndexOf(':');
        var prefix = i < 0 ? "" : qname.Substring(0, i);
        var local = i < 0 ? qname : qname.Substring(i + 1);
        var ns = scope.GetNamespaceOfPrefix(prefix)?.NamespaceName ?? (prefix == "" ? scope.GetDefaultNamespace().NamespaceName : null);
        if (ns == null) { Log.LogError(null, null, null, path, Line(scope), 0, 0, 0, $"XAML stand-in: unknown prefix '{prefix}'"); return null; }
        return ClrType(path, new XElement(XName.Get(local, ns)));
    }

    string Generate(string path, XElement root, string cls, bool isApp)
    {
        var dot = cls.LastIndexOf('.');
        var ns = dot < 0 ? null : cls.Substring(0, dot);
        var name = cls.Substring(dot + 1);
        var baseType = ClrType(path, root);
        var fields = new StringBuilder();
        var checks = new StringBuilder();
        int local = 0;

        void Walk(XElement e, bool inTemplate)
        {
            if (e.Name.LocalName.Contains('.'))  // property element, e.g. <Grid.RowDefinitions>
            {
                foreach (var c in e.Elements()) Walk(c, inTemplate);
                return;
            }
            var type = ClrType(path, e);
            if (type == null) return;
            var xName = (string)e.Attribute(XName.Get("Name", XNs)) ?? (string)e.Attribute("Name");
            string target = null;
            if (xName != null && !inTemplate && e != root)
            {
                var modifier = ((string)e.Attribute(XName.Get("FieldModifier", XNs)) ?? "private").ToLowerInvariant();
                fields.AppendLine($"        {modifier} {type} {xName};");
                target = "this." + xName;
            }
            else if (e == root) target = "this";
            var dataType = (string)e.Attribute(XName.Get("DataType", XNs));
            if (dataType != null && !dataType.StartsWith("{"))
            {
                var t = ResolveTypeName(path, e, dataType);
                if (t != null) checks.AppendLine($"#line {Line(e)} \"{path}\"").AppendLine($"            _ = typeof({t});").AppendLine("#line default");
            }
            foreach (var a in e.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name.NamespaceName != "" || a.Name.LocalName.Contains('.')) continue;
                var an = a.Name.LocalName;
                if (!EventName.IsMatch(an) || NotEvent.IsMatch(an) || !Identifier.IsMatch(a.Value) || a.Value == "True" || a.Value == "False") continue;
                if (target == null)
                {
                    target = "__e" + (++local);
                    checks.AppendLine($"            {type} {target} = null!;");
                }
                // Errors are reported at the attribute's line of the .xaml file.
                checks.AppendLine($"#line {Line(a)} \"{path}\"").AppendLine($"            {target}.{an} += this.{a.Value};").AppendLine("#line default");
            }
            var nowTemplate = inTemplate || Templates.Contains(e.Name.LocalName);
            foreach (var c in e.Elements()) Walk(c, nowTemplate);
        }
        Walk(root, false);
        if (baseType == null) return null;

        var sb = new StringBuilder();
        sb.AppendLine("// <auto-generated> XAML stand-in (stubs/XamlStubs) for " + Path.GetFileName(path) + "; not the WinUI XAML compiler's output. </auto-generated>");
        sb.AppendLine("#pragma warning disable CS0169, CS0649, CS8618, CS8625");
        if (ns != null) sb.AppendLine("namespace " + ns).AppendLine("{");
        sb.AppendLine($"    partial class {name} : {baseType}");
        sb.AppendLine("    {");
        sb.Append(fields);
        sb.AppendLine("        public void InitializeComponent() { }");
        sb.AppendLine();
        sb.AppendLine("        private void __XamlStandIn_CheckHandlers()");
        sb.AppendLine("        {");
        sb.Append(checks);
        sb.AppendLine("        }");
        sb.AppendLine("    }");
        if (isApp)
        {
            sb.AppendLine();
            sb.AppendLine("#if !DISABLE_XAML_GENERATED_MAIN");
            sb.AppendLine("    public static class Program");
            sb.AppendLine("    {");
            sb.AppendLine("        [global::System.STAThread]");
            sb.AppendLine("        static void Main(string[] args)");
            sb.AppendLine("        {");
            sb.AppendLine("            global::WinRT.ComWrappersSupport.InitializeComWrappers();");
            sb.AppendLine("            global::Microsoft.UI.Xaml.Application.Start((p) =>");
            sb.AppendLine("            {");
            sb.AppendLine("                var context = new global::Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(global::Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());");
            sb.AppendLine("                global::System.Threading.SynchronizationContext.SetSynchronizationContext(context);");
            sb.AppendLine($"                new {name}();");
            sb.AppendLine("            });");
            sb.AppendLine("        }");
            sb.AppendLine("    }");
            sb.AppendLine("#endif");
        }
        if (ns != null) sb.AppendLine("}");
        return sb.ToString();
    }
}
