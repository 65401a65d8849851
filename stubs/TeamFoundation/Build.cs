// STAND-IN: not the Team Foundation Server build API, which cannot be had here. It holds only the
// members that the Upload and Scan activity and its designer call, doing their work plainly:
// the build detail, definition and agent that a host fills in, $(Name) macro expansion, and the
// build log, which is printed to the console.
using System;
using System.Activities;
using System.Activities.Statements;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Markup;
using Microsoft.TeamFoundation.Build.Client;

namespace Microsoft.TeamFoundation.Build.Client
{
    public enum BuildMessageImportance
    {
        High,
        Normal,
        Low,
    }

    public interface IBuildDefinition
    {
        string Name { get; }
        string TeamProject { get; }
    }

    public interface IBuildDetail
    {
        IBuildDefinition BuildDefinition { get; }
    }

    public interface IBuildAgent
    {
        string GetExpandedBuildDirectory(IBuildDefinition definition);
    }

    /// <summary>A build definition that a host names.</summary>
    public sealed class BuildDefinition : IBuildDefinition
    {
        public BuildDefinition(string name, string teamProject)
        {
            Name = name;
            TeamProject = teamProject;
        }

        public string Name { get; private set; }
        public string TeamProject { get; private set; }
    }

    /// <summary>The build that a host runs.</summary>
    public sealed class BuildDetail : IBuildDetail
    {
        public BuildDetail(IBuildDefinition definition)
        {
            BuildDefinition = definition;
        }

        public IBuildDefinition BuildDefinition { get; private set; }
    }

    /// <summary>
    /// An agent whose build directory may hold $(BuildDefinitionName) and $(TeamProject), which
    /// are expanded for the definition.
    /// </summary>
    public sealed class BuildAgent : IBuildAgent
    {
        private readonly string buildDirectory;

        public BuildAgent(string buildDirectory)
        {
            this.buildDirectory = buildDirectory;
        }

        public string GetExpandedBuildDirectory(IBuildDefinition definition)
        {
            return buildDirectory.Replace("$(BuildDefinitionName)", definition.Name).Replace("$(TeamProject)", definition.TeamProject);
        }
    }
}

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum SeverityType
    {
        Error,
        Warning,
    }
}

namespace Microsoft.TeamFoundation.Build.Workflow
{
    public enum BrowsableContext
    {
        Always,
    }

    /// <summary>How a process parameter shows in a build definition.</summary>
    public sealed class ProcessParameterMetadata
    {
        public string ParameterName { get; set; }
        public string Category { get; set; }
        public BrowsableContext BrowsableWhen { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public string Editor { get; set; }
    }

    /// <summary>The process parameters' metadata, by parameter name.</summary>
    public sealed class ProcessParameterMetadataCollection : KeyedCollection<string, ProcessParameterMetadata>
    {
        protected override string GetKeyForItem(ProcessParameterMetadata item)
        {
            return item.ParameterName;
        }
    }
}

namespace Microsoft.TeamFoundation.Build.Workflow.Activities
{
    public enum HostEnvironmentOption
    {
        All,
    }

    /// <summary>Marks an activity that a build may run, and where.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BuildActivityAttribute : Attribute
    {
        public BuildActivityAttribute(HostEnvironmentOption hostEnvironmentOption)
        {
            HostEnvironmentOption = hostEnvironmentOption;
        }

        public HostEnvironmentOption HostEnvironmentOption { get; private set; }
    }

    public sealed class InvalidMacroInBuildNumberException : Exception
    {
        public InvalidMacroInBuildNumberException(string macro)
            : base(string.Format("The macro {0} is not valid.", macro))
        {
        }
    }

