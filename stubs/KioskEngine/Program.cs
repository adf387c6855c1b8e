// Stand-in for the kiosk engine (the host program): registers the engine services, loads the
// kernel extension assemblies, runs their lifecycle and reads commands from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;

namespace KioskEngine
{
    /// <summary>
    /// Start registers each type of this assembly marked with EngineServiceAttribute in the
    /// ServiceLocator under the types the attribute lists, loads the extension assemblies into
    /// KernelExtension records held by KernelExtensionService, then runs PreLoad, Load, Reset and
    /// Activate in that order, turning a thrown exception into an ENG001 error. RunCommands then
    /// sends each command line to the static method whose EngineCommandAttribute name matches,
    /// ignoring case, with the rest of the line as its one argument. The call and service commands
    /// read that text as a JSON array, convert each item to its parameter type, invoke the method
    /// by reflection and print the result through Format.
    /// </summary>
    internal class KernelExtension : IKernelExtension
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public IKernelExtensionHost Host { get; set; }
    }

    [EngineService(typeof(IKernelExtensionService))]
    internal class KernelExtensionService : IKernelExtensionService
    {
        public readonly List<KernelExtension> Loaded = new List<KernelExtension>();

        public IEnumerable<IKernelExtension> Extensions
        {
            get { return Loaded; }
        }
    }

    /// <summary>Marks an engine method that answers the standard-input command of that name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal class EngineCommandAttribute : Attribute
    {
        public EngineCommandAttribute(string name, string help)
        {
            Name = name;
            Help = help;
        }

        public string Name { get; private set; }
        public string Help { get; private set; }
    }

    internal static partial class Engine
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static readonly string[] DefaultExtensions =
        {
            "Brarito/bin/Debug/Brarito.dll",
            "Brarito.HardwareServices/bin/Debug/Brarito.HardwareServices.dll",
            "Brarito.KioskServices/bin/Debug/Brarito.KioskServices.dll",
            "Brarito.TicketServices/bin/Debug/Brarito.TicketServices.dll"
        };

        public static string DataFolder { get; private set; }

        public static T Get<T>() where T : class
        {
            return ServiceLocator.Instance.GetService<T>();
        }

        private static IEnumerable<KernelExtension> Extensions
        {
            get { return ((KernelExtensionService)Get<IKernelExtensionService>()).Loaded; }
        }

        /// <summary>
        /// Usage: KioskEngine.exe [--data FOLDER] [EXTENSION.dll ...]. The data folder (default
        /// ./engine-data) holds settings.json, datastore.json, cache/, bundles/ and system.ini.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            var arguments = args.ToList();
            var at = arguments.IndexOf("--data");
            var dataFolder = at >= 0 ? arguments[at + 1] : "engine-data";
            if (at >= 0)
                arguments.RemoveRange(at, 2);
            var root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Engine).Assembly.Location), "../../../.."));
            Start(dataFolder, arguments.Count > 0 ? arguments : DefaultExtensions.Select(p => Path.Combine(root, p)).ToList());
            Console.WriteLine("ready; type help for the commands");
            RunCommands(Console.In);
            return 0;
        }

        /// <summary>
        /// Registers the engine services over the data folder, loads the extension assemblies and
        /// runs PreLoad, Load, Reset and Activate.
        /// </summary>
        internal static void Start(string dataFolder, IEnumerable<string> extensionPaths)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolder);
            // CodeBase, not Location: a test host runs the engine from a shadow copy.
            var home = Path.GetDirectoryName(new Uri(typeof(Engine).Assembly.CodeBase).LocalPath);
            foreach (var file in new[] { "settings.json", "system.ini" })
                if (!File.Exists(Path.Combine(DataFolder, file)))
                    File.Copy(Path.Combine(home, file), Path.Combine(DataFolder, file));
            if (Environment.GetEnvironmentVariable("BRARITO_LOG") == null)
                Environment.SetEnvironmentVariable("BRARITO_LOG", Path.Combine(DataFolder, "engine.log"));

            foreach (var type in typeof(Engine).Assembly.GetTypes())
            {
                var attribute = (EngineServiceAttribute)Attribute.GetCustomAttribute(type, typeof(EngineServiceAttribute));
                if (attribute == null)
                    continue;
                var service = Activator.CreateInstance(type, true);
                foreach (var serviceType in attribute.Types)
                    ServiceLocator.Instance.AddService(serviceType, service);
            }
            m_systemConfigurationAdded = false;

            foreach (var path in extensionPaths)
                LoadAssembly(path);

            Lifecycle("PreLoad", h => h.PreLoad());
            Lifecycle("Load", h => h.Load());
            Lifecycle("Reset", h => h.Reset());
            Lifecycle("Activate", h => h.Activate());
        }

        private static void LoadAssembly(string path)
        {
            try
            {
                var assembly = Assembly.LoadFrom(path);
                foreach (var type in assembly.GetTypes().Where(t => typeof(IKernelExtensionHost).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
                {
                    var host = (IKernelExtensionHost)Activator.CreateInstance(type);
                    var extension = new KernelExtension { Name = assembly.GetName().Name, Version = assembly.GetName().Version.ToString(), Host = host };
                    host.Extension = extension;
                    ((KernelExtensionService)Get<IKernelExtensionService>()).Loaded.Add(extension);
                    Console.WriteLine("loaded {0} from {1}", type.FullName, path);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("cannot load {0}: {1}", path, e.GetBaseException().Message);
            }
        }

        private static bool m_systemConfigurationAdded;

        /// <summary>
        /// Registers the engine's system configuration (system.ini, key "system") as soon as an
        /// extension's Load has registered a configuration service, so the extensions loaded after
        /// it can read it.
        /// </summary>
        private static void RegisterSystemConfiguration()
        {
            var configuration = Get<IConfigurationService>();
            if (configuration == null || m_systemConfigurationAdded)
                return;
            m_systemConfigurationAdded = true;
            Print("system configuration", configuration.Add("system", Path.Combine(DataFolder, "system.ini"), "general"));
        }

        private static void Lifecycle(string step, Func<IKernelExtensionHost, ErrorList> call)
        {
            foreach (var extension in Extensions)
            {
                ErrorList errors;
                try
                {
                    errors = call(extension.Host);
                }
                catch (Exception e)
                {
                    errors = new ErrorList { Error.NewError("ENG001", step + " threw", e) };
                }
                Print(extension.Name + " " + step, errors);
                RegisterSystemConfiguration();
            }
        }

        private static void Print(string what, ErrorList errors)
        {
            Console.WriteLine("{0}: {1} error(s)", what, errors == null ? 0 : errors.Count);
            if (errors != null)
                foreach (var error in errors)
                    Console.WriteLine("  {0}", error);
        }

        private static void RunCommands(TextReader input)
        {
            var commands = typeof(Engine).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Select(m => new { Method = m, Attribute = (EngineCommandAttribute)Attribute.GetCustomAttribute(m, typeof(EngineCommandAttribute)) })
                .Where(c => c.Attribute != null)
                .ToDictionary(c => c.Attribute.Name, c => c, StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var space = line.IndexOf(' ');
                var name = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                if (name == "quit" || name == "exit")
                    break;
                if (name == "help")
                {
                    foreach (var command in commands.Values.OrderBy(c => c.Attribute.Name))
                        Console.WriteLine("  {0,-12} {1}", command.Attribute.Name, command.Attribute.Help);
                    continue;
                }
                if (!commands.ContainsKey(name))
                {
                    Console.WriteLine("unknown command {0}; type help", name);
                    continue;
                }
                try
                {
                    commands[name].Method.Invoke(null, new object[] { rest });
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("error: {0}", e.InnerException.GetBaseException().Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: {0}", e.GetBaseException().Message);
                }
            }
        }

        [EngineCommand("functions", "lists the registered kernel functions")]
        private static void ListFunctions(string rest)
        {
            foreach (var function in ((KernelFunctionRegistry)Get<IKernelFunctionRegistryService>()).Functions)
                Console.WriteLine("  {0}({1})", function.Key, string.Join(", ", function.Value.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)));
        }

        /// <summary>call NAME [JSON arguments...]: objects and arrays become LuaTables, a function parameter prints its calls.</summary>
        [EngineCommand("call", "NAME [ARGS...]: calls a kernel function with JSON arguments, e.g. call kernel.x \"a\", 2, {\"k\":1}, fn")]
        private static void Call(string rest)
        {
            var space = rest.IndexOf(' ');
            var name = space < 0 ? rest : rest.Substring(0, space);
            var argumentText = space < 0 ? string.Empty : rest.Substring(space + 1);
            MethodInfo method;
            if (!((KernelFunctionRegistry)Get<IKernelFunctionRegistryService>()).Functions.TryGetValue(name, out method))
            {
                Console.WriteLine("no kernel function {0}", name);
                return;
            }
            Invoke(method, null, argumentText);
        }

        /// <summary>Calls the method with the JSON arguments given for its parameters in order (out parameters are skipped) and prints what it returns.</summary>
        private static void Invoke(MethodInfo method, object target, string argumentText)
        {
            var arguments = ParseArguments(argumentText).ToArray();
            var result = Invoke(method, target, ref arguments);
            Console.WriteLine(method.ReturnType == typeof(void) ? "returned" : "returned " + Format(result));
            var parameters = method.GetParameters();
            for (var i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType.IsByRef)
                    Console.WriteLine("  {0} = {1}", parameters[i].Name, Format(arguments[i]));
        }

        /// <summary>service TYPE METHOD[&lt;T&gt;] [ARGS...]: calls a method of a registered engine service, e.g. service IConfigurationService TryGetValue&lt;Boolean&gt; "system", "general", "SellTickets"</summary>
        [EngineCommand("service", "TYPE METHOD[<T>] [ARGS...]: calls a method of a registered service, e.g. service IConfigurationService GetCategoryNames \"system\"")]
        private static void CallService(string rest)
        {
            var words = rest.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                .FirstOrDefault(t => t.IsInterface && t.Name == words[0]);
            var service = type == null ? null : typeof(ServiceLocator).GetMethod("GetService").MakeGenericMethod(type).Invoke(ServiceLocator.Instance, null);
            if (service == null)
            {
                Console.WriteLine("no service {0}", words[0]);
                return;
            }
            var name = words[1].Split('<')[0];
            var generic = words[1].Contains("<") ? Type.GetType("System." + words[1].Split('<', '>')[1], true) : null;
            var argumentText = words.Length > 2 ? words[2] : string.Empty;
            var count = ParseArguments(argumentText).Count;
            var method = type.GetMethods().Concat(type.GetInterfaces().SelectMany(i => i.GetMethods()))
                .FirstOrDefault(m => m.Name == name && m.IsGenericMethodDefinition == (generic != null) && m.GetParameters().Count(p => !p.IsOut) == count);
            if (method == null)
            {
                Console.WriteLine("no method {0} of {1} taking {2} argument(s)", name, type.Name, count);
                return;
            }
            Invoke(generic == null ? method : method.MakeGenericMethod(generic), service, argumentText);
        }

        /// <summary>Calls the method with the values given for its parameters in order (out parameters are skipped); arguments come back as the call left them.</summary>
        private static object Invoke(MethodInfo method, object target, ref object[] arguments)
        {
            var parameters = method.GetParameters();
            var values = arguments;
            arguments = new object[parameters.Length];
            var next = 0;
            for (var i = 0; i < parameters.Length; i++)
                arguments[i] = parameters[i].IsOut ? null : Convert(next < values.Length ? values[next++] : null, parameters[i].ParameterType, parameters[i].Name);
            return method.Invoke(target, arguments);
        }

        /// <summary>Calls a registered kernel function as a script does and returns what it returns.</summary>
        internal static object CallFunction(string name, params object[] arguments)
        {
            return Invoke(((KernelFunctionRegistry)Get<IKernelFunctionRegistryService>()).Functions[name], null, ref arguments);
        }

        /// <summary>Reads the arguments as the items of one JSON array; a bare word stands for a function.</summary>
        private static List<object> ParseArguments(string text)
        {
            if (text.Trim().Length == 0)
                return new List<object>();
            var quoted = System.Text.RegularExpressions.Regex.Replace(text, "(?<=^|[,\\s])([A-Za-z_][A-Za-z0-9_]*)(?=\\s*(,|$))",
                m => m.Value == "true" || m.Value == "false" || m.Value == "null" ? m.Value : "\"" + m.Value + "\"");
            return ((object[])Json.DeserializeObject("[" + quoted + "]")).ToList();
        }

        private static object Convert(object value, Type type, string name)
        {
            if (type.IsByRef)
                type = type.GetElementType();
            if (type == typeof(LuaTable) || type == typeof(object))
                return KernelService.ToLua(value);
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(LuaFunction))
                return value == null ? null : new LuaFunction(args => { Console.WriteLine("{0} called with {1}", value, Format(args)); return new object[0]; });
            if (typeof(Delegate).IsAssignableFrom(type))
                return value == null ? null : MakeDelegate(type, value.ToString());
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, value);
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A delegate of any signature that prints its arguments when the extension calls it.</summary>
        private static Delegate MakeDelegate(Type type, string label)
        {
            var invoke = type.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var print = typeof(Engine).GetMethod("PrintCall", BindingFlags.Static | BindingFlags.NonPublic);
            Expression body = Expression.Call(print, Expression.Constant(label),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            if (invoke.ReturnType != typeof(void))
                body = Expression.Block(body, Expression.Default(invoke.ReturnType));
            return Expression.Lambda(type, body, parameters).Compile();
        }

        private static void PrintCall(string label, object[] args)
        {
            Console.WriteLine("{0} called with {1}", label, Format(args));
        }

        internal static string Format(object value)
        {
            var table = value as LuaTable;
            if (table != null)
                return "{" + string.Join(", ", table.Keys.Cast<object>().OrderBy(k => k.ToString()).Select(k => Format(k) + "=" + Format(table[k]))) + "}";
            if (value is string)
                return "\"" + value + "\"";
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            var sequence = value as System.Collections.IEnumerable;
            if (sequence != null)
                return "[" + string.Join(", ", sequence.Cast<object>().Select(Format)) + "]";
            if (value != null && value.GetType().IsClass && !value.GetType().Namespace.StartsWith("System"))
                return Json.Serialize(value);
            return value == null ? "nil" : value is bool ? value.ToString().ToLowerInvariant() : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [EngineCommand("callbacks", "[MS]: waits up to MS (default 0) for a callback, then runs every queued callback")]
        private static void RunCallbacks(string rest)
        {
            var count = ((CallbackService)Get<ICallbackService>()).Drain(rest.Length == 0 ? 0 : int.Parse(rest));
            Console.WriteLine("{0} callback(s) run", count);
        }

        [EngineCommand("queue", "offers each queued message to the ProcessMessage handlers")]
        private static void ProcessQueue(string rest)
        {
            int depth;
            var queue = (QueueService)Get<IQueueService>();
            var handled = queue.Process();
            queue.GetDepth(out depth);
            Console.WriteLine("{0} message(s) handled, {1} waiting", handled, depth);
        }

        [EngineCommand("pages", "lists the registered preference pages")]
        private static void ListPages(string rest)
        {
            foreach (var page in ((PreferenceService)Get<IPreferenceService>()).Pages)
                Console.WriteLine("  {0,-40} {1} ({2})", page.Key, page.Name, page.Path);
        }

        /// <summary>page KEY [SECONDS]: with SECONDS the window presses OK by itself after that time.</summary>
        [EngineCommand("page", "KEY [SECONDS]: opens a preference page (LoadValues, SaveValues on OK); SECONDS presses OK by itself")]
        private static void OpenPage(string rest)
        {
            var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var page = ((PreferenceService)Get<IPreferenceService>()).Pages.FirstOrDefault(p => string.Equals(p.Key, words[0], StringComparison.OrdinalIgnoreCase));
            if (page == null)
            {
                Console.WriteLine("no preference page {0}", words[0]);
                return;
            }
            var control = (Control)page.Host;
            page.Host.LoadValues(page);
            using (var form = new Form { Text = page.Name, Width = Math.Max(control.Width + 40, 480), Height = control.Height + 110 })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.None, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                ok.SetBounds(form.ClientSize.Width - 180, form.ClientSize.Height - 35, 80, 25);
                cancel.SetBounds(form.ClientSize.Width - 90, form.ClientSize.Height - 35, 80, 25);
                control.Location = new System.Drawing.Point(10, 10);
                control.Size = new System.Drawing.Size(form.ClientSize.Width - 20, form.ClientSize.Height - 60);
                control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ok.Click += (s, e) =>
                {
                    var saved = page.Host.SaveValues(page);
                    Console.WriteLine("SaveValues returned {0}", saved.ToString().ToLowerInvariant());
                    if (saved)
                        form.DialogResult = DialogResult.OK;
                };
                form.Controls.AddRange(new Control[] { control, ok, cancel });
                form.CancelButton = cancel;
                if (words.Length > 1)
                {
                    var timer = new Timer { Interval = (int)(double.Parse(words[1]) * 1000) };
                    timer.Tick += (s, e) => { timer.Stop(); ok.PerformClick(); if (form.DialogResult != DialogResult.OK) form.DialogResult = DialogResult.Cancel; };
                    timer.Start();
                }
                Console.WriteLine("page {0} closed with {1}", page.Key, form.ShowDialog());
                form.Controls.Remove(control);
            }
        }

        [EngineCommand("canswitch", "asks each extension whether a bundle switch may go ahead")]
        private static void CanSwitch(string rest)
        {
            foreach (var extension in Extensions)
            {
                ErrorList errors;
                var can = extension.Host.CanSwitch(out errors);
                Print(extension.Name + " CanSwitch " + can.ToString().ToLowerInvariant(), errors);
            }
        }

        [EngineCommand("reset", "runs Reset on each extension")]
        private static void Reset(string rest)
        {
            Lifecycle("Reset", h => h.Reset());
        }

        [EngineCommand("activate", "runs Activate on each extension")]
        private static void Activate(string rest)
        {
            Lifecycle("Activate", h => h.Activate());
        }

        [EngineCommand("deactivate", "runs Deactivate on each extension")]
        private static void Deactivate(string rest)
        {
            Lifecycle("Deactivate", h => h.Deactivate());
        }

        [EngineCommand("crash", "[MESSAGE]: hands each extension a host crash")]
        private static void Crash(string rest)
        {
            foreach (var extension in Extensions)
                extension.Host.HandleHostCrash(new Exception(rest.Length == 0 ? "host crash" : rest));
            Console.WriteLine("host crash handled");
        }

        [EngineCommand("sleep", "MS: waits, letting timers and background work run")]
        private static void Sleep(string rest)
        {
            System.Threading.Thread.Sleep(int.Parse(rest));
        }
    }
}
