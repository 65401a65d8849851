namespace Lanbenia.Activities.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Activities;
    using Microsoft.TeamFoundation.Build.Client;
    using Microsoft.TeamFoundation.Build.Workflow.Activities;

    /// <summary>Tfs activity util that performs common operations on build definition and build variables</summary>
    ///
    internal static class ActivityContextUtil
    {
        /// <summary>Gets expanded build directory</summary>
        ///
        /// <param name="context">code activity context</param>
        ///
        /// <returns>expanded build directory</returns>
        ///
        public static string GetBuildDirectory(ActivityContext context)
        {
            if (context == null)
            {
                return null;
            }

            IBuildAgent agent = context.GetExtension<IBuildAgent>();

            if (agent == null)
            {
                return null;
            }

            IBuildDetail build = context.GetExtension<IBuildDetail>();

            if (build == null)
            {
                return null;
            }

            IBuildDefinition definition = build.BuildDefinition;

            if (definition == null)
            {
                return null;
            }

            // The directory is expanded per build definition on this agent; without an agent, a
            // build or a definition, a null is returned and nothing is thrown.
            return agent.GetExpandedBuildDirectory(definition);
        }

        /// <summary>Computes the binaries directory as '{BuildDirectory}\bin'</summary>
        ///
        /// <param name="context">code activity context</param>
        ///
        /// <returns>combined build,bin path</returns>
        ///
        public static string GetBinariesDirectory(ActivityContext context)
        {
            if (context == null)
            {
                return null;
            }

            string binPath = ActivityContextUtil.GetBuildDirectory(context);

            // An empty build directory counts like a missing one, so no relative "\bin" path is
            // ever returned.
            if (string.IsNullOrEmpty(binPath))
            {
                return null;
            }

            // The bin folder is only composed and never checked, so "C:\b\1" becomes "C:\b\1\bin"
            // whether or not it exists.
            return string.Format("{0}\\bin", binPath);
        }

        /// <summary>build variable and macro expansion used in passing build number to scan name for API 3.0</summary>
        ///
        /// <param name="context">code activity context</param>
        ///
        /// <param name="inputText">text which requires variable expansion</param>
        ///
        /// <returns>build number</returns>
        ///
        public static string Expand(ActivityContext context, string inputText)
        {
            if (context != null && (!string.IsNullOrEmpty(inputText)))
            {
                List<string> tokens = UpdateBuildNumber.ExtractTokens(inputText);

                if ((tokens != null) && (tokens.Count > 0))
                {
                    IBuildDetail build = context.GetExtension<IBuildDetail>();

                    // One timestamp is taken before the loop, so every date macro in the text
                    // expands to the same moment.
                    DateTime time = DateTime.Now;

                    foreach (string token in tokens)
                    {
                        // The search ignores case, but Replace below is case-sensitive, so a token
                        // in different case than the one extracted may be left in place.
                        int pos = inputText.IndexOf(token, StringComparison.OrdinalIgnoreCase);

                        if (pos > -1)
                        {
                            try
                            {
                                // The text before the token is passed as its prefix, and the
                                // positions are taken again for each token, because earlier
                                // replacements change the text.
                                string expanded = UpdateBuildNumber.ExpandToken(token, inputText.Substring(0, pos), build, time, null, false);
                                // Every occurrence of the token is replaced at once, not only the
                                // one at pos.
                                inputText = inputText.Replace(token, expanded);
                            }
                            catch (InvalidMacroInBuildNumberException)
                            {
                            }
                        }
                    }
                }
            }

            return inputText;
        }

        /// <summary>Masks a password argument with a number of masking characters.</summary>
        ///
        /// <param name="context">code activity context</param>
        ///
        /// <param name="argument">password argument</param>
        ///
        public static void MaskPasswordText(ActivityContext context, InArgument<string> argument)
        {
            if (context == null || string.IsNullOrEmpty(context.GetValue(argument)))
            {
                return;
            }

            // A fixed eight-asterisk mask is written, so the stored value no longer shows the
            // password's length. A null or empty value is left unmasked.
            context.SetValue(argument, new string(ActivityContextUtil.PasswordMaskingChar, ActivityContextUtil.PasswordMaskLength));
        }

        /// <summary>constant which stores password masking character</summary>
        private const char PasswordMaskingChar = '*';

        /// <summary>constant which stores password mask length</summary>
        private const int PasswordMaskLength = 8;
    }
}
