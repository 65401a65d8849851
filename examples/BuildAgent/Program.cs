using System;
using System.Activities;
using System.Collections.Generic;
using Lanbenia;
using Microsoft.TeamFoundation.Build.Client;

namespace BuildAgent
{
    /// <summary>
    /// Does the build host's part for the Upload and Scan activity: creates it with the argument
    /// values of the command line (Name=Value, named as the activity's arguments, plus
    /// BuildDirectory, BuildDefinition and TeamProject), hands it the build and the agent, and runs
    /// it. What it prints is the build log.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                string[] pair = arg.Split(new[] { '=' }, 2);
                values[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            Func<string, string> value = name => values.ContainsKey(name) ? values[name] : null;

            var activity = new UploadAndScan
            {
                ApplicationName = value("ApplicationName"),
                CreateApplication = bool.Parse(value("CreateApplication") ?? "false"),
                SandboxName = value("SandboxName"),
                CreateSandbox = bool.Parse(value("CreateSandbox") ?? "false"),
                ScanName = value("ScanName"),
                BusinessCriticality = (BusinessCriticality)Enum.Parse(typeof(BusinessCriticality), value("BusinessCriticality") ?? "Undefined"),
                IsApiCredential = bool.Parse(value("IsApiCredential") ?? "false"),
                Username = value("Username"),
                Password = value("Password"),
                ProxyHost = value("ProxyHost"),
                ProxyPort = value("ProxyPort"),
                ProxyUsername = value("ProxyUsername"),
                ProxyPassword = value("ProxyPassword"),
                // The designer leaves the file paths bound to an empty array: the build's binaries.
                Filepath = (value("Filepath") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
            };

            var invoker = new WorkflowInvoker(activity);
            invoker.Extensions.Add(new BuildDetail(new BuildDefinition(value("BuildDefinition") ?? "Build", value("TeamProject") ?? "Project")));
            invoker.Extensions.Add(new Microsoft.TeamFoundation.Build.Client.BuildAgent(value("BuildDirectory") ?? Environment.CurrentDirectory));
            invoker.Invoke();
        }
    }
}
