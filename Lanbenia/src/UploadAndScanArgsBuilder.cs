/*
 * Turns an UploadAndScan activity's argument values into a flat array of option/value pairs for
 * the parser. The fixed options come first, in a set order, and always end with -autoscan True.
 * The optional options follow only when their values are present. Both the credential password and
 * any proxy password are passed to ActivityContextUtil.MaskPasswordText after they are read.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using Lanbenia.Activities.Utils;

namespace Lanbenia
{
    static class UploadAndScanArgsBuilder
    {
        #region Public Methods

        public static string[] BuildUploadAndScanArgs(CodeActivityContext context, UploadAndScan activity)
        {
            // Credentials arguments
            string username = context.GetValue(activity.Username);
            // The plain value is read before masking and still goes into the array. The masking
            // call receives the argument, not this string.
            string password = context.GetValue(activity.Password);
            ActivityContextUtil.MaskPasswordText(context, activity.Password);
            bool isApiCredential = activity.IsApiCredential;
            // Example: IsApiCredential true gives "-vid <username> -vkey <password>", and false
            // gives "-vuser <username> -vpassword <password>".
            string credentialsUsername = isApiCredential ? "-vid" : "-vuser";
            string credentialsPassword = isApiCredential ? "-vkey" : "-vpassword";

            // Required arguments
            List<string> argumentList = new List<string>{ "-action", "UploadAndScan"
                                                        , credentialsUsername, username
                                                        , credentialsPassword, password
                                                        , "-appname", ActivityContextUtil.Expand(context, context.GetValue(activity.ApplicationName))
                                                        , "-version", ActivityContextUtil.Expand(context, context.GetValue(activity.ScanName))
                                                        , "-createprofile", context.GetValue(activity.CreateApplication).ToString()
                                                        , "-autoscan", bool.TrueString};

            // Optional arguments            
            if (activity.Filepath != null)
            {
                string[] filepaths = context.GetValue(activity.Filepath);
                // Example: {"a","b"} adds "-filepath a -filepath b". Null or {} becomes a single
                // -filepath pair holding the binaries directory.
                if (filepaths == null || filepaths.Length == 0)
                {
                    filepaths = new string[] { ActivityContextUtil.GetBinariesDirectory(context) };
                }

                foreach (string filepath in filepaths)
                {
                    argumentList.Add("-filepath");
                    argumentList.Add(filepath);
                }
            }

            // The argument is evaluated twice, once for the test and once for the name.
            if (context.GetValue(activity.BusinessCriticality) != BusinessCriticality.Undefined)
            {
                argumentList.Add("-criticality");
                argumentList.Add(Enum.GetName(typeof(BusinessCriticality), context.GetValue(activity.BusinessCriticality)));
            }

            // The sandbox name is expanded the same way as the application and scan names, but the
            // proxy values are sent as they are.
            if (!String.IsNullOrEmpty(context.GetValue(activity.SandboxName)))
            {
                argumentList.Add("-sandboxname");
                argumentList.Add(ActivityContextUtil.Expand(context, context.GetValue(activity.SandboxName)));

                argumentList.Add("-createsandbox");
                argumentList.Add(context.GetValue(activity.CreateSandbox).ToString());
            }

            if (!String.IsNullOrEmpty(context.GetValue(activity.ProxyUsername)))
            {
                argumentList.Add("-puser");
                argumentList.Add(context.GetValue(activity.ProxyUsername));
            }

            if (!String.IsNullOrEmpty(context.GetValue(activity.ProxyPassword)))
            {
                argumentList.Add("-ppassword");
                string proxyPassword = context.GetValue(activity.ProxyPassword);
                argumentList.Add(proxyPassword);
                // Masking happens only when a proxy password was given.
                ActivityContextUtil.MaskPasswordText(context, activity.ProxyPassword);
            }

            if (!String.IsNullOrEmpty(context.GetValue(activity.ProxyHost)))
            {
                argumentList.Add("-phost");
                argumentList.Add(context.GetValue(activity.ProxyHost));
            }

            if (!String.IsNullOrEmpty(context.GetValue(activity.ProxyPort)))
            {
                argumentList.Add("-pport");
                argumentList.Add(context.GetValue(activity.ProxyPort));
            }

            // The order matches the order of the steps above, so an option and its value are
            // always adjacent.
            return argumentList.ToArray();
        }

        #endregion
    }
}
