using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Caliburn.Micro;
using ObriNo.Scanning.Wpf.Ui.Shell;
using Xunit;

namespace ObriNo.Tests.Scanning
{
    /// <summary>
    /// The scanning app's views read from the source tree against its view models by name, as the app's view
    /// locator and binder join them (WPF types are never loaded: Mono has none).
    /// </summary>
    public class ScanningViewTests
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly XNamespace Cal = "http://www.caliburnproject.org";
        // Elements that are named but not meant to bind: the add form's panel, always shown, keeps the name of
        // the edit form's panel; the competitor view keeps the names its first code-behind gave its two panels,
        // which bind ShowEditPanel and ShowConfirmDelete by hand.
        private static readonly string[] Unbound = { "AddCompetitorView.EditPanel", "CompetitorView.EditPanel", "CompetitorView.ConfirmDeleteOverlay" };

        private static readonly Regex LongForm = new Regex(@"^\[\s*Event\s+\w+\s*\]\s*=\s*\[\s*Action\s+(?<action>.+)\]$", RegexOptions.IgnoreCase);
        private static readonly Regex ActionForm = new Regex(@"^(?<method>\w+)\s*(\((?<args>.*)\))?$");

        [Fact]
        public void EveryViewNamesMembersOfItsViewModelAndEveryScreenHasAView()
        {
            // The source tree holds the test's build output: its root is the folder with ObriNo.sln.
            var root = Path.GetDirectoryName(typeof(ScanningViewTests).Assembly.Location);
            while (root != null && !File.Exists(Path.Combine(root, "ObriNo.sln")))
            {
                root = Path.GetDirectoryName(root);
            }

            Assert.NotNull(root);

            var assembly = typeof(AppViewModel).Assembly;
            var shapes = Shape.Of(assembly);
            var views = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(Path.Combine(root, "ObriNo.Scanning.Wpf", "src"), "*View.xaml", SearchOption.AllDirectories))
            {
                views[(string)XDocument.Load(file).Root.Attribute(Xaml + "Class")] = file;
            }

            var problems = new List<string>();
            foreach (var view in views)
            {
                var model = shapes.FirstOrDefault(s => s.Type.FullName == view.Key + "Model");
                if (model == null)
                {
                    problems.Add($"{view.Key}: no view model {view.Key}Model");
                    continue;
                }

                var xaml = XDocument.Load(view.Value);
                problems.AddRange(Drift(view.Key, xaml, model));

                // A view model that the view composes (by a content control's name, or as the items of a list
                // shown through View.Model) must have a view of its own; screens are checked below.
                foreach (var composed in Composed(xaml, model, shapes).Where(s => !s.IsScreen))
                {
                    problems.Add(HasView(composed, shapes, views) ? null : $"{view.Key}: {composed.Type.FullName} has no view");
                }
            }

            // Every screen (and every other view model the code shows as one) has a view; a base of screens is
            // none itself.
            foreach (var screen in shapes.Where(s => s.IsConcrete && s.IsScreen && !shapes.Any(d => d.BaseType == s.Type)))
            {
                problems.Add(HasView(screen, shapes, views) ? null : $"{screen.Type.FullName} has no view");
            }

