/*
 * Workflow build activity that collects scan settings as designer-bound arguments and, when run,
 * turns them into a command-line argument array for an in-process parser. Execute logs a begin and
 * an end message as build warnings around the work. It sends the parser's normal and error output
 * into the build log through two ContextWriter instances, both at high importance, and passes the
 * parser the array built by UploadAndScanArgsBuilder. UploadAndScanDesigner edits the activity and
 * relabels the credential fields according to IsApiCredential.
 */
using Lanbenia.Activities.Utils;
using Lanbenia.Activities.Writers;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Workflow.Activities;
using System;
using System.Activities;
using System.Activities.Presentation.PropertyEditing;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace Lanbenia
{
    [Designer(typeof(UploadAndScanDesigner))]
    [ToolboxBitmap(typeof(UploadAndScan), "Images.VCLogo_16_blue.bmp")]
    [Description(Descriptions.Activity)]
    [BuildActivity(HostEnvironmentOption.All)]
    public class UploadAndScan : CodeActivity
    {  
        #region Required Arguments

        /// <summary>
        /// After ActivityContextUtil.Expand, the value is sent as the value of -appname.
        /// </summary>
        [ProcessParameter]
        [RequiredArgument]
        [Editor(Editors.BuildNumberFormatEditor, typeof(UITypeEditor))]
        [Category(Categories.BuildDefinition)]
        [Description(Descriptions.ApplicationName)]
        [DisplayName(DisplayNames.ApplicationName)]
        public InArgument<string> ApplicationName { get; set; }

        /// <summary>
        /// Sent as -createprofile using bool.ToString, which gives "True" or "False".
        /// </summary>
        [ProcessParameter]
        [RequiredArgument]
        [Category(Categories.BuildDefinition)]
        [Description(Descriptions.CreateApplication)]
        [DisplayName(DisplayNames.CreateApplication)]
        public InArgument<bool> CreateApplication { get; set; }

        /// <summary>
        /// Sent only when non-empty, and then together with -createsandbox, so CreateSandbox has no
        /// effect without a sandbox name.
        /// </summary>
        [ProcessParameter]
        [Editor(Editors.BuildNumberFormatEditor, typeof(UITypeEditor))]
        [Category(Categories.BuildDefinition)]
        [Description(Descriptions.SandboxName)]
        [DisplayName(DisplayNames.SandboxName)]
        public InArgument<string> SandboxName { get; set; }

        [ProcessParameter]
        [Category(Categories.BuildDefinition)]
        [Description(Descriptions.CreateSandbox)]
        [DisplayName(DisplayNames.CreateSandbox)]
        public InArgument<bool> CreateSandbox { get; set; }

        /// <summary>
        /// After expansion, the value is sent as the value of -version.
        /// </summary>
        [ProcessParameter]
        [RequiredArgument]
        [Editor(Editors.BuildNumberFormatEditor, typeof(UITypeEditor))]
        [Category(Categories.BuildDefinition)]
        [Description(Descriptions.ScanName)]
        [DisplayName(DisplayNames.ScanName)]
        public InArgument<string> ScanName { get; set; }

        /// <summary>
        /// The Undefined member leaves -criticality out, and any other member is sent by its enum
        /// name.
        /// </summary>
        [ProcessParameter]
        [Category(Categories.BuildDefinition)]
        [Description(Descriptions.BusinessCriticality)]
        [DisplayName(DisplayNames.BusinessCriticality)]
        public InArgument<BusinessCriticality> BusinessCriticality { get; set; }

        /// <summary>
        /// A plain bool rather than an InArgument, so it is fixed at design time and edited through
        /// the CredentialsTypeEditor combo box. True selects -vid/-vkey and false selects
        /// -vuser/-vpassword.
        /// </summary>
        [Editor(typeof(CredentialsTypeEditor), typeof(PropertyValueEditor))]
        [Category(Categories.Credentials)]
        [Description(Descriptions.CredentialsType)]
        [DisplayName(DisplayNames.CredentialsType)]
        public bool IsApiCredential { get; set; }

        /// <summary>
        /// The designer compares this label with DisplayNames.Username and switches it to
        /// DisplayNames.ID when IsApiCredential is true.
        /// </summary>
        [RequiredArgument]
        [Category(Categories.Credentials)]
        [Description(Descriptions.Username)]
        [DisplayName(DisplayNames.Username)]
        public InArgument<string> Username { get; set; }

        /// <summary>
        /// The designer switches this label to DisplayNames.Key when IsApiCredential is true.
        /// </summary>
        [RequiredArgument]
        [Category(Categories.Credentials)]
        [Description(Descriptions.Password)]
        [DisplayName(DisplayNames.Password)]
        public InArgument<string> Password { get; set; }

        /// <summary>
        /// Each proxy setting is sent only when it evaluates to a non-empty string, and the port is
        /// passed on as text, unchanged.
        /// </summary>
        [Category(Categories.ProxySettings)]
        [Description(Descriptions.ProxyHost)]
        [DisplayName(DisplayNames.ProxyHost)]
        public InArgument<string> ProxyHost { get; set; }

        [Category(Categories.ProxySettings)]
        [Description(Descriptions.ProxyPort)]
        [DisplayName(DisplayNames.ProxyPort)]
        public InArgument<string> ProxyPort { get; set; }

        [Category(Categories.ProxySettings)]
        [Description(Descriptions.ProxyUsername)]
        [DisplayName(DisplayNames.ProxyUsername)]
        public InArgument<string> ProxyUsername { get; set; }

        [Category(Categories.ProxySettings)]
        [Description(Descriptions.ProxyPassword)]
        [DisplayName(DisplayNames.ProxyPassword)]
        public InArgument<string> ProxyPassword { get; set; }

        #endregion

        #region Optional Arguments

        /// <summary>
        /// If the argument is set but evaluates to null or an empty array, the builder sends the
        /// binaries directory instead. If the argument object itself is null, no -filepath is sent.
        /// </summary>
        [RequiredArgument]
        [Category(Categories.Upload)]
        [Description(Descriptions.Filepath)]
        [DisplayName(DisplayNames.Filepath)]
        public InArgument<string[]> Filepath { get; set; }

        #endregion

        #region Activity

        /// <summary>
        /// Hides the inherited DisplayName and is kept out of the property grid.
        /// </summary>
        [Browsable(false)]
        public string DisplayName
        {
            get 
            {
                // While the base still holds the default type name "UploadAndScan",
                // DisplayNames.Activity is shown instead. Any name the user sets is returned as it
                // is.
                return base.DisplayName == typeof(UploadAndScan).Name ? DisplayNames.Activity : base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
            }
        }

        protected override void Execute(CodeActivityContext context)
        {
            // The leading CRLF separates the begin message from the log lines before it.
            context.TrackBuildWarning("\r\n" + Messages.BeginUploadAndScan);

            com.lanbenia.apiwrapper.cli.LanneRelommand.LanbeniaParser parser = new com.lanbenia.apiwrapper.cli.LanneRelommand.LanbeniaParser();
            parser.SetOutputWriter(new ContextWriter(context, BuildMessageImportance.High));
            // Same writer type as the output writer, but marked with Error severity, so the
            // parser's error stream is kept apart in the log.
            parser.SetErrorWriter(new ContextWriter(context, BuildMessageImportance.High, Microsoft.TeamFoundation.VersionControl.Client.SeverityType.Error));
            // If Parse throws, the exception leaves Execute and the end message is never logged.
            parser.Parse(UploadAndScanArgsBuilder.BuildUploadAndScanArgs(context, this));

            context.TrackBuildWarning(Messages.EndUploadAndScan);
        }

        /// <summary>
        /// Only delegates to the base, which discovers the public arguments by reflection, so every
        /// InArgument above is registered without extra code.
        /// </summary>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
        }

        #endregion
    }
}
