// STAND-IN: not Windows Workflow Foundation, which Mono lacks. An assembly named System.Activities,
// version 4.0.0.0, with the same signatures as the members that the Upload and Scan activity and
// its host call, so that a host can run a CodeActivity here: WorkflowInvoker gives the activity a
// context with the host's extensions and its argument values, and calls CacheMetadata and Execute.
using System.Collections.Generic;
using System.Activities.Hosting;

namespace System.Activities
{
    public abstract class Activity
    {
        private string displayName;

        protected Activity()
        {
        }

        /// <summary>The activity's name; its type name until one is set.</summary>
        public string DisplayName
        {
            get { return displayName ?? GetType().Name; }
            set { displayName = value; }
        }
    }

    public abstract class CodeActivity : Activity
    {
        protected abstract void Execute(CodeActivityContext context);

        protected virtual void CacheMetadata(CodeActivityMetadata metadata)
        {
        }

        internal void Run(CodeActivityContext context)
        {
            CacheMetadata(new CodeActivityMetadata());
            Execute(context);
        }
    }

    public struct CodeActivityMetadata
    {
    }

    /// <summary>An argument that an activity reads; here it holds a value given by the host.</summary>
    public sealed class InArgument<T>
    {
        internal readonly T Value;

        public InArgument()
        {
        }

        public InArgument(T constValue)
        {
            Value = constValue;
        }

        public static implicit operator InArgument<T>(T constValue)
        {
            return new InArgument<T>(constValue);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }

    public class ActivityContext
    {
        private readonly IList<object> extensions;
        private readonly Dictionary<object, object> values = new Dictionary<object, object>();

        internal ActivityContext(IList<object> extensions)
        {
            this.extensions = extensions;
        }

        /// <summary>The argument's value in this run: the last one set, else the host's, else the default.</summary>
        public T GetValue<T>(InArgument<T> argument)
        {
            if (argument == null)
                return default(T);
            object value;
            return values.TryGetValue(argument, out value) ? (T)value : argument.Value;
        }

        /// <summary>Sets the argument's value for the rest of this run; the host's argument is left as it is.</summary>
        public void SetValue<T>(InArgument<T> argument, T value)
        {
            if (argument == null)
                throw new ArgumentNullException("argument");
            values[argument] = value;
        }

        /// <summary>The host's extension of that type, or null.</summary>
        public T GetExtension<T>() where T : class
        {
            foreach (object extension in extensions)
            {
                T found = extension as T;
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public sealed class CodeActivityContext : ActivityContext
    {
        internal CodeActivityContext(IList<object> extensions) : base(extensions)
        {
        }
    }

    /// <summary>Runs one activity to its end on the calling thread.</summary>
    public sealed class WorkflowInvoker
    {
        private readonly Activity workflow;
        private readonly WorkflowInstanceExtensionManager extensions = new WorkflowInstanceExtensionManager();

        public WorkflowInvoker(Activity workflow)
        {
            if (workflow == null)
                throw new ArgumentNullException("workflow");
            this.workflow = workflow;
        }

        public WorkflowInstanceExtensionManager Extensions
        {
            get { return extensions; }
        }

        /// <summary>Runs the activity; an exception that it throws is thrown to the caller.</summary>
        public IDictionary<string, object> Invoke()
        {
            var codeActivity = workflow as CodeActivity;
            if (codeActivity == null)
                throw new NotSupportedException("Only a CodeActivity can be run here.");
            codeActivity.Run(new CodeActivityContext(extensions.Items));
            return new Dictionary<string, object>();
        }
    }
}

namespace System.Activities.Hosting
{
    public class WorkflowInstanceExtensionManager
    {
        internal readonly List<object> Items = new List<object>();

        public virtual void Add(object singletonExtension)
        {
            if (singletonExtension == null)
                throw new ArgumentNullException("singletonExtension");
            Items.Add(singletonExtension);
        }
    }
}