            var found = problems.Where(p => p != null).Distinct().ToList();
            Assert.True(found.Count == 0, string.Join(Environment.NewLine, found));
        }

        private static IEnumerable<string> Drift(string view, XDocument xaml, Shape model)
        {
            foreach (var element in xaml.Descendants())
            {
                var name = (string)element.Attribute(Xaml + "Name") ?? (string)element.Attribute("Name");
                // Names inside templates, names with "_" and grid columns (no framework elements) are not bound
                // by convention.
                if (name != null && !InTemplate(element) && !name.Contains("_") && !element.Name.LocalName.Contains("Column")
                    && !model.Members.Contains(name) && !Unbound.Contains(view.Split('.').Last() + "." + name))
                {
                    yield return $"{view}: x:Name {name} names no member of {model.Type.Name}";
                }

                var attach = (string)element.Attribute(Cal + "Message.Attach");
                foreach (var part in (attach ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var longForm = LongForm.Match(part.Trim());
                    var action = ActionForm.Match(longForm.Success ? longForm.Groups["action"].Value.Trim() : part.Trim());
                    var method = action.Groups["method"].Value;
                    var arity = action.Groups["args"].Success
                        ? action.Groups["args"].Value.Split(',').Count(a => a.Trim().Length > 0)
                        : (int?)null;
                    if (!action.Success || !model.Arities.Any(m => m.Key == method && (arity == null || m.Value == null || m.Value == arity)))
                    {
                        yield return $"{view}: Message.Attach \"{part.Trim()}\" names no method of {model.Type.Name}";
                    }
                }
            }
        }

        private static IEnumerable<Shape> Composed(XDocument xaml, Shape model, List<Shape> shapes)
        {
            foreach (var element in xaml.Descendants().Where(e => !InTemplate(e)))
            {
                var bound = (string)element.Attribute(Cal + "View.Model");
                var property = element.Name.LocalName.EndsWith("ContentControl") && element.Attribute("Content") == null
                    ? (string)element.Attribute(Xaml + "Name")
                    : bound != null ? Regex.Match(bound, @"^\{Binding\s+(?:Path=)?(\w+)\}$").Groups[1].Value : null;
                if (!string.IsNullOrEmpty(property) && model.Properties.TryGetValue(property, out var type))
                {
                    foreach (var shown in Implementations(type, shapes))
                    {
                        yield return shown;
                    }
                }
            }

            // Items shown through View.Model="{Binding}" in the item template of a named list.
            foreach (var host in xaml.Descendants().Where(e => (string)e.Attribute(Cal + "View.Model") == "{Binding}"))
            {
                var list = (string)host.Ancestors().Select(a => a.Attribute(Xaml + "Name")).FirstOrDefault(a => a != null);
                if (list != null && model.Properties.TryGetValue(list, out var type) && type != null)
                {
                    foreach (var shown in ElementTypes(type).SelectMany(item => Implementations(item, shapes)))
                    {
                        yield return shown;
                    }
                }
            }
        }

        // The locator's rule: "…ViewModel" → "…View" for the type or one of its base types.
        private static bool HasView(Shape shape, List<Shape> shapes, Dictionary<string, string> views)
        {
            for (var s = shape; s != null; s = shapes.FirstOrDefault(b => b.Type == s.BaseType))
            {
                var name = s.Type.FullName.Split('`')[0];
                if (name.EndsWith("ViewModel") && views.ContainsKey(name.Substring(0, name.Length - "Model".Length).Replace(".ViewModels.", ".Views.")))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool InTemplate(XElement element)
        {
            return element.Ancestors().Any(a => a.Name.LocalName.EndsWith("Template"));
        }

        // A class of the app, or the app's implementations of an interface or abstract class; nothing else.
        private static IEnumerable<Shape> Implementations(Type type, List<Shape> shapes)
        {
            return type == null || type == typeof(object)
                ? Enumerable.Empty<Shape>()
                : shapes.Where(s => s.IsConcrete && (s.Type == type || s.Is(type, shapes)));
        }

        // T of a type that is an IEnumerable<T>.
        private static IEnumerable<Type> ElementTypes(Type type)
        {
            return Safe(type.GetInterfaces, new Type[0]).Concat(type.IsInterface ? new[] { type } : new Type[0])
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GetGenericArguments()[0]);
        }

        // Mono cannot resolve the WPF types in a signature: such a member is taken as far as it can be read.
        private static T Safe<T>(Func<T> read, T otherwise)
        {
            try
            {
                return read();
            }
            catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException)
            {
                return otherwise;
            }
        }

        /// <summary>
        /// What a type of the app offers a view, read once: each member on its own, as Mono cannot resolve a WPF
        /// type in a signature, and kinds by interfaces and base types (IsAssignableFrom lays a type out, which
        /// fails on a field of a WPF type).
        /// </summary>
        private sealed class Shape
        {
            public Type Type;
            public Type BaseType;
            public Type[] Interfaces;
            public bool IsConcrete;
            public bool IsScreen;
            public HashSet<string> Members;
            public Dictionary<string, Type> Properties;
            public List<KeyValuePair<string, int?>> Arities;

            public bool Is(Type type, List<Shape> shapes)
            {
                for (var s = this; s != null; s = shapes.FirstOrDefault(b => b.Type == s.BaseType))
                {
                    if (s.BaseType == type || s.BaseType != null && s.BaseType.IsGenericType && s.BaseType.GetGenericTypeDefinition() == type)
                    {
                        return true;
                    }
                }

                return Interfaces.Contains(type);
            }

            public static List<Shape> Of(Assembly assembly)
            {
                // The views and controls derive from WPF types that Mono lacks: only the others load.
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                const BindingFlags members = BindingFlags.Public | BindingFlags.Instance;
                var read = types.Select(t => new
                {
                    Type = t,
                    Properties = Safe(() => t.GetProperties(members), new PropertyInfo[0]).Where(p => Safe(() => p.GetIndexParameters().Length == 0, true)).ToArray(),
                    Methods = Safe(() => t.GetMethods(members), new MethodInfo[0])
                }).ToList();

                var shapes = new List<Shape>();
                foreach (var r in read)
                {
                    var t = r.Type;
                    var shape = new Shape
                    {
                        Type = t,
                        Members = new HashSet<string>(r.Properties.Select(p => p.Name).Concat(r.Methods.Select(m => m.Name))),
                        Properties = r.Properties.GroupBy(p => p.Name).ToDictionary(p => p.Key, p => Safe(() => p.First().PropertyType, null)),
                        Arities = r.Methods.Select(m => new KeyValuePair<string, int?>(m.Name, Safe(() => (int?)m.GetParameters().Length, null))).ToList(),
                        Interfaces = Safe(t.GetInterfaces, new Type[0]),
                        BaseType = Safe(() => t.BaseType, null),
                        IsConcrete = Safe(() => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters, false)
                    };
                    // A screen, or a type that implements one of the app's own "…ViewModel" interfaces (overlays,
                    // import steps).
                    shape.IsScreen = shape.Interfaces.Any(i => i == typeof(IScreen) || i.Assembly == assembly && i.Name.EndsWith("ViewModel"));
                    shapes.Add(shape);
                }

                return shapes;
            }
        }
    }
}