    /// <summary>$(Name) macros, as in a build number format.</summary>
    public static class UpdateBuildNumber
    {
        /// <summary>The distinct $(...) tokens of the text, in order.</summary>
        public static List<string> ExtractTokens(string text)
        {
            var tokens = new List<string>();
            foreach (Match m in Regex.Matches(text ?? "", @"\$\([^)]+\)"))
            {
                if (!tokens.Contains(m.Value))
                    tokens.Add(m.Value);
            }
            return tokens;
        }

        /// <summary>
        /// The value of one token: $(BuildDefinitionName) and $(TeamProject) from the build,
        /// $(Date:format), $(Year:yyyy), $(Month), $(DayOfMonth), $(Hours), $(Minutes) and
        /// $(Seconds) from the time, and a name in variables. Another token throws
        /// InvalidMacroInBuildNumberException, unless keepUnknown returns it as it is.
        /// precedingText is the text before the token.
        /// </summary>
        public static string ExpandToken(string token, string precedingText, IBuildDetail build, DateTime time,
            IDictionary<string, string> variables, bool keepUnknown)
        {
            string name = token.Substring(2, token.Length - 3);
            string format = null;
            int colon = name.IndexOf(':');
            if (colon >= 0)
            {
                format = name.Substring(colon + 1);
                name = name.Substring(0, colon);
            }
            string value;
            if (variables != null && variables.TryGetValue(name, out value))
                return value;
            IBuildDefinition definition = build != null ? build.BuildDefinition : null;
            switch (name.ToLowerInvariant())
            {
                case "builddefinitionname":
                    if (definition != null) return definition.Name;
                    break;
                case "teamproject":
                    if (definition != null) return definition.TeamProject;
                    break;
                case "date":
                    return time.ToString(format ?? "yyyyMMdd", CultureInfo.InvariantCulture);
                case "year":
                    return time.ToString(format ?? "yyyy", CultureInfo.InvariantCulture);
                case "month":
                    return time.ToString("MM", CultureInfo.InvariantCulture);
                case "dayofmonth":
                    return time.ToString("dd", CultureInfo.InvariantCulture);
                case "hours":
                    return time.ToString("HH", CultureInfo.InvariantCulture);
                case "minutes":
                    return time.ToString("mm", CultureInfo.InvariantCulture);
                case "seconds":
                    return time.ToString("ss", CultureInfo.InvariantCulture);
            }
            if (keepUnknown)
                return token;
            throw new InvalidMacroInBuildNumberException(token);
        }
    }

    /// <summary>The build log: each line is printed to the console, marked by its kind.</summary>
    public static class BuildLog
    {
        public static void TrackBuildMessage(this CodeActivityContext context, string message)
        {
            TrackBuildMessage(context, message, BuildMessageImportance.Normal);
        }

        public static void TrackBuildMessage(this CodeActivityContext context, string message, BuildMessageImportance importance)
        {
            Console.Out.WriteLine("[message] {0}", message);
        }

        public static void TrackBuildWarning(this CodeActivityContext context, string message)
        {
            Console.Out.WriteLine("[warning] {0}", message);
        }

        public static void TrackBuildError(this CodeActivityContext context, string message)
        {
            Console.Out.WriteLine("[error] {0}", message);
        }
    }

    /// <summary>Gets the build directory of the running build on its agent.</summary>
    public sealed class GetBuildDirectory : CodeActivity<string>
    {
        protected override string Execute(CodeActivityContext context)
        {
            return context.GetExtension<IBuildAgent>().GetExpandedBuildDirectory(context.GetExtension<IBuildDetail>().BuildDefinition);
        }
    }

    /// <summary>Runs its activities in order, on a build agent.</summary>
    [ContentProperty("Activities")]
    public sealed class AgentScope : Activity
    {
        private readonly Collection<Activity> activities = new Collection<Activity>();

        public Collection<Activity> Activities
        {
            get { return activities; }
        }

        public AgentScope()
        {
            Implementation = () =>
            {
                var sequence = new Sequence();
                foreach (Activity activity in activities)
                    sequence.Activities.Add(activity);
                return sequence;
            };
        }
    }
}
