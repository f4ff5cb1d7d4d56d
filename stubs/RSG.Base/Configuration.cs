// Stand-in for the outside RSG.Base.Configuration library, which can't be had here: the tools
// configuration, read from tools.config.xml beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RSG.Base.Configuration
{
    public interface IBranch
    {
        string Art { get; }
    }

    public interface IProject
    {
        string Name { get; }
        string Root { get; }
        IBranch DefaultBranch { get; }
    }

    public interface IConfig
    {
        string ToolsRoot { get; }
        string ToolsLogs { get; }
        IProject Project { get; }
        IDictionary<string, IProject> DLCProjects { get; }
    }

    public static class ConfigFactory
    {
        public static IConfig CreateConfig()
        {
            return new Config(XElement.Load(Config.FullPath("tools.config.xml")));
        }
    }

    internal class Branch : IBranch
    {
        public string Art { get; set; }
    }

    internal class Project : IProject
    {
        public string Name { get; private set; }
        public string Root { get; private set; }
        public IBranch DefaultBranch { get; private set; }

        public Project(XElement element)
        {
            Name = (string)element.Attribute("name");
            Root = Config.FullPath((string)element.Attribute("root"));
            DefaultBranch = new Branch { Art = (string)element.Attribute("art") };
        }
    }

    internal class Config : IConfig
    {
        private readonly XElement root;

        public string ToolsRoot { get; private set; }
        public string ToolsLogs { get; private set; }
        public IProject Project { get; private set; }

        /// <summary>
        /// A new dictionary on each call, so callers may add to it.
        /// </summary>
        public IDictionary<string, IProject> DLCProjects
        {
            get { return root.Elements("dlc").Select(e => new Project(e)).ToDictionary(p => p.Name, p => (IProject)p); }
        }

        public Config(XElement root)
        {
            this.root = root;
            ToolsRoot = FullPath((string)root.Attribute("toolsRoot"));
            ToolsLogs = FullPath((string)root.Attribute("toolsLogs"));
            Project = new Project(root.Element("project"));
        }

        /// <summary>
        /// Takes a relative path from the program's folder.
        /// </summary>
        internal static string FullPath(string path)
        {
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }
    }
}
