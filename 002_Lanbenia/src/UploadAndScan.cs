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
    /// <summary>
    /// Build activity that turns its arguments into a command-line argument list and runs it
    /// through the scanning parser. Parser output and errors go to the build log.
    /// </summary>
    [Designer(typeof(UploadAndScanDesigner))]
    [ToolboxBitmap(typeof(UploadAndScan), "Images.VCLogo_16_blue.bmp")]
    [Description("Upload and Scan with Lanbenia")]
    [BuildActivity(HostEnvironmentOption.All)]
    public class UploadAndScan : CodeActivity
    {  
        #region Required Arguments

        /// <summary>
        /// The numbered DisplayNames order the properties inside each category of the property
        /// grid.
        /// </summary>
        [ProcessParameter]
        [RequiredArgument]
        [Editor("Microsoft.TeamFoundation.Build.Controls.BuildNumberFormatEditor, Microsoft.TeamFoundation.Build.Controls", typeof(UITypeEditor))]
        [Category("3. Build Definition Arguments")]
        [Description("Enter the name of the application.  This can be an application that already exists on the Lanbenia Platform, or a new one that TFS creates.")]
        [DisplayName("1. Application Name")]
        public InArgument<string> ApplicationName { get; set; }

        [ProcessParameter]
        [RequiredArgument]
        [Category("3. Build Definition Arguments")]
        [Description("True to create a new application if a matching application is not found on the Lanbenia Platform.")]
        [DisplayName("2. Create Application")]
        public InArgument<bool> CreateApplication { get; set; }

        [ProcessParameter]
        [Editor("Microsoft.TeamFoundation.Build.Controls.BuildNumberFormatEditor, Microsoft.TeamFoundation.Build.Controls", typeof(UITypeEditor))]
        [Category("3. Build Definition Arguments")]
        [Description("Enter the name of the sandbox.  This can be a sandbox that already exists on the Lanbenia Platform, or a new one that TFS creates.")]
        [DisplayName("4. Sandbox Name")]
        public InArgument<string> SandboxName { get; set; }

        [ProcessParameter]
        [Category("3. Build Definition Arguments")]
        [Description("True to create a new sandbox if a sandbox name is provided and a matching sandbox is not found on the Lanbenia Platform.")]
        [DisplayName("5. Create Sandbox")]
        public InArgument<bool> CreateSandbox { get; set; }

        [ProcessParameter]
        [RequiredArgument]
        [Editor("Microsoft.TeamFoundation.Build.Controls.BuildNumberFormatEditor, Microsoft.TeamFoundation.Build.Controls", typeof(UITypeEditor))]
        [Category("3. Build Definition Arguments")]
        [Description("The name of the scan request.")]
        [DisplayName("6. Scan Name")]
        public InArgument<string> ScanName { get; set; }

        [ProcessParameter]
        [Category("3. Build Definition Arguments")]
        [Description("Enter the business criticality for the application.")]
        [DisplayName("3. Business Criticality")]
        public InArgument<BusinessCriticality> BusinessCriticality { get; set; }

        /// <summary>
        /// A plain bool, not an InArgument, so it is fixed at design time. The converters show it
        /// as the credential type, and the argument builder reads it directly.
        /// </summary>
        [Editor(typeof(CredentialsTypeEditor), typeof(PropertyValueEditor))]
        [Category("1. Lanbenia Credentials")]
        [Description("Enter the Lanbenia user credentials type.")]
        [DisplayName("1. Type")]
        public bool IsApiCredential { get; set; }

        /// <summary>
        /// The designer compares this exact label, "2. Username", and switches it to "2. ID" when
        /// IsApiCredential is true. Keep it in step with UploadAndScanDesigner.
        /// </summary>
        [RequiredArgument]
        [Category("1. Lanbenia Credentials")]
        [Description("Enter your Lanbenia user credentials for all build requests.")]
        [DisplayName("2. Username")]
        public InArgument<string> Username { get; set; }

        /// <summary>
        /// The designer switches this label to "3. Key" when IsApiCredential is true.
        /// </summary>
        [RequiredArgument]
        [Category("1. Lanbenia Credentials")]
        [Description("Enter your Lanbenia user credentials for all build requests.")]
        [DisplayName("3. Password")]
        public InArgument<string> Password { get; set; }

        [Category("4. Proxy Settings")]
        [Description("Enter the proxy host.")]
        [DisplayName("1. Proxy Host")]
        public InArgument<string> ProxyHost { get; set; }

        [Category("4. Proxy Settings")]
        [Description("Enter the port number if the proxy host has a port.")]
        [DisplayName("2. Proxy Port")]
        public InArgument<string> ProxyPort { get; set; }

        [Category("4. Proxy Settings")]
        [Description("If the proxy server is password protected, enter your username and password in the Username and Password fields.")]
        [DisplayName("3. Proxy Username")]
        public InArgument<string> ProxyUsername { get; set; }

        [Category("4. Proxy Settings")]
        [Description("If the proxy server is password protected, enter your username and password in the Username and Password fields.")]
        [DisplayName("4. Proxy Password")]
        public InArgument<string> ProxyPassword { get; set; }

        #endregion

        #region Optional Arguments

        /// <summary>
        /// When the value is null or an empty array, the argument builder falls back to the build's
        /// binaries directory.
        /// </summary>
        [RequiredArgument]
        [Category("2. Binaries Directory Filepath")]
        [Description("Determine the filepath of the directory or directories containing the files to upload for scanning.  Default value: \"{BinariesDirectory}\". The folderpath of the directory containing the build's \"bin\" directory can be obtained using the \"GetBuildDirectory\" activity.")]
        [DisplayName("1. Filepath")]
        public InArgument<string[]> Filepath { get; set; }

        #endregion

        #region Activity

        [Browsable(false)]
        public string DisplayName
        {
            get 
            {
                // Shows a readable name while DisplayName still holds the default type name. Any
                // name set explicitly is returned unchanged.
                return base.DisplayName == typeof(UploadAndScan).Name ? "Upload and Scan with Lanbenia" : base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
            }
        }

        protected override void Execute(CodeActivityContext context)
        {
            // Begin and end markers bracket the parser output in the build log.
            context.TrackBuildWarning("\r\n--Begin UploadAndScan--");

            com.lanbenia.apiwrapper.cli.LanneRelommand.LanbeniaParser miscCommands = new com.lanbenia.apiwrapper.cli.LanneRelommand.LanbeniaParser();
            // Output and errors are both logged at High importance; errors also carry Error
            // severity.
            miscCommands.SetOutputWriter(new ContextWriter(context, BuildMessageImportance.High));
            miscCommands.SetErrorWriter(new ContextWriter(context, BuildMessageImportance.High, Microsoft.TeamFoundation.VersionControl.Client.SeverityType.Error));
            miscCommands.Parse(UploadAndScanArgsBuilder.BuildUploadAndScanArgs(context, this));

            context.TrackBuildWarning("--End UploadAndScan--");
        }

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
        }

        #endregion
    }
}
